/*
 * An Image subclass with no added behavior, registered in the UI component menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AddComponentMenu("UI/BRAROTIAButton")]
public class BRAROTIAImage : Image {

}
