/*
 * Plays one of three clips on the attached Animator by clip name: a start-menu animation or a left
 * or right swipe hint. Animator.Play needs a state with that name. The Animator is fetched once in
 * Awake.
 */
using UnityEngine;

public class SwipeHelperController : MonoBehaviour
{
    public AnimationClip startMenuAnim;

    public AnimationClip tutoSwipeRightAnim;
    public AnimationClip tutoSwipeLeftAnim;
    private Animator animator;
	// Use this for initialization
	void Awake () {
		animator = this.GetComponent<Animator>();
	}

    public void StartSwipeLeftAnim()
    {
        this.animator.Play(this.tutoSwipeLeftAnim.name);
    }

    public void StartSwipeRightAnim()
    {
        this.animator.Play(this.tutoSwipeRightAnim.name);
    }

    public void StartMenuAnim()
    {
        this.animator.Play(this.startMenuAnim.name);
    }
	
}
