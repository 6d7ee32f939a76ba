/*
 * Holds three colors for a world skin: top, bottom and particle gradient.
 */
using UnityEngine;

public class WorldSkin : MonoBehaviour
{
    public Color TopGradientColor;
    public Color BottomGradientColor;
    public Color ParticlesGradientColor;
}
