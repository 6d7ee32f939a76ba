/*
 * Switches a platform to its passed look, through an animation, once the player moves past it
 * along z, checked every frame; SwitchToOnTexture puts the on material back when the platform is
 * recycled.
 */
using UnityEngine;
using System.Collections;

public class PlatformOnOffIndicator : MonoBehaviour
{
    public Material onMaterial;
    public AnimationClip platformPassedAnimation;
    private Coroutine _checkOffRoutine;

    public void StartCheckOff(GameObject player)
    {
        if (_checkOffRoutine == null)
        {
            _checkOffRoutine = StartCoroutine(CheckOffRoutine(player));
        }
    }

    public void StopCheckOff()
    {
        if (_checkOffRoutine != null)
        {
            StopCoroutine(_checkOffRoutine);
            _checkOffRoutine = null;
        }
    }

    public void SwitchToOffTexture()
    {
        GetComponent<Animator>().Play(platformPassedAnimation.name);
    }

    public void SwitchToOnTexture()
    {
        GetComponent<MeshRenderer>().sharedMaterial = onMaterial;
    }

    private IEnumerator CheckOffRoutine(GameObject player)
    {
        while (true)
        {
            yield return null;
            if (transform.position.z < player.transform.position.z)
            {
                SwitchToOffTexture();
                // The routine ends on its own here, so the handle is cleared to let StartCheckOff
                // begin a new check later.
                _checkOffRoutine = null;
                yield break;
            }
        }
    }
}
