/*
 * Decides what happens after the ball fails a jump: offer one continue through a rewarded video,
 * or end the game. A continue is offered only when it is still allowed, at least five jumps have
 * succeeded since the last restart, and the device reports network reachability. Once offered,
 * further continues are blocked until a restart resets the flag and the jump counter. The popup's
 * events lead to a video request, a restart, or a continue routine that repositions the ball,
 * waits for a touch and a rebound, resumes play and ramps speed back up. Restarting sends the game
 * report, feeds achievements, stops gameplay systems, then shows unlocked skins, a rating prompt
 * or an interstitial, and the restart menu.
 */
using System.Collections;
using System.Linq;
using Callevel;
using UnityEngine;
using UnityEngine.Serialization;

public class GameContinuer : MonoBehaviour
{
    /// <summary>
    /// Forward distance, in progression units, over which speed ramps back up after a continue.
    /// </summary>
    public const int NbTailToAccelerate = 15;
    /// <summary>
    /// Successful jumps needed in the current game before a continue is offered.
    /// </summary>
    public const int MinSuccessJumpToContinue = 5;

    public ContinuePopupScript continuePopup;
    public GameProgression GameProgression;
    public PlayerFeedback PlayerFeedback;
    public InterstitialDisplayer interstitialDisplayer;
    public RewardVideoDisplayer rewardVideoDisplayer;
    public BallSkinHolder ballSkinHolder;
    public WinPlayerSkinPopup winPlayerSkinPopup;
    private Coroutine _continueCoroutine;
    /// <summary>
    /// Cleared when a continue is offered and set again only in RestartGameRoutine, which allows
    /// one continue per game.
    /// </summary>
    private bool _isContinueAllow = true;
    public BRAROTIAButton playButton;
    public GameController gameController;
    private int _nbJumpSuccess = 0;

    /// <summary>
    /// Subscribes here, so the popup and the collision handler must be assigned before this object
    /// wakes.
    /// </summary>
    private void Awake()
    {
        continuePopup.OnUserWantGiveUp += OnUserWantGiveUp;
        continuePopup.OnRewardedVideoSeen += OnRewardedVideoSeen;
        continuePopup.OnUserWantRewardedVideo += OnUserWantRewardedVideo;
        gameController.BallCollisionHandler.OnJumpSuccess += OnJumpSuccess;
    }

    public IEnumerator PlayerDeathFlowRoutine()
    {
        gameController.GameNotesPlayer.PlayDeath();
        if (_isContinueAllow && _nbJumpSuccess >= MinSuccessJumpToContinue && Application.internetReachability != NetworkReachability.NotReachable)
        {           
            // Freezes progression, notes, controls and score, then waits out the death feedback
            // before showing the popup.
            yield return PauseGameRoutine();
            ProposeToContinue();
            _isContinueAllow = false;
        }
        else
        {
            yield return RestartGameRoutine();
        }
    }

    private IEnumerator PauseGameRoutine()
    {
        this.GameProgression.StopProgression();
        gameController.GameNotesPlayer.PausePlayNotes();

        gameController.playerX.StopControlling();
        gameController.playerZY.StopMoving();
        gameController.ScoreManager.StopScoreCalculation();

        // Waits for the main duration of the first death feedback effect.
        yield return new WaitForSeconds(gameController.playerFeedback.deathFeedback.First().main.duration);
    }

    private IEnumerator RestartGameRoutine()
    {
        // With more than one try recorded, entry 0's duration and score are subtracted so that
        // only this try is reported. Example: entry 0 at 40 s and 300 points, now 70 s and 450,
        // reports 30 s and 150.
        if (gameController.GameReportBuilder.game_tries.Count > 1)
        {
            float game_duration = gameController.GameReportBuilder.game_tries[0].game_duration;
            float score = gameController.GameReportBuilder.game_tries[0].score;

            gameController.GameReportBuilder.SetTryDuration((int)(this.GameProgression.CurrentRealTime - game_duration)).SetTrScore(gameController.ScoreManager.score - score);
        }
        else
        {
            gameController.GameReportBuilder.SetTryDuration((int)this.GameProgression.CurrentRealTime).SetTrScore(gameController.ScoreManager.score);
        }

        // Sends the report, then resets the builder for the next game.
        gameController.GameReportBuilder.SendReport().Reset();
        
        var achievementManager = AchievementManager.instance;
        achievementManager.gameReport.score = gameController.ScoreManager.score;
        achievementManager.gameReport.playerSkinId = ballSkinHolder.currentSkin.id;
        achievementManager.HandleGameReport();
        
        gameController.SwipeHelperController.StartMenuAnim();
        
        gameController.WorldTransitionController.StopCheckTransition();
        gameController.ScoreManager.StopScoreCalculation();
        this.GameProgression.StopProgression();
        gameController.playerZY.StopMoving();
        gameController.GameCameraController.StopMovingForward();
        gameController.playerX.StopControlling();

        gameController.GameNotesPlayer.StopPlayNotes();
        // Unsubscribes OnLost so failures are not reported while the menu is up;
        // OnPlayerJumpToStart adds it again.
        gameController.BallCollisionHandler.OnJumpFailed -= gameController.OnLost;
        gameController.BallCollisionHandler.Reset();
        // Ends any continue routine so it cannot resume gameplay after the restart.
        StopContinue();

        yield return new WaitForSeconds(gameController.playerFeedback.deathFeedback.First().main.duration);

        // Forces a full garbage collection during the pause.
        System.GC.Collect();

        bool hasNewAchievements = achievementManager.endGameNewAchivements.Count > 0;
        yield return DisplayCompletedAchievement(achievementManager.endGameNewAchivements);

        // After new skins are shown, a rating prompt replaces the interstitial when DisplayRating
        // opens one; otherwise the interstitial is tried.
        if (hasNewAchievements)
        {
            if (!DisplayRating(ballSkinHolder.ballSkins.ToArray()))
                interstitialDisplayer.ShowInterstitialIfNeeded();
        } else
        {
            interstitialDisplayer.ShowInterstitialIfNeeded();
        }

        gameController.RestartMenu.SetActive(true);

        // Re-enables the continue and clears the jump count for the next game.
        _isContinueAllow = true;
        _nbJumpSuccess = 0;
    }

    private void OnJumpSuccess(GameObject platform, float precision, bool isCheckpoint)
    {
        _nbJumpSuccess ++;
    }

    private void ProposeToContinue()
    {
        continuePopup.gameObject.SetActive(true);
    }

    private void OnUserWantRewardedVideo()
    {
        // On success, OnAdDisplayed hides the popup and raises OnRewardedVideoSeen, which starts
        // the continue. On failure, the retry message is shown.
        rewardVideoDisplayer.DisplayRewardVideo(rewardSucceeded =>
        {
            if (rewardSucceeded)
            {
                continuePopup.OnAdDisplayed();
            }
            else
            {
                continuePopup.OnAdFailed();
            }
        });
    }

    private void OnUserWantGiveUp()
    {
        StartCoroutine(RestartGameRoutine());
    }

    private void OnRewardedVideoSeen()
    {
        this.StartContinue();
    }

    public void StartContinue()
    {
        // Ignored while a continue is running; ContinueRoutine clears the field when it ends.
        if (_continueCoroutine == null)
        {
            _continueCoroutine = StartCoroutine(ContinueRoutine(this.GameProgression));
        }
    }

    public void StopContinue()
    {
        if (_continueCoroutine != null)
        {
            StopCoroutine(_continueCoroutine);
            _continueCoroutine = null;
        }
    }

    private IEnumerator ContinueRoutine(GameProgression progression)
    {
        // Closes the current try in the report and opens a new one marked as a rewarded-video
        // continue.
        gameController.GameReportBuilder.SetTryDuration((int)this.GameProgression.CurrentRealTime)
          .SetTrScore(gameController.ScoreManager.score)
          .AddGameTry(GameReportBuilder.GameTry.continueFromRewardVideoStartOrigine);

        AchievementManager.instance.gameReport.hasResume = true;

        var playerZY = gameController.playerZY;
        var playerX = gameController.playerX;

        GameObject missingPlatform = gameController.BallCollisionHandler.MissingPlatform;

        var oscillator = missingPlatform.GetComponent<PlatformOscillator>();

        // The missed platform and the one after it are stopped and put back at their original
        // positions before the ball rebounds.
        if (oscillator.IsOscilling())
        {
            oscillator.StopMovement();
            oscillator.ResetToOriginalPosition();
        }

        oscillator = gameController.PlatformSpawner.FindNextPlatformOf(missingPlatform).GetComponent<PlatformOscillator>();

        if (oscillator.IsOscilling())
        {
            oscillator.StopMovement();
            oscillator.ResetToOriginalPosition();
        }

        this.PlayerFeedback.ResetBallStatus();
        // Centres the ball over the missed platform, or at x 0 when there is none.
        playerX.ResetPosition(missingPlatform != null ? missingPlatform.GetComponent<MeshRenderer>().bounds.center.x : 0f);
        playerZY.StartYJump();

        // Waits until the play button is pressed.
        yield return new WaitTouchDown(playButton);
        
        continuePopup.HideAll();
        // Waits until the current jump's end callback fires.
        yield return new WaitStartingPlayerRebound(playerZY, 0);

        // Restarts movement tied to the progression, then resumes controls, notes and score.
        playerZY.StopMoving();
        playerZY.StartMoving(this.GameProgression);
        playerX.StartControlling();
        progression.Resume();
        gameController.GameNotesPlayer.StartPlayNotes(progression);
        gameController.ScoreManager.StartScoreCalculation(gameController.GameReportBuilder);

        yield return ContinuePlayerAccelecationRoutine(progression);

        // Cleared so StartContinue can run again.
        _continueCoroutine = null;
    }

    /// <summary>
    /// Replaces the time-scale function with a linear ramp in forward position. It starts at half
    /// the current time scale and reaches TimeScaleComputation's value after NbTailToAccelerate
    /// units.
    /// </summary>
    private IEnumerator ContinuePlayerAccelecationRoutine(GameProgression progression)
    {
        float z0 = progression.ForwardProgression;
        float zFinal = progression.ForwardProgression + NbTailToAccelerate;
        float deltaZ = zFinal - z0;
        float v0 = progression.TimeScale * 0.5f;

        progression.SetTimeScaleComputationFunc(() =>
        {
            // Example: v0 1 and a computed value of 2 gives alpha (2 - 1) / 15; at 7.5 units
            // ahead, v is 1.5, and at 15 units it is 2.
            float alpha = (progression.TimeScaleComputation() - v0) / deltaZ;
            float v = alpha * (progression.ForwardProgression - z0) + v0;

            return v;
        });

        // Polls each frame until progression passes zFinal, then restores the default time-scale
        // function.
        while (zFinal > progression.ForwardProgression)
        {
            yield return null;
        }

        progression.SetDefaultTimeScaleComputationFunc();
    }

    /// <summary>
    /// Maps each achievement to the first skin linked to its id (First throws if none matches).
    /// Shows them one at a time, waiting until the popup deactivates itself.
    /// </summary>
    private IEnumerator DisplayCompletedAchievement(System.Collections.Generic.List<Achievement> achievements)
    {
        var ballSkins = ballSkinHolder.ballSkins;
        var skins = achievements.Select(c => ballSkins.First(b => b.linkedAchievementID == c.id)).ToList();
        while (skins.Count > 0)
        {
            winPlayerSkinPopup.ShowForBallSkin(skins.First());
            yield return new WaitUntil(() => !winPlayerSkinPopup.gameObject.activeSelf);
            skins.RemoveAt(0);
        }
    }

    /// <summary>
    /// When more than four skins are unlocked, asks for a review through an Android Java class on
    /// the current activity and returns true; otherwise returns false.
    /// </summary>
    private bool DisplayRating(BallSkin[] skins)
    {
        int nbSkinUnlocked = skins.Count(skin => skin.unlocked);
        if (nbSkinUnlocked > 4)
        {
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass RatingUtils = new AndroidJavaClass("com.obleren.dancingball2.unitylib.utils.RatingUtils");
            RatingUtils.CallStatic("askReview", unityActivity);
            return true;
        } else
        {
            return false;
        }
    }

    private class WaitStartingPlayerRebound : CustomYieldInstruction
    {
        public float TimeToStart;
        bool IsTerminated;

        public WaitStartingPlayerRebound(PlayerZYController playerZY, int delayInSeconds)
        {
            // EndJumpRoutine returns a start time and calls back when the jump ends, which flips
            // IsTerminated so keepWaiting turns false.
            TimeToStart = playerZY.EndJumpRoutine(0, () => IsTerminated = true);
        }

        public override bool keepWaiting
        {
            get { return !IsTerminated; }
        }
    }
}
