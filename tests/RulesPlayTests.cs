// Rules of landing and scoring in the game scene the host builds: hit, perfect and miss on a
// platform, the checkpoint, the perfect combo and its cap, the best score; and the start touch.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class RulesPlayTests : RulesTest
{
    GameController game;
    GameObject platform, checkpoint;

    void StartOnOnePlatform()
    {
        StartGame();
        game = Find<GameController>("GameController");
        game.PlatformSpawner.StopSpawn();
        platform = game.PlatformSpawner.StandardPlatformPool.GetObject();
        platform.SetActive(true);
        platform.transform.position = new Vector3(0, 0, 10);
        platform.transform.localScale = Vector3.one;
        Engine.Frame();
        checkpoint = Get<GameObject>(game.PlatformSpawner, "_checkpoint");
        checkpoint.transform.position = new Vector3(0, 0, 14);
        SetCheckpoint(null);
    }

    void SetCheckpoint(GameObject cp) => typeof(PlatformSpawner).GetProperty("CheckPointDataObject")
        .SetValue(game.PlatformSpawner, cp == null ? null : new PlatformSpawner.CheckPointData(0, cp, null));

    /// <summary>The ball's centre at (x, z) when a cycle ends.</summary>
    void Land(float x, float z)
    {
        game.playerX.transform.position = new Vector3(x, 0.3f, z);
        Call(game.BallCollisionHandler, "CheckHitBox", game.GameProgression);
    }

    [Fact]
    public void ALandingHitsInsideThePlatformScoresItsCentringAndMissesOnTheEdgeOrOutside()
    {
        StartOnOnePlatform();
        game.ScoreManager.StartScoreCalculation(game.GameReportBuilder);
        var hits = new List<(GameObject platform, float precision, bool checkpoint)>();
        var misses = 0;
        game.BallCollisionHandler.OnJumpSuccess += (p, precision, isCheckpoint) => hits.Add((p, precision, isCheckpoint));
        game.BallCollisionHandler.OnJumpFailed += () => misses++;

        Land(0, 10);
        Land(-0.4f, 10);
        Land(0.4f, 10);
        Assert.Equal(new[] { (platform, 1f, false), (platform, 0.5f, false), (platform, 0.5f, false) }, hits);
        Assert.Equal(0, misses);

        // Exactly on the edge is outside; the platform missed in x is kept for the continue.
        Land(0.8f, 10);
        Assert.Equal(1, misses);
        Assert.Same(platform, game.BallCollisionHandler.MissingPlatform);
        Land(0, 12);
        Assert.Equal(2, misses);
        Assert.Null(game.BallCollisionHandler.MissingPlatform);

        // The checkpoint is judged on z alone, and only while it is shown.
        SetCheckpoint(checkpoint);
        checkpoint.SetActive(true);
        Land(1.7f, 14);
        Assert.Equal((checkpoint, 1f, true), hits[3]);
        checkpoint.SetActive(false);
        Land(0, 14);
        Assert.Equal(3, misses);
        Assert.Equal(4, hits.Count);
    }

    [Fact]
    public void PerfectsGrowACappedComboThatAnImperfectLandingBreaksAndTheBestScoreIsKeptOnlyWhenBeaten()
    {
        StartOnOnePlatform();
        var score = game.ScoreManager;
        var beaten = 0;
        score.onHighScoreBeaten += () => beaten++;
        score.StartScoreCalculation(game.GameReportBuilder);
        // Starting the count runs its first frame's time points at once.
        var start = score.score;

        var totals = new List<float>();
        for (var i = 0; i < 6; i++)
        {
            Land(0, 10);
            totals.Add(score.score - start);
        }
        Assert.Equal(new[] { 1f, 3f, 6f, 10f, 15f, 20f }, totals, Near);
        Assert.Equal(6, score.currentComboLevel);
        Assert.Equal(1, beaten);

        // Precision 0.5 is outside the 0.225 tolerance; 0.8 is inside.
        Land(0.4f, 10);
        Assert.Equal(0, score.currentComboLevel);
        Assert.Equal(20f, score.score - start, 3);
        Land(-0.16f, 10);
        Assert.Equal(21f, score.score - start, 3);

        // The checkpoint adds its reward and leaves the combo alone.
        SetCheckpoint(checkpoint);
        checkpoint.SetActive(true);
        Land(0, 14);
        Assert.Equal(31f, score.score - start, 3);
        Assert.Equal(1, score.currentComboLevel);

        var report = AchievementManager.instance.gameReport;
        Assert.Equal((8, 7, 1), (report.nbTilesPassed, report.nbPerfect, report.nbCheckpointPassed));
        Assert.Equal((8, 7), (game.GameReportBuilder.game_tries[0].nb_tails_passed, game.GameReportBuilder.game_tries[0].nb_perfect));

        score.StopScoreCalculation();
        Assert.Equal(31f + start, ScorePersistantData.loadFromFile().maxScore, 3);

        // A weaker run neither fires the event nor touches the saved best.
        score.Reset();
        score.StartScoreCalculation(game.GameReportBuilder);
        Land(0, 10);
        score.StopScoreCalculation();
        Assert.Equal(1, beaten);
        Assert.Equal(31f + start, ScorePersistantData.loadFromFile().maxScore, 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheStartMenuBounceEndsAtTheNextWholeCycleAfterTheAskedDelay()
    {
        StartGame();
        var ended = false;
        var left = Find<GameController>("GameController").playerZY.EndJumpRoutine(1, () => ended = true);
        Assert.InRange(left, 1, 2);
        Wait(left - 0.1f);
        Assert.False(ended);
        Wait(0.2f);
        Assert.True(ended);
    }

    [Fact]
    public void TheStartWaitsForATouchHeldFromThePlayButtonAndIgnoresOneBegunElsewhere()
    {
        var button = new GameObject("PlayButton").AddComponent<BRAROTIAButton>();
        var wait = new WaitTouchDown(button);
        Assert.True(wait.keepWaiting);

        // Begun off the button: ignored while held, even once over the button.
        Input.SetTouch(new Vector2(500, 500), TouchPhase.Began);
        Assert.True(wait.keepWaiting);
        Engine.Frame();
        button.OnPointerDown(new PointerEventData());
        Assert.True(wait.keepWaiting);
        Input.SetTouch(new Vector2(500, 500), TouchPhase.Ended);
        Assert.True(wait.keepWaiting);
        Engine.Frame();
        Assert.True(wait.keepWaiting);

        // Begun on the button: done once the touch is held.
        Input.SetTouch(new Vector2(500, 500), TouchPhase.Began);
        Assert.True(wait.keepWaiting);
        Engine.Frame();
        Assert.False(wait.keepWaiting);
    }
}
