/*
 * Decides after each game cycle whether the ball landed on a platform, and reports the result
 * through its success and failure events. On every completed cycle of the progression manager, the
 * check first looks for a standard platform under the ball's centre. If none is found, it tries
 * the checkpoint platform, and if that also misses, the jump counts as failed. A report builder
 * must be supplied through SetGameReportBuilder before the first cycle that finds a platform on
 * the ball's forward axis.
 */
using Callevel;
using System;
using UnityEngine;

public class BallCollisionHandler : MonoBehaviour
{
    public GameProgression gameProgressionManager;
    public PlatformSpawner platformSpawner;
    public MeshRenderer player;
    /// <summary>
    /// Holds the last standard platform the ball crossed along z but missed along x, or null if
    /// there was none; set on failure and cleared by Reset.
    /// </summary>
    public GameObject MissingPlatform = null;

    private GameReportBuilder _gameReportBuilder;

    public event Action<GameObject, float, bool> OnJumpSuccess;

    public event Action OnJumpFailed;

    // Use this for initialization
    private void Start()
    {
        // CheckHitBox runs once per completed cycle, for as long as this component exists.
        gameProgressionManager.DidCompleteCycleDelegate += CheckHitBox;
    }

    public void Reset()
    {
        MissingPlatform = null;
    }

    public void SetGameReportBuilder(GameReportBuilder gameReportBuilder)
    {
        _gameReportBuilder = gameReportBuilder;
    }

    private void CheckHitBox(GameProgression progression)
    {
        Vector3 playerCenter = player.bounds.center;
        GameObject standardPassedPlatform = null;
        // The first in-use platform that contains the ball in both z and x wins, and the method
        // returns there.
        foreach (GameObject item in platformSpawner.StandardPlatformPool.InUse())
        {
            MeshRenderer meshRenderer = item.GetComponent<MeshRenderer>();
            if (meshRenderer.bounds.min.z < playerCenter.z && meshRenderer.bounds.max.z > playerCenter.z)
            {
                // This is overwritten by each platform that matches on z only, so a failure
                // records the last such platform.
                standardPassedPlatform = item;
                _gameReportBuilder.AddTailDescription(GameReportBuilder.TailDescription.DescriptionFromPlatform(item, _gameReportBuilder.GetTotalPlatformPassed()));
                if (meshRenderer.bounds.min.x < playerCenter.x && meshRenderer.bounds.max.x > playerCenter.x)
                {
                    _gameReportBuilder.IncrementTryNbTailsPassed();
                    if (OnJumpSuccess != null)
                    {
                        // The player can be on left or right, while staying on the rectangle
                        // We want to give a high value when the player is on the center
                        // We give a low value when the player is on a corner
                        float centerOfRectangleX = meshRenderer.bounds.center.x;
                        if (playerCenter.x < centerOfRectangleX)
                        {
                            // The score is 0 at the left edge and 1 at the centre: with min.x 0
                            // and centre 2, a ball at x 1 gives (1-0)/(2-0) = 0.5.
                            OnJumpSuccess(item, (playerCenter.x - meshRenderer.bounds.min.x) / (centerOfRectangleX - meshRenderer.bounds.min.x), false);
                        }
                        else
                        {
                            // This mirrors the left side, with 0 at the right edge: with max.x 4
                            // and centre 2, a ball at x 3 gives (3-4)/(2-4) = 0.5.
                            OnJumpSuccess(item, (playerCenter.x - meshRenderer.bounds.max.x) / (centerOfRectangleX - meshRenderer.bounds.max.x), false);
                        }
                    }
                    return;
                }
            }
        }

        // Checkpoint platform Check
        if (platformSpawner.CheckPointDataObject != null)
        {
            GameObject checkpointPlatform = platformSpawner.CheckPointDataObject.CheckPoint;
            if (checkpointPlatform.activeSelf)
            {
                MeshRenderer meshRenderer = checkpointPlatform.GetComponent<MeshRenderer>();
                // For the checkpoint, only the z span is tested, so any x position counts as a
                // hit.
                if (meshRenderer.bounds.min.z < playerCenter.z && meshRenderer.bounds.max.z > playerCenter.z)
                {
                    // The hit particles play only when the checkpoint is hit.
                    foreach (ParticleSystem p in checkpointPlatform.GetComponent<CheckpointPlatformManager>().onHitParticles)
                    {
                        p.Play();
                    }
                    // A checkpoint hit always scores 1.0, and its flag is true to tell it apart
                    // from a standard platform.
                    OnJumpSuccess(checkpointPlatform, 1.0f, true);
                    return;
                }
            }
        }

        MissingPlatform = standardPassedPlatform;
        if (OnJumpFailed != null)
        {
            OnJumpFailed();
        }
    }
}
