/*
 * On Start, the component turns itself off and deactivates its whole GameObject.
 */
using UnityEngine;

namespace CustomComponents
{
    public class AndroidDisabler : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            enabled = false;
            gameObject.SetActive(false);
        }
    }
}
