/*
 * Turns a list of note times into platforms placed ahead of the player, drawn from a pool of 30
 * standard platforms, plus one reused checkpoint object. StartSpawn runs SpawnRoutine, which
 * compares the current time plus a look-ahead with the next note time from SpawnProgress each
 * frame. When that time is reached, it places one platform at the matching forward position, in an
 * X lane from PlatformXPositionGenerator. Once the spawn time passes the world transition target,
 * the next note becomes a checkpoint instead, stored in CheckPointDataObject. StopSpawn ends the
 * routine and returns everything to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlatformSpawner : MonoBehaviour
{
    public float ForwardLimit = 10f;

    public Pool<GameObject> StandardPlatformPool { get; private set; }
    public CheckPointData CheckPointDataObject { get; private set; }

    public GameProgression Progression;
    public ScoreManager ScoreManager;

    public GameObject StandardPlatform;
    public GameObject CheckpointPerfab;

    public AllMusic AllMusic;

    public GameObject Player;

    public WorldTransitionController WorldTransitionController;

    /// <summary>
    /// True while the coroutine handle is stored. StopSpawn clears the handle, so StartSpawn can
    /// run again.
    /// </summary>
    public bool IsSpawning { get { return !ReferenceEquals(_spawnRoutine, null); } }

    public float SpawnRightPositionMax;
    /// <summary>
    /// Set when a checkpoint is placed; cleared by the next platform spawn or by StopSpawn.
    /// </summary>
    public bool HasSpawCheckpoint;

    /// <summary>
    /// Checkpoints placed since the last StopSpawn; drives the number in the checkpoint text.
    /// </summary>
    private int platformCount = 0;
    private Coroutine _spawnRoutine;
    private GameObject _checkpoint;
    private PlatformXPositionGenerator _xPositionGenerator;


    public AnimationClip animationPlatformSpawn;

    // Use this for initialization
    void Awake()
    {
        // Platforms start inactive with the on texture. Each one in the pool at this point is then
        // told which pool to return to through PlatformDestroyer.SetPool.
        StandardPlatformPool = new Pool<GameObject>(30,
            () =>
            {
                var new_platform = Instantiate(StandardPlatform, Vector3.zero, Quaternion.identity);
                new_platform.SetActive(false);
                new_platform.GetComponent<PlatformOnOffIndicator>().SwitchToOnTexture();
                return new_platform;
            },
             true);
        StandardPlatformPool.All().ForEach((x) => x.GetComponent<PlatformDestroyer>().SetPool(StandardPlatformPool));

        // A single checkpoint object is created once and moved for every checkpoint, so only one
        // exists at a time.
        _checkpoint = Instantiate(CheckpointPerfab, Vector3.zero, Quaternion.identity);
        _checkpoint.SetActive(false);

        _xPositionGenerator = new PlatformXPositionGenerator();
    }

    /// <summary>
    /// Ignored while a routine runs, and only each note's time is kept. The list must not be empty,
    /// and must keep at least one entry after SpawnRoutine drops a leading time of zero or less.
    /// </summary>
    public void StartSpawn(GameNote[] events, GameObject destructionLimit)
    {
        if (ReferenceEquals(_spawnRoutine, null))
        {
            _xPositionGenerator.Reset();
            _spawnRoutine = StartCoroutine(SpawnRoutine(events.Select((c) => c.noteToPlay.time).ToList(), Progression, destructionLimit));
        }
    }

    public void StopSpawn()
    {
        if (!ReferenceEquals(_spawnRoutine, null))
        {
            StopCoroutine(_spawnRoutine);
            _spawnRoutine = null;
        }

        // Every platform in use goes back to the pool after CleanObject. platformCount is reset,
        // so the next run's first checkpoint reads SPEED 1 again.
        StandardPlatformPool.ReleaseAll((x) => x.GetComponent<PlatformDestroyer>().CleanObject());

        HasSpawCheckpoint = false;
        _checkpoint.SetActive(false);
        platformCount = 0;
    }

    /// <summary>
    /// Returns the in-use platform with the smallest z strictly greater than the given platform's
    /// z; First throws if none lies ahead.
    /// </summary>
    public GameObject FindNextPlatformOf(GameObject platforme)
    {
        var plaformeZ = platforme.transform.position.z;

        return StandardPlatformPool.InUse().OrderBy(c => c.transform.position.z)
            .First(c => c.transform.position.z > plaformeZ);
    }

    IEnumerator SpawnRoutine(List<float> SpawnTimes, GameProgression progression, GameObject destructionLimit)
    {
        // Look-ahead time matching ForwardLimit, so platforms appear that far ahead of the current
        // progression time.
        var forwardTime = GameProgression.ForwardToTime(ForwardLimit);
        // A leading time of zero or less is dropped. SpawnProgress starts each new loop at the
        // previous loop's last time, so with times 0, 1, 2 a second loop would begin at 2, on top
        // of the last platform.
        if (SpawnTimes.First() <= 0f)
        {
            SpawnTimes.RemoveAt(0);
        }

        var spwanProgress = new SpawnProgress(SpawnTimes.ToArray());

        GameObject lastSpawnedPlatfrom = null;

        int alignPlatformCountDown = 0;

        // At most one checkpoint or one platform is placed per frame.
        while (true)
        {
            float spawnTime = forwardTime + progression.CurrentTime;

            // The checkpoint takes the place of the next note, so that note gets no platform. The
            // last spawned platform, or null if there is none yet, is stored with it. A countdown
            // of 2 makes the next two platforms reuse the last lane and skip oscillation.
            if(!WorldTransitionController.IsTransiting && spawnTime > WorldTransitionController.CurrentTransitionTargetTimeIntoScaledRef)
            {
                var checkpointTime = spwanProgress.CurrentSpawnTime();
                var checkpoint = SpawnCheckPoint(GameProgression.TimeToForward(checkpointTime), destructionLimit);
                CheckPointDataObject = new CheckPointData(checkpointTime, checkpoint, lastSpawnedPlatfrom);
                spwanProgress.Next();
                HasSpawCheckpoint = true;
                alignPlatformCountDown = 2;
                // continue skips the platform check, so no platform is placed in the same frame as
                // a checkpoint.
                yield return null;
                continue;
            }

            var nextSpawnTime = spwanProgress.CurrentSpawnTime();
            if (spawnTime >= nextSpawnTime)
            {
                // Oscillation is allowed while a transition runs, or while the spawn time is at
                // least 0.4 before the transition target; platforms spawned closer to the target
                // stay still.
                lastSpawnedPlatfrom = SpawnStandardPlatform(GameProgression.TimeToForward(nextSpawnTime), destructionLimit, progression, alignPlatformCountDown > 0, WorldTransitionController.IsTransiting || spawnTime + 0.4f <= WorldTransitionController.CurrentTransitionTargetTimeIntoScaledRef);
                // The countdown keeps going below zero; only values above zero mean aligned.
                alignPlatformCountDown--;
                spwanProgress.Next();
                HasSpawCheckpoint = false;
            }

            yield return null;
        }
    }

    private GameObject SpawnStandardPlatform(float forwardPosition, GameObject destructionLimit, GameProgression progression, bool aligne = false, bool enableOscillation = true)
    {
        var plaftorme = CreateStandardPlatform(destructionLimit, progression);
        var position = plaftorme.transform.position;
        position.z = forwardPosition;
        position.x = _xPositionGenerator.Generate(SpawnRightPositionMax, aligne);
        plaftorme.transform.position = position;

        if (PlatformOscillator.HasToDoOscillation(progression) && enableOscillation && !aligne)
        {
            plaftorme.GetComponent<PlatformOscillator>().StartMovement();
        }



        return plaftorme;
    }

    /// <summary>
    /// Activates a pooled platform and starts its destruction check against destructionLimit and
    /// its off check against the player. It also restarts the spawn animation, scales x and z (but
    /// not y) to the current size, and sets the required precision.
    /// </summary>
    private GameObject CreateStandardPlatform(GameObject destructionLimit, GameProgression progression)
    {
        var plaftorme = StandardPlatformPool.GetObject();

        plaftorme.SetActive(true);
        plaftorme.GetComponent<PlatformDestroyer>().StartCheckDestruction(destructionLimit);
        plaftorme.GetComponent<Animator>().Play(animationPlatformSpawn.name);

        plaftorme.GetComponent<PlatformOnOffIndicator>().StartCheckOff(Player);

        var newScale = PlatformSizeController.GetCurrentScale(progression);
        var localScale = plaftorme.transform.localScale;
        localScale.x = newScale;
        localScale.z = newScale;
        plaftorme.transform.localScale = localScale;

        plaftorme.GetComponent<PlatformPerfectPrecision>().Precision = PlatformPerfectPrecision.ComputeCurrentRiquiredPercision(progression);

        return plaftorme;
    }

    private GameObject SpawnCheckPoint(float forwardPosition, GameObject destructionLimit)
    {
        _checkpoint.SetActive(true);
        var position = _checkpoint.transform.position;
        position.z = forwardPosition;
        _checkpoint.transform.position = position;
        _checkpoint.GetComponent<CheckpointDestroyer>().StartCheckDestruction(destructionLimit);
        _checkpoint.GetComponent<CheckpointPlatformManager>().SetTintColor(Color.white);
        // The text uses the count before the increment: the first checkpoint after StopSpawn reads
        // SPEED 1, the second SPEED 2.
        _checkpoint.GetComponent<CheckpointPlatformManager>().setText("SPEED " + (platformCount + 1));
        platformCount++;
        return _checkpoint;
    }


    /// <summary>
    /// Cycles endlessly through the note times. When Next passes the end, it returns to index 0 and
    /// adds the last time to TimeOrigine, so each loop follows the previous one. For example, times
    /// 1, 2, 3 give 1, 2, 3, then 4, 5, 6. TimeEvents must not be empty.
    /// </summary>
    private class SpawnProgress
    {
        public SpawnProgress(float[] timeEvents, float timeOrigine = 0f)
        {
            TimeEvents = timeEvents;
            TimeOrigine = timeOrigine;
            Index = 0;
        }

        public float[] TimeEvents;
        public int Index;
        public float TimeOrigine;

        public float Next()
        {
            Index++;
            if (Index >= TimeEvents.Length)
            {
                Index = 0;
                TimeOrigine += TimeEvents.Last();
            }
            return TimeEvents[Index] + TimeOrigine;
        }

        public float CurrentSpawnTime()
        {
            return TimeEvents[Index] + TimeOrigine;
        }
    }

    /// <summary>
    /// Snapshot of the latest checkpoint: its note time before conversion to a forward position,
    /// the checkpoint object, and the platform spawned just before it.
    /// </summary>
    public class CheckPointData
    {
        public float Time;
        public GameObject CheckPoint;
        public GameObject PreviousPlatform;

        public CheckPointData(float time, GameObject checkpoint, GameObject previousPlatform)
        {
            Time = time;
            CheckPoint = checkpoint;
            PreviousPlatform = previousPlatform;
        }

    }
}

/// <summary>
/// Picks one of five X positions evenly spaced from -xSpawn to xSpawn, favoring the two ends and
/// steering away from an end just used.
/// </summary>
public class PlatformXPositionGenerator
{
    float extermRangeBalancing = 0f;
    float extermRangeStep = 20f;

    float[] percentRepartition = new float[] { 40f, 46.666f, 53.332f, 60f };
    public int lastRange { get;private set; }

    /// <summary>
    /// A roll of 0 to 100 plus a balancing offset picks the lane. Up to 40 gives lane 0, 40 to 60
    /// gives lanes 1 to 3 in equal thirds, and above 60 gives lane 4. Lane 0 adds 20 to the offset
    /// and lane 4 subtracts 20, making the opposite end likelier next time. The result is lane ×
    /// border − xSpawn. For example, with xSpawn 3 the border is 1.5. A roll of 10 gives lane 0 at
    /// −3 and an offset of 20; a following roll of 25 becomes 45, which is lane 1 at −1.5.
    /// </summary>
    public float Generate(float xSpawn, bool userLast = false, int[] rangeExcluded = null)
    {
        var probability = UnityEngine.Random.Range(0f, 100f);
        var border = xSpawn * 2 / percentRepartition.Length;

        int c = 0;
        if (userLast)
        {
            // Reuses the last chosen lane without rolling or touching the offset.
            return lastRange * border - xSpawn;
        }
        
        probability += extermRangeBalancing;
        

        // With a negative offset, the roll can fall below zero; the lower bound widens so those
        // rolls still count as lane 0.
        var lowerBound = extermRangeBalancing < 0 ? extermRangeBalancing : 0;
        if (probability >= lowerBound && probability <= percentRepartition.First())
        {
            extermRangeBalancing += extermRangeStep;
            c = 0;
        }
        else
        {
            for (int i = 0; i < percentRepartition.Length - 1; i++)
            {
                if (probability > percentRepartition[i] && probability <= percentRepartition[i + 1])
                {
                    c = i+1;
                    break;
                }
            }

            if (c == 0)
            {
                extermRangeBalancing -= extermRangeStep;
                c = percentRepartition.Length;
            }
        }

        // An excluded lane triggers a fresh roll, and the offset change from this roll is kept.
        if (rangeExcluded != null && rangeExcluded.Contains<int>(c))
        {
            return Generate(xSpawn, userLast,rangeExcluded);
        }

        lastRange = c;

        return c * border - xSpawn;
    }

    /// <summary>
    /// Called by StartSpawn before each run.
    /// </summary>
    public void Reset()
    {
        extermRangeBalancing = 0;
        lastRange = -1;
    }
}
