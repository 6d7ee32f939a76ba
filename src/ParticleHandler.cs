/*
 * Keeps three groups of particle effects under this object in step with the ball skin, the combo
 * level and the world skin. A ball skin change destroys the current instances and clones the new
 * skin's prefabs. Combo level changes and failed jumps play or stop the groups, and world skin
 * changes recolor them. _CurrentColor is the shared state: ApplyColorToParticles records each
 * color it applies, and CreateParticlesForSkin reapplies it to fresh instances unless the skin
 * keeps its own colors.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleHandler : MonoBehaviour
{
    public BallSkinHolder ballSkinHolder;
    public ScoreManager scoreManager;
    public WorldSkinner worldSkinner;
    public BallCollisionHandler collisionHandler;

    /// <summary>
    /// Last color applied; reused when a new skin's effects are created, so they match the current
    /// world without waiting for another world skin event.
    /// </summary>
    private Color _CurrentColor;
    [HideInInspector]
    public List<ParticleSystem> baseFeedback = new List<ParticleSystem>();
    [HideInInspector]
    public List<ParticleSystem> fullFeedback = new List<ParticleSystem>();
    [HideInInspector]
    public List<ParticleSystem> fullOnceFeedback = new List<ParticleSystem>();

    private void Awake()
    {
        ballSkinHolder.OnCurrentSkinChanged += (newSkin, oldSkin) => CreateParticlesForSkin(newSkin);

        // Levels 1 to 4 play the base group. Exactly 5 starts the one-shot group together with the
        // full group, above 5 plays the full group, and 0 stops every group. Negative values match
        // no branch and change nothing. For example, going from 4 to 5 triggers fullOnce and full
        // but does not stop base.
        scoreManager.onComboLevelChanged += (int score) =>
        {
            if(score < 5 && score > 0)
            {
                foreach (var item in baseFeedback)
                {
                    item.Play();
                }
            }
            else if(score > 5)
            {
                foreach (var item in fullFeedback)
                {
                    item.Play();
                }
            } 
            else if(score == 5)
            {
                foreach (var item in fullOnceFeedback)
                {
                    item.Play();
                }
                foreach (var item in fullFeedback)
                {
                    item.Play();
                }
            }else if(score == 0)
            {
                foreach (var item in fullFeedback)
                {
                    item.Stop();
                }
                foreach (var item in baseFeedback)
                {
                    item.Stop();
                }
                foreach (var item in fullOnceFeedback)
                {
                    item.Stop();
                }
            }
        };

        // Skins flagged conserveColors keep their own particle colors, so world color changes are
        // only remembered for the next skin.
        worldSkinner.OnCurrentSkinChanged += (newSkin) => 
        {
            if(!ballSkinHolder.currentSkin.conserveColors)
                ApplyColorToParticles(newSkin.ParticlesGradientColor);
            else
                _CurrentColor = newSkin.ParticlesGradientColor;
        };

        // A failed jump stops all three groups, the same as a combo level of 0.
        collisionHandler.OnJumpFailed += () =>
        {
            foreach (var item in fullFeedback)
            {
                item.Stop();
            }
            foreach (var item in baseFeedback)
            {
                item.Stop();
            }
            foreach (var item in fullOnceFeedback)
            {
                item.Stop();
            }
        };
    }
    private void Start()
    {
        // Built here as well as on the skin change event, so the skin already selected at startup
        // gets its effects.
        CreateParticlesForSkin(ballSkinHolder.currentSkin);

        // Checked for null because a world skin may not exist yet; in that case the effects keep
        // the color set by CreateParticlesForSkin.
        if(worldSkinner.GetCurrentSkin() != null && !ballSkinHolder.currentSkin.conserveColors)
            ApplyColorToParticles(worldSkinner.GetCurrentSkin().ParticlesGradientColor);

    }

    public void CreateParticlesForSkin(BallSkin newSkin)
    {
		// Old instances are destroyed before the lists are cleared; clearing first would lose the
		// references and leave the clones as children of this object.
		foreach (var item in baseFeedback) {
			Destroy (item.gameObject);
		}
		foreach (var item in fullFeedback) {
			Destroy (item.gameObject);
		}
		foreach (var item in fullOnceFeedback) {
			Destroy (item.gameObject);
		}
        baseFeedback.Clear();
        fullFeedback.Clear();
        fullOnceFeedback.Clear();
        foreach (var item in newSkin.baseFeedback)
        {
            // Each prefab is cloned as a child of this object and placed at its origin, so every
            // effect follows the ball.
            ParticleSystem temp = Instantiate(item, this.transform) ;
            temp.transform.localPosition = Vector3.zero;
            baseFeedback.Add(temp.GetComponent<ParticleSystem>());
        }
        foreach (var item in newSkin.fullFeedback)
        {
            ParticleSystem temp = Instantiate(item,this.transform);
            temp.transform.localPosition = Vector3.zero;
            fullFeedback.Add(temp.GetComponent<ParticleSystem>());
        }
        foreach (var item in newSkin.fullOnceFeedback)
        {
            ParticleSystem temp = Instantiate(item, this.transform);
            temp.transform.localPosition = Vector3.zero;
            fullOnceFeedback.Add(temp.GetComponent<ParticleSystem>());
        }



        // Skins flagged conserveColors keep their prefab colors, and others take _CurrentColor. On
        // the first call from Start that color may not have been set yet, and Start then applies
        // the world color itself.
        if (!newSkin.conserveColors)
        {
            ApplyColorToParticles(_CurrentColor);
        }

        System.GC.Collect();
    }

    /// <summary>
    /// Recolors every live effect and records the color for later skins. In each
    /// color-over-lifetime gradient, keys that are pure white or have zero alpha are kept, and
    /// every other key becomes the new color; alpha keys stay unchanged. For example, keys red,
    /// white, red recolored with blue give blue, white, blue. The start color is set too. The three
    /// loops do the same work for the base, one-shot and full groups.
    /// </summary>
    public void ApplyColorToParticles(Color color)
    {
        _CurrentColor = color;
        var white = Color.white;
        for (int i = 0; i < baseFeedback.Count; i++)
        {
            // The module value forwards to the particle system, so assigning its color below
            // updates the system.
            var cmodule = baseFeedback[i].colorOverLifetime;

            var keyColor = baseFeedback[i].colorOverLifetime.color.gradient.colorKeys;
            for (int j = 0; j < keyColor.Length; j++)
            {
                if (keyColor[j].color != white && keyColor[j].color.a > 0f)
                {
                    keyColor[j].color = color;
                }
            }

            // The edited keys are written back by building a new Gradient from them and the
            // original alpha keys, then assigning it to the module.
            Gradient gradient = new Gradient();
            gradient.SetKeys(keyColor, cmodule.color.gradient.alphaKeys);
            cmodule.color = gradient;

            baseFeedback[i].startColor = color;
        }

        for (int i = 0; i < fullOnceFeedback.Count; i++)
        {
            var cmodule = fullOnceFeedback[i].colorOverLifetime;

            var keyColor = fullOnceFeedback[i].colorOverLifetime.color.gradient.colorKeys;
            for (int j = 0; j < keyColor.Length; j++)
            {
                if (keyColor[j].color != white && keyColor[j].color.a > 0f)
                {
                    keyColor[j].color = color;
                }
            }

            Gradient gradient = new Gradient();
            gradient.SetKeys(keyColor, cmodule.color.gradient.alphaKeys);
            cmodule.color = gradient;


            fullOnceFeedback[i].startColor = color;
        }

        for (int i = 0; i < fullFeedback.Count; i++)
        {
            var cmodule = fullFeedback[i].colorOverLifetime;

            var keyColor = fullFeedback[i].colorOverLifetime.color.gradient.colorKeys;
            for (int j = 0; j < keyColor.Length; j++)
            {
                if (keyColor[j].color != white && keyColor[j].color.a > 0f)
                {
                    keyColor[j].color = color;
                }
            }

            Gradient gradient = new Gradient();
            gradient.SetKeys(keyColor, cmodule.color.gradient.alphaKeys);
            cmodule.color = gradient;


            fullFeedback[i].startColor = color;
        }
    }
}
