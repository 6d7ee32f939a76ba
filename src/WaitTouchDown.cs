/*
 * Yield instruction that keeps a coroutine waiting until the first touch is held or moving,
 * provided that touch began while the start button was pressed. A touch that begins off the button
 * is ignored until the next touch begins.
 */
using UnityEngine;

public class WaitTouchDown : CustomYieldInstruction
{
    public WaitTouchDown(BRAROTIAButton startButton)
    {
        button = startButton;
    }

    BRAROTIAButton button;
    public override bool keepWaiting
    {
        get
        {
            return (GetIsTouching(button) == false);
        }
    }

    /// <summary>
    /// Set only on a Began frame and kept across frames. It starts false, so a touch already in
    /// progress when waiting starts is accepted.
    /// </summary>
    bool hasStartedOutsidePlayZone;

    public bool GetIsTouching() => GetIsTouching(button);

    public bool GetIsTouching(BRAROTIAButton startbutton)
    {
        if (Input.touchCount == 0)
        {
            return false;
        }

        // On the Began frame itself the phase check below returns false, so acceptance comes at
        // the earliest on the next frame.
        if (Input.GetTouch(0).phase == TouchPhase.Began)
        {
            hasStartedOutsidePlayZone = startbutton.isPressed == false;
        }

        if (hasStartedOutsidePlayZone == true)
        {
            return false;
        }

        var phase = Input.GetTouch(0).phase;

        return phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
    }
}
