/*
 * Each time the menu is enabled, writes the manager's best score to the text with one decimal
 * place.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class StartMenu : MonoBehaviour {
	public Text ScoreText;
	
	public ScoreManager scoreManager;

	// Use this for initialization
	void OnEnable () {

		UpdateBestTextScore ();
	}

	public void UpdateBestTextScore() {
		
		ScoreText.text = scoreManager.maxScore.ToString("0.0");
	}
}
