/*
 * Keeps the running score for one game: a coroutine adds time-based points each frame, and the
 * ball's OnJumpSuccess event adds checkpoint rewards or combo-scaled perfect bonuses. The best
 * score lives in ScorePersistantData, loaded when first needed and saved only when
 * StopScoreCalculation finds it beaten. StartScoreCalculation must pass a GameReportBuilder before
 * any perfect landing, because perfects are recorded into it. Listeners learn of changes through
 * the combo, high-score and score events.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;

public class ScoreManager : MonoBehaviour {
    public int perfectPointsCap = 5;
    public int checkpointReward = 10;
    /// <summary>
    /// With the default 0.25, a 60-second run earns 15 points from time alone.
    /// </summary>
    public float pointsPerSecond = 0.25f;

    public float score { get; private set; }
    /// <summary>
    /// Loads on demand, so a read that happens before Awake still gets a loaded value.
    /// </summary>
    public float maxScore {
        get {
            if(scorePersistant == null) {
                scorePersistant = ScorePersistantData.loadFromFile();
            }
            return scorePersistant.maxScore;
        }
    }
    public int currentComboLevel { get; private set; }
    public event Action<int> onComboLevelChanged;
    public event Action onHighScoreBeaten;
    public event Action<float, int> onScoreChangedByPerfectOrReset; // <Total, Change>

    public BallCollisionHandler collisionHandler;
    public GameNotesPlayer GameNotesPlayer;
		private Coroutine scoreCalculationCoroutine;
    private ScorePersistantData scorePersistant;

    /// <summary>
    /// Keeps onHighScoreBeaten to one raise per run; only Reset clears it.
    /// </summary>
    private bool HighScoreEventFired = false;

    private Callevel.GameReportBuilder _gameReportBuilder;

    void Awake() {
        if(scorePersistant == null) {
            scorePersistant = ScorePersistantData.loadFromFile();
        }
    }
    void Start() {
        Reset();
        collisionHandler.OnJumpSuccess += CalculateAndAddScoreForPrecision;
    }

    #region Score Manager internal logic

    /// <summary>
    /// Raises the score event with change 0 and the combo event with 0 so displays reset; the
    /// stored best is left untouched.
    /// </summary>
    public void Reset() {
        score = 0.0f;
        if(onScoreChangedByPerfectOrReset != null) {
            onScoreChangedByPerfectOrReset.Invoke(score, 0);
        }
        HighScoreEventFired = false;
        currentComboLevel = 0;
        if(onComboLevelChanged != null) {
            onComboLevelChanged(0);
        }
    }

    public void StartScoreCalculation(Callevel.GameReportBuilder GameReportBuilder) {
        _gameReportBuilder = GameReportBuilder;
        scoreCalculationCoroutine = StartCoroutine(ScoreCalculationRoutine());
    }

    /// <summary>
    /// Saves only when the run beat the stored best, then stops the routine started by
    /// StartScoreCalculation.
    /// </summary>
    public void StopScoreCalculation() {
        if(score > scorePersistant.maxScore) {
            scorePersistant.maxScore = score;
            scorePersistant.saveToFile();
        }
        StopCoroutine(scoreCalculationCoroutine);
    }

		/// <summary>
		/// Runs until stopped; this high-score check catches the case where time points alone pass
		/// the best.
		/// </summary>
		private IEnumerator ScoreCalculationRoutine() {
        while(true) {
            score += Time.deltaTime * pointsPerSecond;
            if(!HighScoreEventFired && score > scorePersistant.maxScore) {
                if(onHighScoreBeaten != null) {
                    onHighScoreBeaten();
                }
                HighScoreEventFired = true;
            }
            yield return null;
        }
    }

    /// <summary>
    /// A checkpoint adds checkpointReward and leaves the combo untouched. Other landings are
    /// perfect when 1 - precision is within the platform's PlatformPerfectPrecision value; for
    /// example, precision 0.93 with a value of 0.1 gives 0.07, a perfect.
    /// </summary>
    void CalculateAndAddScoreForPrecision(GameObject platform, float precision, bool isCheckpoint) {
        AchievementGameReport achievementGameReport = AchievementManager.instance.gameReport;

        if(isCheckpoint) {
            this.score += this.checkpointReward;
            achievementGameReport.nbCheckpointPassed++;

            if(onScoreChangedByPerfectOrReset != null) {
                onScoreChangedByPerfectOrReset(score, this.checkpointReward);
            }

            if (!HighScoreEventFired && score > scorePersistant.maxScore) {
                if (onHighScoreBeaten != null) {
                    onHighScoreBeaten();
                }
                HighScoreEventFired = true;
            }
        } else {
            achievementGameReport.nbTilesPassed++;

            var is_perfect = 1.0f - precision <= platform.GetComponent<PlatformPerfectPrecision>().Precision;
            if(is_perfect) {
                _gameReportBuilder.IncrementTryNbPerfects();
                achievementGameReport.nbPerfect++;

                // Points grow with the combo and are capped: combo 0 gives 1, combo 2 gives 3, and
                // from combo 4 on each perfect gives perfectPointsCap (5 by default). The combo
                // rises only after the points are computed.
                var achievePoints = Math.Min(1 + this.currentComboLevel, this.perfectPointsCap);
                GameNotesPlayer.PlayPerfect(achievePoints);
                this.score += achievePoints;
                this.currentComboLevel++;
                if(onScoreChangedByPerfectOrReset != null) {
                    onScoreChangedByPerfectOrReset.Invoke(score, achievePoints);
                }
                if(onComboLevelChanged != null) {
                    onComboLevelChanged(currentComboLevel);
                }

                if (!HighScoreEventFired && score > scorePersistant.maxScore) {
                    if (onHighScoreBeaten != null) {
                        onHighScoreBeaten();
                    }
                    HighScoreEventFired = true;
                }

                var intensity = PerfectAnnimationIntensity();
                if(intensity != null) {
                    platform.GetComponent<PlatformPerfectIndicator>().StartPerfectAnimation(intensity.Value);
                }
            } else {
                // A missed perfect resets the combo but adds no score and raises no score event.
                this.currentComboLevel = 0;
                if(onComboLevelChanged != null) {
                    onComboLevelChanged(currentComboLevel);
                }
            }
        }
    }

    /// <summary>
    /// Called after the increment, so the first four perfects in a row use Level1 and the fifth is
    /// the first at Level2.
    /// </summary>
    PlatformPerfectIndicator.Intensity? PerfectAnnimationIntensity() {
        if(currentComboLevel < 5) {
            return PlatformPerfectIndicator.Intensity.Level1;
        } else {
            return PlatformPerfectIndicator.Intensity.Level2;
        }
    }

    
	#endregion
}
