/*
 * Shows a loader object while IAPHandler.RestoreTransactions runs and hides it when the callback
 * fires, whatever the result.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class RestoreHandler : MonoBehaviour
{

    public GameObject loader;
    public IAPHandler iAPHandler;

    public void restore()
    {
        loader.SetActive( true );

        iAPHandler.RestoreTransactions(( success ) =>
        {
            loader.SetActive( false );
        });
    }

}
