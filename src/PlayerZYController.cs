/*
 * Drives the ball's height, forward position and spin. In moving mode, a coroutine copies the
 * GameProgression each frame: z from forward progression, y from a parabolic bounce over the cycle
 * ratio, and a roll about X. In jump mode, the ball bounces in place on its own one-second timer
 * until EndJumpRoutine sets a stop. Both modes share one coroutine slot, so a start is ignored
 * while either runs until StopMoving. Listeners are told after every position update.
 */
using UnityEngine;
using System.Collections;


public class PlayerZYController : MonoBehaviour
{
    public delegate void OnPlayerDidUpdatePosition(PlayerZYController player);
    public event OnPlayerDidUpdatePosition OnPlayerDidUpdatePositionDelegate;

    public BallCollisionHandler collisionHandler;
    public MeshRenderer mesh;

    public GameObject Platform;

    private Coroutine _movingCoroutine;
    private GameProgression _progression;
    private float _yOffset;
    private float _JumpTimer;

    public float rotationsByCycle = 1f;
    private float bounceAmplitude = 0.61f;
    private float bounceAmplitudeMultiplicator = 1f;
    private int targetEndJump = -1;

    private System.Action EndJumpCallback;

    public void StartMoving(GameProgression progression)
    {
        _progression = progression;
        bounceAmplitudeMultiplicator = 1f;
        // Half the platform height plus half the ball height, so at the bottom of a bounce the
        // ball rests on the platform.
        _yOffset = (Platform.GetComponent<MeshRenderer>().bounds.size.y + mesh.bounds.size.y) * 0.5f;
        if (ReferenceEquals(_movingCoroutine, null))
        {
            _movingCoroutine = StartCoroutine(MovingRoutine(progression));
        }

        // Subscribing here means a successful landing cancels any super jump multiplier.
        EnableSuperJump();
    }

    public void StartYJump()
    {
        bounceAmplitudeMultiplicator = 1f;
        _yOffset = (Platform.GetComponent<MeshRenderer>().bounds.size.y + mesh.bounds.size.y) * 0.5f;
        targetEndJump = -1;
        if (ReferenceEquals(_movingCoroutine, null))
        {
            _movingCoroutine = StartCoroutine(JumpRoutine());
        }
    }

    public void StopMoving()
    {
        if (!ReferenceEquals(_movingCoroutine, null))
        {
            StopCoroutine(_movingCoroutine);
            _movingCoroutine = null;
        }

        DisableSuperJump();
    }

    public void PopToProgression(GameProgression progression)
    {
        var position = transform.position;
        position.y = ComputeY(progression);
        position.z = ComputeZ(progression);

        mesh.transform.rotation = Quaternion.AngleAxis(ComputeRotation(progression), Vector3.right);

        transform.position = position;

        if(!ReferenceEquals(OnPlayerDidUpdatePositionDelegate, null))
        {
            OnPlayerDidUpdatePositionDelegate(this);
        }
    }

    /// <summary>
    /// Starts a new progression cycle with the multiplier and raises the bounce height by the same
    /// factor until the next successful landing.
    /// </summary>
    public void StartSuperJump(float jumpMulitlicator, GameProgression progression)
    {
        progression.StartNewCycle(jumpMulitlicator);
        bounceAmplitudeMultiplicator = jumpMulitlicator;
    }


    private void EnableSuperJump()
    {
        // Removing first keeps the handler subscribed only once, even when StartMoving is called
        // repeatedly.
        collisionHandler.OnJumpSuccess -= OnJumpSuccess;
        collisionHandler.OnJumpSuccess += OnJumpSuccess;
    }

    private void DisableSuperJump()
    {
        collisionHandler.OnJumpSuccess -= OnJumpSuccess;
    }

    IEnumerator MovingRoutine(GameProgression progression)
    {
        var ttransform = this.gameObject.transform;
        while (true)
        {
            yield return null;

            PopToProgression(progression);

        }
    }


    /// <summary>
    /// Returns the seconds until the bounce ends: the next whole second of _JumpTimer plus the
    /// delay. For example, a timer of 2.3 and a delay of 1 end at 4, returning 1.7. JumpRoutine
    /// reads the request on its next frame.
    /// </summary>
    public float EndJumpRoutine(int delayInSeconds, System.Action callback)
    {
        targetEndJump = delayInSeconds;
        EndJumpCallback = callback;

        return (Mathf.CeilToInt(_JumpTimer) + targetEndJump) - _JumpTimer;
    }

    IEnumerator JumpRoutine()
    {
        var ttransform = this.gameObject.transform;

        // Stays -1 until a stop is requested, so the loop runs until then.
        int targetEndTimer = -1;

        while(targetEndTimer < 0 || targetEndTimer > _JumpTimer )
        {
            yield return null;
            if(targetEndJump >= 0)
            {
                targetEndTimer = Mathf.CeilToInt(_JumpTimer) + targetEndJump;
                // Cleared so the target is computed once, not again each frame without the delay.
                targetEndJump = -1;
            }
            // _JumpTimer keeps counting across jump runs; nothing in this class resets it.
            _JumpTimer += Time.deltaTime;

            var position = ttransform.position;
            // The fractional part is the position within a one-second bounce. A whole second is
            // the bottom, so the stop always lands there.
            position.y = ComputeY(_JumpTimer % 1f);
            ttransform.position = position;

            if (!ReferenceEquals(OnPlayerDidUpdatePositionDelegate, null))
            {
                OnPlayerDidUpdatePositionDelegate(this);
            }
        }


        // The callback runs once and is then cleared.
        if (EndJumpCallback != null)
        {
            EndJumpCallback();
            EndJumpCallback = null;
        }
    }

    float ComputeZ(GameProgression progression)
    {
        return progression.ForwardProgression;
    }

    float ComputeY(GameProgression progression)
    {
        return ComputeY(progression.CycleRatio);
    }
    float ComputeRotation(GameProgression progression)
    {
        // Total cycles times rotations per cycle, in degrees: 2.5 cycles at 1 rotation gives 900.
        return (progression.CycleCounter + progression.CycleRatio) * rotationsByCycle * 360;
    }

    /// <summary>
    /// The parabola 4r(1 − r) is 0 at r = 0 and r = 1 and peaks at 1 when r = 0.5. The top of the
    /// bounce is therefore 0.61 × multiplier above the resting offset.
    /// </summary>
    float ComputeY(float r)
    {
        return bounceAmplitude * bounceAmplitudeMultiplicator * ((4f * r) - (4f * r * r)) + _yOffset; ;
    }




    void OnProgressCycleDidCompleted(GameProgression progress)
    {
        progress.StartNewCycle();
        bounceAmplitudeMultiplicator = 1f;
    }

    void OnJumpSuccess(GameObject platform, float precision, bool isCheckpoint)
    {
        // Only a super jump changes the multiplier, so ordinary landings leave the cycle alone.
        if (bounceAmplitudeMultiplicator != 1f)
        {
            _progression.StartNewCycle(1f);
            bounceAmplitudeMultiplicator = 1f;
        }
    }
}
