/*
 * Drives world changes during play: a coroutine waits until the spawner has placed a checkpoint
 * and the ball lands on it, then raises the speed level, picks the next music, applies its skin
 * and fades the skybox, and waits for one more successful jump before the next cycle. IsTransiting
 * is true from the checkpoint spawn until that jump. CurrentTransitionTargetTime holds real time
 * plus TransitionStartTime, and the properties convert it into scaled time and forward distance.
 * Small observer classes subscribe to the ball's OnJumpSuccess and set flags that the coroutine
 * polls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldTransitionController : MonoBehaviour
{
    public static float TransitionStartTime = 10;

    public GameProgression Progression;
    public AllMusic AllMusic;
    public GameNotesPlayer GameNotesPlayer;
    public GameCameraController GameCameraController;
    public BallCollisionHandler BallCollisionHandler;
    public WorldSkinner WorldSkinner;

    public float CurrentTransitionTargetTime;
    /// <summary>
    /// Adds the real time still remaining to the current scaled time; for example, a target of 50,
    /// real time 45 and scaled time 60 give 65.
    /// </summary>
    public float CurrentTransitionTargetTimeIntoScaledRef
    {
        get
        {
            float transitionDeltaTime = CurrentTransitionTargetTime - Progression.CurrentRealTime;
            return Progression.CurrentTime + transitionDeltaTime;
        }
    }
    /// <summary>
    /// Scaled target times forward units per second; 65 with ForwardBySeconde 4 gives 260.
    /// </summary>
    public float CurrentForwardTransitionLimit
    {
        get
        {
            return CurrentTransitionTargetTimeIntoScaledRef * GameProgression.ForwardBySeconde;
        }
    }

    public bool IsTransiting { get; private set; }
    /// <summary>
    /// Guarded by m_Handle so it can be read and written from different threads; each lock covers
    /// only the copy.
    /// </summary>
    private bool m_LoadingThreadFinished = false;
    public bool LoadingThreadFinished
    {
        get
        {
            bool result;
            lock (m_Handle)
            {
                result = m_LoadingThreadFinished;
            }
            return result;
        }
        set
        {
            lock (m_Handle)
            {
                m_LoadingThreadFinished = value;
            }
        }
    }

    /// <summary>
    /// Non-null while the routine runs, which lets StartCheckTransition refuse to start a second
    /// one.
    /// </summary>
    private Coroutine _checkTransitionCoroutine;

    private object m_Handle = new object();

    private class ThreadParameters
    {
        public SequencesSamplesProvider samplesProvider;
        public float _startOffset;
    }

    private void Awake()
    {
        IsTransiting = false;
    }

    #region Control

    /// <summary>
    /// A call while a routine is already running is ignored; otherwise it clears IsTransiting and
    /// starts the routine with the Progression field.
    /// </summary>
    public void StartCheckTransition(PlatformSpawner platformSpawner)
    {
        if(_checkTransitionCoroutine == null)
        {
            IsTransiting = false;
            _checkTransitionCoroutine = StartCoroutine(CheckTransitionRoutine(Progression, platformSpawner));
        }
    }

    /// <summary>
    /// Clearing the handle lets a later StartCheckTransition start again; IsTransiting keeps its
    /// last value.
    /// </summary>
    public void StopCheckTransition()
    {
        if(_checkTransitionCoroutine != null)
        {
            StopCoroutine(_checkTransitionCoroutine);
            _checkTransitionCoroutine = null;
        }
    }

    #endregion

    #region Coroutine

    private IEnumerator CheckTransitionRoutine(GameProgression progression, PlatformSpawner platformSpawner)
    {
        // The first target is set once here, and each later target at the end of a cycle.
        CurrentTransitionTargetTime = progression.CurrentRealTime + TransitionStartTime;
        while(true)
        {
            // Checked each frame; if HasSpawCheckpoint is still true from the last cycle, the wait
            // ends at once.
            yield return new WaitUntil(() =>
            {
                return platformSpawner.HasSpawCheckpoint;
            });

            IsTransiting = true;

            // Subscribes before waiting so the checkpoint landing is not missed. The observer stops
            // at the checkpoint landing, so the flag stays set until it is polled.
            CheckpointObserver checkpointObserver = new CheckpointObserver(BallCollisionHandler);
            checkpointObserver.StartObserving();

            yield return new WaitUntil(() =>
            {
                return checkpointObserver.IsCheckpointReached;
            });

            // The speed level rises before the next music and skin are applied.
            progression.IncrementSpeedLevel();

            Music music = AllMusic.Next();

            WorldSkinner.SetCurrentSkin(music.skin);
            // The fade runs as a separate coroutine over 0.2 seconds, so this loop does not wait
            // for it.
            StartCoroutine(SkyboxWorldTransitionRoutine(music.skin, GameCameraController.Camera, 0.2f));
            GameNotesPlayer.PlayWorldTransitionNote();

            yield return null;

            // Any successful jump sets its flag, whichever platform it lands on.
            NextPlatformObserver nextPlatfrom = new NextPlatformObserver(BallCollisionHandler);
            nextPlatfrom.StartObserving();

            yield return new WaitUntil(() =>
            {
                return nextPlatfrom.IsNextPlatformReached;
            });

            // Rearms the target TransitionStartTime real seconds after this landing, then ends the
            // transiting state.
            CurrentTransitionTargetTime = progression.CurrentRealTime + TransitionStartTime;
            IsTransiting = false;
        }
    }

    /// <summary>
    /// Blends the skybox material's _BottomColor and _TopColor linearly from their current values
    /// to the skin's over duration seconds; with 0.2 s and 0.05 s frames, t goes 0.25, 0.5, 0.75,
    /// 1. The sets after the loop apply the target colors even when duration is 0 or less and the
    /// loop never runs.
    /// </summary>
    public IEnumerator SkyboxWorldTransitionRoutine(WorldSkin skin, Camera camera, float duration)
    {
        float time = 0;
        Material material = camera.GetComponent<Skybox>().material;

        Color finalBottomColor = skin.BottomGradientColor;
        Color finalTopColor = skin.TopGradientColor;

        Color initialBottomColor = material.GetColor("_BottomColor");
        Color initialTopColor = material.GetColor("_TopColor");

        while(time < duration)
        {
            yield return null;

            time += Time.deltaTime;

            material.SetColor("_BottomColor", Color.Lerp(initialBottomColor, finalBottomColor, time / duration));
            material.SetColor("_TopColor", Color.Lerp(initialTopColor, finalTopColor, time / duration));
        }

        material.SetColor("_BottomColor", finalBottomColor);
        material.SetColor("_TopColor", finalTopColor);
    }
    #endregion

    #region Helper
    private class LastPlatformObserver
    {
        private PlatformSpawner PlatformSpawner;
        private BallCollisionHandler BallCollisionHandler;

        public bool IsLastPlatformReached;

        public LastPlatformObserver(PlatformSpawner platformSpawner, BallCollisionHandler ballCollisionHandler)
        {
            PlatformSpawner = platformSpawner;
            BallCollisionHandler = ballCollisionHandler;
        }

        public void StartObserving()
        {
            BallCollisionHandler.OnJumpSuccess += OnBallJump;
        }

        /// <summary>
        /// Sets the flag and unsubscribes when the landed platform equals
        /// CheckPointDataObject.PreviousPlatform; null is never matched.
        /// </summary>
        private void OnBallJump(GameObject platform, float precision, bool isCheckpoint)
        {
            GameObject previousPlatform = PlatformSpawner.CheckPointDataObject.PreviousPlatform;
            if(previousPlatform != null && previousPlatform == platform)
            {
                IsLastPlatformReached = true;
                BallCollisionHandler.OnJumpSuccess -= OnBallJump;
            }
        }

        ~LastPlatformObserver()
        {
            BallCollisionHandler.OnJumpSuccess -= OnBallJump;
        }
    }

    private class NextPlatformObserver
    {
        private BallCollisionHandler BallCollisionHandler;

        public bool IsNextPlatformReached;

        public NextPlatformObserver(BallCollisionHandler ballCollisionHandler)
        {
            BallCollisionHandler = ballCollisionHandler;
        }

        public void StartObserving()
        {
            BallCollisionHandler.OnJumpSuccess += OnBallJump;
        }

        /// <summary>
        /// Unsubscribes on the first jump, so the flag is set only once.
        /// </summary>
        private void OnBallJump(GameObject platform, float precision, bool isCheckpoint)
        {
            IsNextPlatformReached = true;
            BallCollisionHandler.OnJumpSuccess -= OnBallJump;
        }

        ~NextPlatformObserver()
        {
            BallCollisionHandler.OnJumpSuccess -= OnBallJump;
        }
    }


    /// <summary>
    /// Stops observing once the checkpoint is reached.
    /// </summary>
    private class CheckpointObserver
    {
        private PlatformSpawner PlatformSpawner;
        private BallCollisionHandler BallCollisionHandler;

        public bool IsCheckpointReached;

        public CheckpointObserver(BallCollisionHandler ballCollisionHandler)
        {
            BallCollisionHandler = ballCollisionHandler;
        }

        public void StartObserving()
        {
            BallCollisionHandler.OnJumpSuccess += OnBallJump;
        }

        /// <summary>
        /// Each landing before the checkpoint writes false here.
        /// </summary>
        private void OnBallJump(GameObject platform, float precision, bool isCheckpoint)
        {
            IsCheckpointReached = isCheckpoint;
            if (isCheckpoint) BallCollisionHandler.OnJumpSuccess -= OnBallJump;
        }

        ~CheckpointObserver()
        {
            BallCollisionHandler.OnJumpSuccess -= OnBallJump;
        }
    }

    #endregion
}
