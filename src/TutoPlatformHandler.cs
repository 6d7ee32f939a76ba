/*
 * Runs the swipe tutorial on a platform. Shader floats _minX and _maxX on the platform's shared
 * material mark a band, and each phase sets that band, the swipe hint and a tutorial UI animation.
 * Whether the tutorial was played comes from a JSON file loaded in Awake. On Start, an unplayed
 * tutorial enters the right-swipe phase, while a played one does nothing further. The platform
 * color follows the top gradient color of the current world skin. The countdown phase saves the
 * played flag and starts a timer that then enters the end phase, which has no actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutoPlatformHandler : MonoBehaviour
{
    public enum TutorialPhase
    {
        leftSwipe,
        rightSwipe,
        countdown,
        end,
    }

    TutorialPersistance persistance;
    public WorldSkinner skinner;
    public void SwitchToState(TutorialPhase phase, float timeToStart = 0f) {
        switch (phase)
        {
            case TutorialPhase.leftSwipe:
                platformRenderer.sharedMaterial.SetFloat("_minX", 0.8f);
                platformRenderer.sharedMaterial.SetFloat("_maxX", 1);
                this.tutoUIAnimations.animator.Play(this.tutoUIAnimations.step1ToStep2Animation.name);
                this.SwipeHelperController.StartSwipeLeftAnim();
                break;
            // Right-swipe is the first phase entered and the only one that activates the tutorial
            // UI.
            case TutorialPhase.rightSwipe:
                platformRenderer.sharedMaterial.SetFloat("_minX", 0f);
                platformRenderer.sharedMaterial.SetFloat("_maxX", 0.2f);
                this.SwipeHelperController.StartSwipeRightAnim();
                this.tutoUI.SetActive(true);
                this.tutoUIAnimations.animator.Play(this.tutoUIAnimations.step1IdleAnimation.name);
                break;
            case TutorialPhase.countdown:
                platformRenderer.sharedMaterial.SetFloat("_minX", 0f);
                platformRenderer.sharedMaterial.SetFloat("_maxX", 0f);
                // The flag is saved as soon as the countdown begins, so leaving during the
                // countdown still counts the tutorial as played.
                persistance.hasPlayedTutorial = true;
                persistance.saveToFile();
                this.tutoUIAnimations.animator.Play(this.tutoUIAnimations.step2OutAnimation.name);
                this.StartCoroutine(tutorialCountdownRoutine(timeToStart));
                break;
            case TutorialPhase.end:
                break;
            default:
                break;
        }
    }

    public bool showTutorial {
        get {
            // Stays true until the countdown phase sets and saves the persisted flag.
            return !this.persistance.hasPlayedTutorial;
        }
    }

     void Awake()
    {
        this.persistance = TutorialPersistance.loadFromFile();
        // Awake collapses the band to 0–0 and hides the tutorial UI before Start chooses a phase.
        this.platformRenderer.sharedMaterial.SetFloat("_minX", 0f);
        this.platformRenderer.sharedMaterial.SetFloat("_maxX", 0f);
        tutoUI.SetActive(false);
    }


    // Use this for initialization
    void Start()
    {
        platformRenderer.sharedMaterial.color = this.skinner.GetCurrentSkin().TopGradientColor;
        // The color is read once above, and after that follows skin changes through the skinner's
        // event.
        this.skinner.OnCurrentSkinChanged += this.OnSkinChange;
        if (persistance.hasPlayedTutorial)
        {
            this.PrepareForStandardPlay();
        }
        else
        {
            this.PrepareForTutorial();
        }
    }
    
    private void PrepareForTutorial() {
        
        SwitchToState(TutorialPhase.rightSwipe, 0);
    }

    private void PrepareForStandardPlay()
    {
    }

    IEnumerator tutorialCountdownRoutine(float timer) {
        // Counts down by frame time: 1.5 seconds at 60 fps takes about 90 frames. A timer of 0 or
        // less skips the loop and enters the end phase at once.
        while (timer > 0) {
            timer -= Time.deltaTime;
            yield return null;
        }

        SwitchToState(TutorialPhase.end, 0);
    }

    private void OnSkinChange(WorldSkin newSkin) {
        platformRenderer.sharedMaterial.color = newSkin.TopGradientColor;
    }

    public MeshRenderer platformRenderer;

    public SwipeHelperController SwipeHelperController;
    public Text tutoText;
    public GameObject tutoUI;
    public TutoUIAnimations tutoUIAnimations;
    public string swipeRightText;
    public string swipeCenterText;
}
