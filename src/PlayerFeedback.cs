/*
 * Shows player feedback: a "+n" popup with a restarted animation when a perfect adds score, and a
 * hidden ball with death particles on a failed jump. ResetBallStatus shows the ball again.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerFeedback : MonoBehaviour
{
    public ScoreManager scoreManager;
    public BallCollisionHandler collisionHandler;
    public ParticleSystem[] deathFeedback;
    public MeshRenderer ballRenderer;

    public Text perfectTextFeedback;
    public Animator perfectAnimator;
    public AnimationClip perfectAnimationClip;

    // Use this for initialization
    void Start()
    {
        scoreManager.onScoreChangedByPerfectOrReset += (score, scoreAdded) =>
        {
            // Only positive gains show the popup; zero or negative changes are ignored. Rebind
            // resets the animator, so the clip restarts from the beginning on each perfect.
            if (scoreAdded > 0)
            {
                perfectTextFeedback.text = "+"+scoreAdded;
                perfectAnimator.Rebind();
                perfectAnimator.Play(perfectAnimationClip.name);
            }
        };

        collisionHandler.OnJumpFailed += () =>
        {
            ballRenderer.enabled = false;

            foreach (var item in deathFeedback)
            {
                item.Play();
            }
        };
    }



    public void ResetBallStatus()
    {
        ballRenderer.enabled = true;
    }
}
