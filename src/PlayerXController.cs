/*
 * Moves this object sideways to follow a finger dragged from the play button. A coroutine waits
 * for a touch down and notifies touchDownObserver. Then, each frame while the touch lasts, it sets
 * X from the finger's smoothed, scaled travel since touch down. Starting or stopping control twice
 * has no extra effect.
 */
using System.Collections;
using UnityEngine;

public class PlayerXController : MonoBehaviour
{
    public delegate void OnTouchDown();
    public OnTouchDown touchDownObserver;

    public BRAROTIAButton playButton;
    public Camera Camera;

    private Coroutine routine;

    public float elasticity = 0.36f;
    public float touchExpendFactor = 1.3f;
    private float elasticityVariationCoef =  6f;

    /// <summary>
    /// Zero means no clamping; otherwise X stays between Limit.x and Limit.y.
    /// </summary>
    public Vector2 Limit = Vector2.zero;

    public void StartControlling()
    {
        if (!ReferenceEquals(routine, null))
            return;

        routine = StartCoroutine(Routine());
    }

    public void StopControlling()
    {
        if (ReferenceEquals(routine, null))
            return;

        StopCoroutine(routine);
        routine = null;
    }

    public void ResetPosition(float x = 0)
    {
        var pos = transform.position;
        pos.x = x;
        transform.position = pos;
    }


    IEnumerator Routine()
    {
        var waitTouching = new WaitTouchDown(playButton);

        while (true)
        {
            yield return waitTouching;

            if (!ReferenceEquals(touchDownObserver, null))
            {
                touchDownObserver();
            }

            var newTouchX = computeWorldTouchPosX();

            var currentGameObjectPosition = transform.position;
            // Object and finger X at touch down are the references. Movement is relative, so the
            // object does not jump to the finger.
            var touchDownGameObjectXOrigine = currentGameObjectPosition.x;

            var lastTouchX = newTouchX;

            var touchDownXOrigine = newTouchX;

            yield return null;

            newTouchX = computeWorldTouchPosX();
            while (waitTouching.GetIsTouching())
            {
                var deltaX = newTouchX - lastTouchX;
                // The smoothed finger X covers a fraction of the gap that grows with the gap: with
                // elasticity 0.36, a move from 0 to 1 gives 1 × 0.36 × (1 + 1/6) = 0.42. newX is
                // the object's start X plus touchExpendFactor times the smoothed travel since
                // touch down.
                var computedTouchX = lastTouchX + deltaX * elasticity * (1 +Mathf.Abs(deltaX) / elasticityVariationCoef);
                float newX = touchDownGameObjectXOrigine + (-touchDownXOrigine + (newTouchX - (newTouchX-computedTouchX))) * touchExpendFactor;
                if (Limit != Vector2.zero)
                {
                    newX = Mathf.Clamp(newX, Limit.x, Limit.y);
                }
                transform.position = new Vector3(newX, currentGameObjectPosition.y, currentGameObjectPosition.z);

                lastTouchX = computedTouchX;
                yield return null;
                newTouchX = computeWorldTouchPosX();
                currentGameObjectPosition = transform.position;
                
            }
        }
    }

    /// <summary>
    /// With no touch, the screen X is 0. The depth equals the near plane plus the camera-to-object
    /// z distance.
    /// </summary>
    private float computeWorldTouchPosX()
    {
        float touchPos = 0f;
        touchPos = Input.touchCount == 0 ? 0f : Input.GetTouch(0).position.x; 
        float d = Mathf.Abs(Camera.transform.position.z - transform.position.z);
        return Camera.ScreenToWorldPoint(new Vector3(touchPos, 0, Camera.nearClipPlane + d)).x;
    }

}
