/*
 * A Unity UI button that exposes its pressed state as a public property.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/BRAROTIAButton")]
public class BRAROTIAButton : Button
{
    public bool isPressed { get { return IsPressed(); } }
}
