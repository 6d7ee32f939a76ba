/*
 * Plays the perfect-hit clip whose array index matches the Intensity value, and does nothing when
 * no clip exists for that level.
 */
using UnityEngine;

public class PlatformPerfectIndicator : MonoBehaviour
{
    public enum Intensity
    {
        Level1,
        Level2,
        Level3,
        Level4
    }

    public AnimationClip[] animationClips;

    Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    public void StartPerfectAnimation(Intensity intensity)
    {
        if (animationClips.Length > (int)intensity)
        {
            animator.Play(animationClips[(int)intensity].name);
        }
    }
}
