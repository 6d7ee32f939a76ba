/*
 * Returns a platform to its pool once it falls behind a limit object, which a single coroutine
 * polls every 0.1 s. Cleanup stops that poll and the on/off check, resets the animator to idle,
 * restores the on material, halts oscillation and deactivates the object.
 */
using System.Collections;
using UnityEngine;


public class PlatformDestroyer : MonoBehaviour
{
    private Pool<GameObject> _pool;
    private Coroutine _checkDestructionRoutine;
    public AnimationClip idleAnim;

    /// <summary>
    /// Must be called before ReleaseObject, which uses the pool without a null check.
    /// </summary>
    public void SetPool(Pool<GameObject> pool)
    {
        _pool = pool;
    }

    public void StartCheckDestruction(GameObject limit)
    {
        if (_checkDestructionRoutine == null)
        {
            _checkDestructionRoutine = StartCoroutine(StartCheckDestructionRoutine(limit));
        }
    }

    public void StopCheckDestruction()
    {
        if (_checkDestructionRoutine != null)
        {
            StopCoroutine(_checkDestructionRoutine);
            _checkDestructionRoutine = null;
        }
    }

    private IEnumerator StartCheckDestructionRoutine(GameObject limit)
    {
        var cameraTransform = limit.transform;
        var wait = new WaitForSeconds(0.1f);

        while (true)
        {
            yield return wait;

            if (transform.position.z < cameraTransform.position.z)
            {
                ReleaseObject();
                yield break;
            }
        }
    }

    public void ReleaseObject()
    {
        // CleanObject is handed to the pool as the release callback rather than called here
        // directly.
        _pool.ReleaseObject(gameObject, o =>
        {
            CleanObject();
        });
    }

    public void CleanObject()
    {
        StopCheckDestruction();

        var animator = GetComponent<Animator>();
        if (animator)
        {
            animator.Play(idleAnim.name);
        }
        // The platform needs both PlatformOnOffIndicator and PlatformOscillator, since the results
        // here are used without checks.
        var onOf = GetComponent<PlatformOnOffIndicator>();
        onOf.StopCheckOff();
        onOf.SwitchToOnTexture();
        GetComponent<PlatformOscillator>().StopMovement();
        
        gameObject.SetActive(false);
    }
}
