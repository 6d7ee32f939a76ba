/*
 * Keeps one persistent instance across scene loads that listens for the Escape key, which Unity
 * also raises for the Android back button. After a short delay it shows an MNPopup asking to quit
 * the application or to cancel.
 */
using System.Collections;
using UnityEngine;

namespace CustomComponents
{
    public class AndroidBackController : MonoBehaviour
    {
        private const string PopupQuitAppTitle = "Dancing Ball 2";
        private const string PopupQuitAppMessage = "You are about to quit the game.";
        private const string PopupQuitAppPositiveAction = "Quit";
        private const string PopupQuitAppNegativeAction = "Cancel";

        private static AndroidBackController _instance;

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                // The first instance survives scene changes, and any later copy destroys its own
                // GameObject, so there is only one listener.
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Each key press starts its own delayed coroutine.
                StartCoroutine(ShowQuitPopUpWithDelay(0.15f));
            }
        }

        private static IEnumerator ShowQuitPopUpWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            MNPopup popUp = new MNPopup(PopupQuitAppTitle, PopupQuitAppMessage);
            popUp.AddAction(PopupQuitAppPositiveAction, Application.Quit);
            // Cancel is given an empty action, which leaves the game running.
            popUp.AddAction(PopupQuitAppNegativeAction, () => { });
            popUp.Show();
        }
    }
}
