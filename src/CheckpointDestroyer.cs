/*
 * Watches a checkpoint's z position against a limit object. Once the checkpoint falls behind, it
 * raises onDeathEvent, resets the animator to the idle clip and hides the object. The coroutine
 * handle allows only one watch at a time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CheckpointDestroyer : MonoBehaviour
{
    public AnimationClip idleAnim;
    public event Action onDeathEvent;

    private Coroutine _checkDestructionRoutine;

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
        // The check runs every 0.1 s rather than every frame, so the release can come up to that
        // long after the object passes the limit.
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
        if (onDeathEvent != null) 
            onDeathEvent();

        CleanObject();
    }

    public void CleanObject()
    {
        StopCheckDestruction();

        // The Animator is optional, but when one is present idleAnim must be assigned.
        var animator = GetComponent<Animator>();
        if (animator)
        {
            animator.Play(idleAnim.name);
        }
        gameObject.SetActive(false);
        
    }
}
