/*
 * Moves a platform back and forth along x, and decides from a shared static schedule whether each
 * new platform should oscillate. HasToDoOscillation applies the rule whose range holds a global
 * call counter and then advances that counter. ResetProbabilities regenerates the occurrence
 * patterns and rewinds the counter. StartMovement runs one coroutine that alternates timed legs
 * with edge pauses until StopMovement or destruction.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class PlatformOscillator : MonoBehaviour
{
    public float mouvementAmplitudeMin = 0.3f;
    public float mouvementAmplitudeMax = 0.6f;
    public float stillOnEdgeDuration = 0.2f;
    public float mouvementDuration = 0.28f;

    public float mouvementAmplitude;
    public float xOriginal;
    bool mouvementOrientationFlag;

    private Coroutine movementRoutine;

    // Here we can set up the probability for platforms
    // By default the platform has a chance to move randomly and continuously
    // But we can also force to have the platform move based on game progression and by digits
    // So we don't have to count the ranges, we just have to change the cycle number

    private struct PercentageProbability : IProbability
    {
        /// <summary>
        /// Chance rule: Try succeeds when Value, a percentage, is at least a random float from 0 to
        /// 100, so 35 succeeds about 35 times in 100, and Generate has nothing to prepare.
        /// </summary>
        float Value;

        public PercentageProbability(float value, int rangeMin, int rangeMax)
        {
            Value = value;
            RangeMin = rangeMin;
            RangeMax = rangeMax;
        }

        public int RangeMin { get; private set; }
        public int RangeMax { get; private set; }

        public bool Contain(int value)
        {
            return RangeMin <= value && value <= RangeMax;
        }

        public void Generate() { }

        public bool Try()
        {
            return Value >= Random.Range(0f, 100f);
        }
    }

    /// <summary>
    /// Exact-count rule: Generate marks NbOccurence random slots true and each Try reads the next
    /// slot, so a run through the slots gives exactly that many successes in shuffled order.
    /// </summary>
    class OccurenceProbability : IProbability
    {
        int NbOccurence;
        bool[] OccurenceArray;
        int CurrentIndex;

        public OccurenceProbability(int nbOccurence, int rangeMin, int rangeMax)
        {
            // There are rangeMax - rangeMin slots, so the range 10 to 20 gets 10; more occurrences
            // than slots are rejected because Generate could never place them all.
            var nb = rangeMax - rangeMin;
            
            if (nb < nbOccurence)
            {
                throw new System.Exception("Probability occurence greater for the range");
            }

            NbOccurence = nbOccurence;
            RangeMin = rangeMin;
            RangeMax = rangeMax;
            OccurenceArray = new bool[nb];
        }

        public int RangeMin { get; private set; }
        public int RangeMax { get; private set; }

        public bool Contain(int value)
        {
            return RangeMin <= value && value <= RangeMax;
        }

        public void Generate()
        {
            var currentNb = NbOccurence;
            var length = OccurenceArray.Length;

            System.Array.Clear(OccurenceArray, 0, length);

            // A pick is redrawn until it hits a free slot, which ends because the constructor
            // guarantees enough slots; with zero occurrences nothing is marked.
            while (currentNb > 0)
            {
                var index = Random.Range(0, length);

                if (!OccurenceArray[index])
                {
                    OccurenceArray[index] = true;
                    currentNb--;
                }
            }

            CurrentIndex = 0;
        }

        public bool Try()
        {
            var result = OccurenceArray[CurrentIndex];
            // The index stops at the last slot, so calls past the array length keep returning that
            // slot's value until Generate rewinds it.
            CurrentIndex = Mathf.Min(CurrentIndex+1, OccurenceArray.Length-1);
            return result;
        }
    }

    interface IProbability
    {
        int RangeMin { get; }
        int RangeMax { get; }

        void Generate();
        bool Try();

        bool Contain(int value);
    }

    /// <summary>
    /// Rules are searched in order, so the first range containing the counter wins; the last range
    /// runs to Int32.MaxValue, so any non-negative counter finds a match.
    /// </summary>
    static IProbability[] probabilityRanges =
    {
        // Possibility of 0%
        new PercentageProbability(0, 0, 9),

        // Possibility of 10%
        new OccurenceProbability(1, 10, 20),

        // Possibility of 0%
        new OccurenceProbability(0, 21, 25),

        // Possibility of 10%
        new OccurenceProbability(1, 26, 30),

        // Possibility of 20%
        new OccurenceProbability(2, 31, 40),

        // Possibility of 35%
        new PercentageProbability(35, 41, System.Int32.MaxValue),
    };

    /// <summary>
    /// Shared by every oscillator; it counts HasToDoOscillation calls since the last
    /// ResetProbabilities.
    /// </summary>
    static int probabilityProgress = 0;

    public static bool HasToDoOscillation(GameProgression progression)
    {
        // Until ResetProbabilities has run, occurrence rules hold all-false slots, so their Try
        // returns false.
        var range = probabilityRanges.First(c => c.Contain(probabilityProgress));

        probabilityProgress++;

        return range.Try();
    }

    public static void ResetProbabilities()
    {
        foreach (var probabilityRange in probabilityRanges)
        {
            probabilityRange.Generate();
        }

        probabilityProgress = 0;
    }

    public bool IsOscilling()
    {
        return movementRoutine != null;
    }

    enum MouvementKind
    {
        Left,
        Rigth,
        Stop
    };

    public void StartMovement()
    {
        if (movementRoutine == null)
        {
            movementRoutine = StartCoroutine(MovementRoutine());
        }
    }

    public void StopMovement()
    {
        if (movementRoutine != null)
        {

            StopCoroutine(movementRoutine);
            movementRoutine = null;
        }
    }

    public void ResetToOriginalPosition()
    {
        var pos = transform.position;
        pos.x = xOriginal;
        transform.position = pos;
    }

    private IEnumerator MovementRoutine()
    {
        // The resting x is captured on each start, so ResetToOriginalPosition returns the platform
        // to where its latest movement began.
        xOriginal = transform.position.x;

        float time = 0.0f;
        var timeTarget = mouvementDuration;

        // With an amplitude of 0.45 and a start x of 2, the platform travels from 2 to 2.45,
        // pauses, returns to 2, pauses, and repeats.
        mouvementAmplitude = Random.Range(mouvementAmplitudeMin, mouvementAmplitudeMax);

        var mouvement = MouvementKind.Left;
        var prevMouvement = MouvementKind.Stop;

        float movementTarget = xOriginal + mouvementAmplitude;
        float xStart = xOriginal;

        while (true)
        {
            if (gameObject == null)
                yield break;

            // Lerp clamps its factor to 1, so a frame that overshoots timeTarget still lands
            // exactly on movementTarget.
            float newX = Mathf.Lerp(xStart, movementTarget, time / timeTarget);

            if (time >= timeTarget)
            {
                time = 0;
                switch (mouvement)
                {
                    case MouvementKind.Left:
                        prevMouvement = mouvement;
                        mouvement = MouvementKind.Stop;
                        timeTarget = stillOnEdgeDuration;
                        // During a pause start and target equal the x just reached, so the platform
                        // stays still.
                        movementTarget = newX;
                        xStart = movementTarget;
                        break;
                    case MouvementKind.Rigth:
                        prevMouvement = mouvement;
                        mouvement = MouvementKind.Stop;
                        timeTarget = stillOnEdgeDuration;
                        movementTarget = newX;
                        xStart = movementTarget;
                        break;
                    // After a pause the direction flips relative to the leg before it and starts
                    // from the current x, so legs alternate between the two edges.
                    case MouvementKind.Stop:
                        if(prevMouvement == MouvementKind.Left)
                        {
                            mouvement = MouvementKind.Rigth;
                            movementTarget = transform.position.x - mouvementAmplitude;
                        }
                        else
                        {
                            mouvement = MouvementKind.Left;
                            movementTarget = transform.position.x + mouvementAmplitude;
                        }
                        prevMouvement = mouvement;
                        xStart = transform.position.x;
                        timeTarget = mouvementDuration;
                        break;
                }
            }

            // newX is computed before this yield and applied after it, so the shown position
            // trails the timer by one frame.
            yield return null;
            time += Time.deltaTime;
            
            transform.position = new Vector3(newX, transform.position.y, transform.position.z);
        }
    }

    void OnDestroy()
    {
        StopMovement();
    }
}
