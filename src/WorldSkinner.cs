/*
 * Stores the current world skin, which starts null, and raises the change event on every set, even
 * when the same skin is set again.
 */
using System;
using UnityEngine;

public class WorldSkinner : MonoBehaviour
{

    WorldSkin currentSkin;
    public event Action<WorldSkin> OnCurrentSkinChanged;

    public WorldSkin GetCurrentSkin()
    {
        return this.currentSkin;
    }
    
    public void SetCurrentSkin(WorldSkin skin)
    {
        this.currentSkin = skin;
        if (this.OnCurrentSkinChanged != null)
        {
            OnCurrentSkinChanged(skin);
        }
    }
}
