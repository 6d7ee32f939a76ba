/*
 * Keeps UpdateIndicator in step with a ScoreManager's combo level: it receives the current level
 * when indication starts, then each onComboLevelChanged value while the component is enabled.
 */
using UnityEngine;

public class BoostPlatformJumpAmplitudeIndicator : MonoBehaviour
{
    private ScoreManager _scoreManager;

    public void SetScoreManager(ScoreManager scoreManager)
    {
        _scoreManager = scoreManager;

        if (enabled)
            StartIndicate();

    }

    void OnEnable()
    {
        StartIndicate();
    }

    void OnDisable()
    {
        if(_scoreManager)
            _scoreManager.onComboLevelChanged -= UpdateIndicator;
    }

    void StartIndicate()
    {
        if (_scoreManager == null)
            return;

        UpdateIndicator(_scoreManager.currentComboLevel);
        // Removing first keeps a single subscription when both SetScoreManager and OnEnable start
        // indication.
        _scoreManager.onComboLevelChanged -= UpdateIndicator;
        _scoreManager.onComboLevelChanged += UpdateIndicator;
    }

    void UpdateIndicator(int level)
    {

    }
}
