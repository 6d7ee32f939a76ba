/*
 * Keeps the image showing the selected skin's selector sprite, both at start and on every later
 * skin change.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentSkinSprite : MonoBehaviour {

	public BallSkinHolder ballSkinHolder;

	public Image imageComponent;

	void Start()
	{
		imageComponent.sprite = ballSkinHolder.currentSkin.ballSelectorSprite;
		ballSkinHolder.OnCurrentSkinChanged += (BallSkin skin, BallSkin oldskin) => imageComponent.sprite = skin.ballSelectorSprite;
	}

}
