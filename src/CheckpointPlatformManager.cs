/*
 * Drives a checkpoint platform's look: its tint, its label text, and an on-hit burst of particles
 * plus an animation clip.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0618 // type or member is obsolete

public class CheckpointPlatformManager : MonoBehaviour
{
    public ParticleSystem[] onHitParticles;
    public AnimationClip animationOnHit;
    public Text textOnCheckpoint;

    public void SetTintColor(Color color)
    {
        // Writing sharedMaterial changes the color for every renderer that uses that material
        // asset.
        GetComponent<MeshRenderer>().sharedMaterial.color = color;
    }

    public void setText(string text)
    {
        textOnCheckpoint.text = text;
    }

    public void onHit()
    {
        foreach (var particle in onHitParticles)
        {
            particle.Play();
        }
        GetComponent<Animator>().Play(animationOnHit.name);
    }
}
