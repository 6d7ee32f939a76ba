/*
 * Collects per-attempt statistics for one play session and sends them as JSON. After construction
 * or Reset the builder holds one GameTry; AddGameTry appends more, and every Set, Increment and
 * AddTailDescription call writes into the last try only. SendReport wraps the world name and tries
 * into a GameReport, sums duration and score across tries, serializes it with JsonUtility and
 * passes the string to the event sender. The nested classes are Serializable with public fields
 * because JsonUtility serializes public fields of serializable classes.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Callevel
{
    public class GameReportBuilder
    {
        /// <summary>
        /// Caps how many recent tail descriptions each try keeps; AddTailDescription drops the
        /// oldest once the list grows past it.
        /// </summary>
        static int MaxTailDescription = 5;

        string world_name;
        private CallevelEventSender _callevelEventSender;

        #region Embedded

        [System.Serializable]
        public class GameTry
        {
            public static string standardStartOrigine = "standard";
            public static string continueFromRewardVideoStartOrigine = "continue_from_reward_video";

            public float game_duration;
            public string start_origine;
            public int nb_tails_passed;
            public int nb_perfect;
            [System.Runtime.Serialization.OptionalField]
            public float score;

            public List<TailDescription> last_tails_description;

            public GameTry()
            {
                this.game_duration = 0;
                this.start_origine = standardStartOrigine;
                this.nb_tails_passed = 0;
                this.nb_perfect = 0;
                score = 0;

                last_tails_description = new List<TailDescription>();
            }
        }

        [System.Serializable]
        public class TailDescription
        {            
            public int index;
            public float oscillation_amplitude;
            public float size;
            public float x_position;

            public TailDescription()
            {
                this.index = 0;
                this.oscillation_amplitude = 0;
                this.size = 0;
                this.x_position = 0;
            }

            /// <summary>
            /// Reads a PlatformOscillator and a MeshRenderer from the platform; if either is
            /// missing, GetComponent yields null and the member read throws. While the platform
            /// oscillates, x is the oscillator's xOriginal rather than its current transform
            /// position, so the value does not depend on when it is sampled. Size is the renderer's
            /// world-space bounds width.
            /// </summary>
            public static TailDescription DescriptionFromPlatform(GameObject platform, int index)
            {
                PlatformOscillator platformOscillator = platform.GetComponent<PlatformOscillator>();

                float oscillation_amplitude = platformOscillator.mouvementAmplitude;
                float x_position = platformOscillator.IsOscilling() ? platformOscillator.xOriginal : platform.transform.position.x;
                float size = platform.GetComponent<MeshRenderer>().bounds.size.x;

                var description = new TailDescription()
                {
                    index = index,
                    oscillation_amplitude = oscillation_amplitude,
                    size = size,
                    x_position = x_position
                };

                return description;
            }
        }

        [System.Serializable]
        public class GameReport
        {
            public string world_name;
            public List<GameTry> game_tries;
            [System.Runtime.Serialization.OptionalField]
            public float game_duration;
            [System.Runtime.Serialization.OptionalField]
            public float score;
        }
        #endregion

        /// <summary>
        /// Creates the list before Reset because Reset clears and refills it.
        /// </summary>
        public GameReportBuilder(CallevelEventSender callevelEventSender)
        {
            _callevelEventSender = callevelEventSender;
            game_tries = new List<GameTry>();

            Reset();
        }

        public List<GameTry> game_tries { get; private set; }

        /// <summary>
        /// Sums nb_tails_passed over every try, including the one Reset adds.
        /// </summary>
        public int GetTotalPlatformPassed()
        {
            int totalPlatformPassed = 0;
            foreach (var gameTry in game_tries)
            {
                totalPlatformPassed += gameTry.nb_tails_passed;
            }
            return totalPlatformPassed;
        }

        public GameReportBuilder AddGameTry(string startOrigine)
        {
            GameTry gametry = new GameTry();
            gametry.start_origine = startOrigine;
            game_tries.Add(gametry);
            return this;
        }

        public GameReportBuilder SetWorldName(string worldName)
        {
            this.world_name = worldName;
            return this;
        }

        /// <summary>
        /// These setters use Last(), which throws on an empty list; construction and Reset keep one
        /// try in it unless a caller clears game_tries.
        /// </summary>
        public GameReportBuilder SetTryDuration(int duration)
        {
            game_tries.Last().game_duration = duration;
            return this;
        }

        public GameReportBuilder SetTryNbTailsPassed(int nbTails)
        {
            game_tries.Last().nb_tails_passed = nbTails;
            return this;
        }

        public GameReportBuilder SetTryNbPerfects(int nbPerfect)
        {
            game_tries.Last().nb_perfect = nbPerfect;
            return this;
        }

        public GameReportBuilder SetTrScore(float score)
        {
            game_tries.Last().score = score;
            return this;
        }

        /// <summary>
        /// With the cap of 5, adding a sixth description makes six entries, and RemoveAt(0) then
        /// drops the oldest, leaving the last five in order.
        /// </summary>
        public GameReportBuilder AddTailDescription(TailDescription tailDescription)
        {
            List<TailDescription> tailDescriptions = game_tries.Last().last_tails_description;
            tailDescriptions.Add(tailDescription);
            if (tailDescriptions.Count > MaxTailDescription)
            {
                tailDescriptions.RemoveAt(0);
            }
            return this;
        }


        /// <summary>
        /// Adds the delta to the last try's duration; summing frame deltas accumulates elapsed
        /// seconds.
        /// </summary>
        public GameReportBuilder IncrementTryDuration(float deltaTiem)
        {
            game_tries.Last().game_duration += deltaTiem;
            return this;
        }

        public GameReportBuilder IncrementTryNbTailsPassed()
        {
            game_tries.Last().nb_tails_passed++;
            return this;
        }

        public GameReportBuilder IncrementTryNbPerfects()
        {
            game_tries.Last().nb_perfect++;
            return this;
        }

        /// <summary>
        /// The report references the live game_tries list, and its totals are summed at send time;
        /// for example, durations 12.5 and 8 with scores 30 and 14 send 20.5 and 44. Sending does
        /// not reset the builder.
        /// </summary>
        public GameReportBuilder SendReport()
        {
            GameReport gameReport = new GameReport()
            {
                world_name = world_name,
                game_tries = game_tries,
                game_duration = game_tries.Sum((c) => { return c.game_duration; }),
                score = game_tries.Sum((c) => { return c.score; })
            };

            string gameReportStr = JsonUtility.ToJson(gameReport);
            _callevelEventSender.SendGameReport(gameReportStr);
            return this;
        }

        /// <summary>
        /// Adds one fresh try with the standard origin so Last() has a target.
        /// </summary>
        public GameReportBuilder Reset()
        {
            world_name = string.Empty;
            GameTry firstTry = new GameTry();
            game_tries.Clear();
            game_tries.Add(firstTry);
            return this;
        }
    }
}
