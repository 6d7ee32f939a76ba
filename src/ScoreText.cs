/*
 * Shows the score with one decimal. A perfect-or-reset event from the manager writes it at once.
 * While the component is enabled, a coroutine polls the manager every 0.2 seconds and rewrites the
 * text only when the score has moved by more than 0.05. The high-score event swaps the background,
 * shows the best-score label, recolors the text and plays particles; Reinit restores the sprite,
 * the label and the color.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ScoreText : MonoBehaviour
{
    public ScoreManager scoreManager;
    public Sprite normalSprite;
    public Sprite highScoreBeatenSprite;
    public Text highScoreBeatenText;
    public Image backgroundImage;
    public Color normalTextColor;
    public Color bestScoreTextColor;
    public ParticleSystem particleEmitterBestScore;
    float _lastScore;
    Coroutine _syncJob;


    // Use this for initialization
    void Start()
    {
        _scoreText = GetComponent<Text>();
        // Start follows the first OnEnable, whose first poll has already run, so this resets both
        // the text and the last polled value. The next poll rewrites the text if the score differs
        // from 0 by more than 0.05.
        _scoreText.text = "0.0";
        _lastScore = 0;

        scoreManager.onScoreChangedByPerfectOrReset += (score, scoreAdded) =>
        {
            _scoreText.text = score.ToString("0.0");
        };
        scoreManager.onHighScoreBeaten += () =>
        {
            backgroundImage.sprite = highScoreBeatenSprite;
            highScoreBeatenText.enabled = true;
            _scoreText.color = bestScoreTextColor;
            particleEmitterBestScore.Play();
        };
    }

    public void Reinit() {
        backgroundImage.sprite = normalSprite;
        highScoreBeatenText.enabled = false;
        this.GetComponent<Text>().color = normalTextColor;
    }

    private void OnEnable() {
        // The first poll runs at once, which can be before Start.
        _scoreText = GetComponent<Text>();
        _syncJob = this.StartCoroutine(SyncScoreWithManagerJob());
    }

    private void OnDisable() {
        if (_syncJob != null) {
            this.StopCoroutine(_syncJob);
            _syncJob = null;
        }
    }

    IEnumerator SyncScoreWithManagerJob() {
        WaitForSeconds wait = new WaitForSeconds(0.2f);
        while(true) {
            float score = scoreManager.score;
            // For example, with a last value of 3.0 a score of 3.04 is skipped, while 3.1 is
            // written as "3.1".
            if (System.Math.Abs(_lastScore - score) > 0.05f) {
                _scoreText.text = score.ToString("0.0");
                this._lastScore = score;
            }
            yield return wait;
        }
    }

    Text _scoreText;

}
