/*
 * Holds the Animator and the three clips that the tutorial platform handler plays.
 */
using UnityEngine;

public class TutoUIAnimations : MonoBehaviour
{
    public AnimationClip step1IdleAnimation;
    public AnimationClip step1ToStep2Animation;
    public AnimationClip step2OutAnimation;
    public Animator animator;
}
