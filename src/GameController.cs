/*
 * Sets up rounds of the game, restarts them, and starts play once the player is ready. Initialize,
 * called from Start, creates the shared report builder, picks a music track, loads its notes and
 * world skin, and enters StartInGameRoutine. The restart and end-of-tutorial buttons enter the
 * same routine. That routine resets score, progression and the player, spawns platforms and starts
 * the ball bouncing. It then waits for the tutorial swipes or a touch on the start button before
 * the real run begins in OnPlayerJumpToStart. Failures go through OnLost to GameContinuer, which
 * chooses between continuing and restarting.
 */
using System.Collections;
using Callevel;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    public PlatformSpawner PlatformSpawner;
    public GameProgression GameProgression;
    public GameCameraController GameCameraController;
    public PlayerZYController playerZY;
    public PlayerXController playerX;
    public PlayerFeedback playerFeedback;
    public AllMusic AllMusic;
    public GameNotesPlayer GameNotesPlayer;
    public BallCollisionHandler BallCollisionHandler;
    public ScoreManager ScoreManager;
    public WorldSkinner WorldSkinner;
    public WorldTransitionController WorldTransitionController;
    public StartMenu StartMenu;
    public GameObject RestartMenu;
    public GameObject InGameMenu;
    public GameObject TutoUI;
    public ScoreText ScoreText;
    public TutoPlatformHandler TutoPlatformHandler;
    public SwipeHelperController SwipeHelperController;
    public GameObject SwipeHelperUI;
    public CallevelEventSender CallevelEventSender;
    /// <summary>
    /// Created in Initialize, so it is null until Start has run.
    /// </summary>
    [HideInInspector]
    public GameReportBuilder GameReportBuilder;
    public GameContinuer gameContinuer;
    public BRAROTIAButton startPlayButton;

    private void Awake()
    {
        // Sets up achievements in Awake, ahead of any Start that reads them.
        AchievementManager.instance.Initialize(CallevelEventSender, null);
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Hides the menus, stops spawning and loads the next track before a new round.
    /// </summary>
    public void OnRestartButtonClick()
    {
        this.SwipeHelperController.StartMenuAnim();
        this.GameCameraController.ShowPlatforms();
        RestartMenu.SetActive(false);
        InGameMenu.SetActive(false);
        SwipeHelperUI.SetActive(true);
        this.PlatformSpawner.StopSpawn();
        LoadGameData();
        StartInGame();
    }

    public void OnEndTutoButtonClick()
    {
        this.SwipeHelperController.StartMenuAnim();
        TutoUI.SetActive(false);
        this.GameCameraController.ShowPlatforms();
        InGameMenu.SetActive(false);
        SwipeHelperUI.SetActive(true);
        StartInGame();
    }

    private void Initialize()
    {
        GameReportBuilder = new GameReportBuilder(CallevelEventSender);

        this.BallCollisionHandler.SetGameReportBuilder(GameReportBuilder);
        this.AllMusic.GenerateRandomList();
        LoadGameData();
        // Caps the frame rate at 60.
        Application.targetFrameRate = 60;
        SwipeHelperUI.SetActive(true);
        StartInGame();

        // The tutorial keeps platforms hidden until OnEndTutoButtonClick shows them.
        if (this.TutoPlatformHandler.showTutorial)
            this.GameCameraController.HidePlatforms();
    }

    private void LoadGameData()
    {
        // Next steps through the list built by GenerateRandomList.
        Music music = this.AllMusic.Next();
        this.GameNotesPlayer.Load(music, 0f);

        this.WorldSkinner.SetCurrentSkin(music.skin);
    }

    public void StartInGame()
    {
        StartCoroutine(StartInGameRoutine());
    }

    public void OnLost()
    {
        StartCoroutine(DeathRoutine());
    }

    private IEnumerator StartInGameRoutine()
    {
        // Applies the current world's skybox before anything else resets.
        yield return this.WorldTransitionController.SkyboxWorldTransitionRoutine(this.WorldSkinner.GetCurrentSkin(),
            this.GameCameraController.Camera, 0f);

        playerFeedback.ResetBallStatus();

        StartMenu.gameObject.SetActive(true);
        InGameMenu.SetActive(false);
        this.ScoreText.Reinit();
        this.GameProgression.Reset();
        this.ScoreManager.Reset();
        PlatformOscillator.ResetProbabilities();
        playerX.transform.position = Vector3.zero;

        var startPlatfromSize = TutoPlatformHandler.gameObject.GetComponent<MeshRenderer>().bounds.size;
        // Keeps the ball within the start platform's width while waiting; a width of 3 gives -1.5
        // to 1.5.
        playerX.Limit = new Vector2(-startPlatfromSize.x * 0.5f, startPlatfromSize.x * 0.5f);

        this.WorldTransitionController.StartCheckTransition(this.PlatformSpawner);

        this.PlatformSpawner.StartSpawn(GameNotesPlayer.Notes, this.GameCameraController.gameObject);

        playerX.StartControlling();
        playerZY.StartYJump();
        this.GameCameraController.StartMovingForward(playerZY, -this.GameCameraController.OriginalPosition.z);

        float timeToStart = 0f;
        
        // The tutorial requires the ball to stay right of x 0.59 for one continuous second, then
        // left of -0.59 for one second. The timer resets whenever the ball leaves the zone.
        if (this.TutoPlatformHandler.showTutorial)
        {
            float timer = 0f;
            StartMenu.gameObject.SetActive(false);

            while (playerX.gameObject.transform.position.x <= 0.59f || timer < 1f)
            {
                if (playerX.gameObject.transform.position.x > 0.59f)
                    timer += Time.deltaTime;
                else
                    timer = 0f;

                yield return null;
            }

            this.TutoPlatformHandler.SwitchToState(TutoPlatformHandler.TutorialPhase.leftSwipe, 0f);

            while (playerX.gameObject.transform.position.x >= -0.59f || timer < 1f)
            {
                if (playerX.gameObject.transform.position.x < -0.59f)
                    timer += Time.deltaTime;
                else
                    timer = 0f;

                yield return null;
            }

            SwipeHelperUI.SetActive(false);
        }
        else
        {
            yield return new WaitTouchDown(startPlayButton);

            SwipeHelperUI.SetActive(false);
            InGameMenu.SetActive(true);
            StartMenu.gameObject.SetActive(false);
            // EndJumpRoutine returns the time until the jump ends and then calls
            // OnPlayerJumpToStart.
            timeToStart = playerZY.EndJumpRoutine(0, () => OnPlayerJumpToStart());
        }

        // In the tutorial path, timeToStart stays 0.
        this.TutoPlatformHandler.SwitchToState(TutoPlatformHandler.TutorialPhase.countdown, timeToStart);
    }

    private void OnPlayerJumpToStart()
    {
        GameReportBuilder.SetWorldName(AllMusic.CurrentMusic.name);

        // Replaces the start-platform limit with Vector2.zero.
        playerX.Limit = Vector2.zero;
        playerZY.StopMoving();
        playerZY.StartMoving(GameProgression);
        playerX.StartControlling();

        // Removing before adding keeps OnLost subscribed once across restarts.
        BallCollisionHandler.OnJumpFailed -= OnLost;
        BallCollisionHandler.OnJumpFailed += OnLost;

        GameNotesPlayer.StartPlayNotes(GameProgression);
        GameProgression.StartProgression();
        ScoreManager.StartScoreCalculation(GameReportBuilder);
    }

    private IEnumerator DeathRoutine()
    {
        // Hands the death to GameContinuer, which pauses for a continue or restarts.
        yield return gameContinuer.PlayerDeathFlowRoutine();
    }
}
