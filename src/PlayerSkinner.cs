/*
 * Applies the selected skin's mesh and texture to this object at start and on every change. The
 * texture goes on sharedMaterial, so every renderer sharing that material changes too.
 */
using UnityEngine;

public class PlayerSkinner : MonoBehaviour {

    public BallSkinHolder ballSkinHolder;
	MeshRenderer meshRenderer;
    MeshFilter meshFilter;

    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();

        ballSkinHolder.OnCurrentSkinChanged += (BallSkin newskin, BallSkin oldskin) => {
            meshFilter.mesh = newskin.ballMesh;
            meshRenderer.sharedMaterial.mainTexture = newskin.texture;
        };

        meshFilter.mesh = ballSkinHolder.currentSkin.ballMesh;
        meshRenderer.sharedMaterial.mainTexture = ballSkinHolder.currentSkin.texture;
    }
}
