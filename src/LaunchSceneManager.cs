/*
 * Runs the launch scene. It activates the Facebook SDK at start and on each resume, starts
 * AppsFlyer, and reports app start and the advertising id to Callevel. It then loads required
 * resources when the loader reports they are needed, and moves on to the next scene in build
 * order. DontDestroyOnLoad keeps the object alive after the scene changes, so its pause handler
 * keeps firing.
 */
using System.Collections;
using Callevel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LaunchSceneManager : MonoBehaviour
{
    public CallevelEventSender CallevelEventSender;
    
    public Text LoadingMessage;

    private RequiredResourceLoader _requiredResourceLoader;

    void Awake()
    {
        DontDestroyOnLoad(this);
        _requiredResourceLoader = new RequiredResourceLoader();
        
        // FB.Init is asynchronous, so when the SDK is not ready ActivateApp runs only from its
        // completion callback.
        if (Facebook.Unity.FB.IsInitialized)
        {
            Facebook.Unity.FB.ActivateApp();
        }
        else
        {
            Facebook.Unity.FB.Init(() =>
            {
                Facebook.Unity.FB.ActivateApp();
            });
        }
    }

    void Start()
    {
        AppsFlyer.setIsDebug( false );
        AppsFlyer.setAppID( "YOUR_APPSFLYER_APP_ID" );
        AppsFlyer.init( "YOUR_APPSFLYER_DEV_KEY" );
        
        CallevelEventSender.SendApplicationStartEvent();
        LoadRequiredResourcesIfNeeded();
        
        //Save device ID on Callevel
        var advertisingId = BouncingBallAds.AdvertisingIds.AdvertisingIdUtils.GetProvider().GetAdvertisingId();
        CallevelEventSender.SendAdvertisingId(advertisingId);
    }
    
    private void OnApplicationPause(bool pauseStatus) {
        // Only a resume (false) logs activation again, using the same ready-or-init pattern as
        // Awake.
        if (pauseStatus == false) { // app resume 
			if (Facebook.Unity.FB.IsInitialized) {
				Facebook.Unity.FB.ActivateApp();
			} else {
				Facebook.Unity.FB.Init(() => { 
					Facebook.Unity.FB.ActivateApp(); 
				});
			}
        }
    }

    private void LoadRequiredResourcesIfNeeded()
    {
        if (_requiredResourceLoader.NeedToBeLoaded())
        {
            StartCoroutine(LoadRequiredResources());
        }
        else
        {
            StartCoroutine(OnRequiredResourcesLoaded());
        }
    }

    IEnumerator LoadRequiredResources()
    {
        LoadingMessage.text = "Loading...";
        // The loader updates LoadingMessage while it works, and the scene change waits until it
        // finishes.
        yield return _requiredResourceLoader.Load(LoadingMessage, "Loading...");
        yield return OnRequiredResourcesLoaded();
    }
    
    IEnumerator OnRequiredResourcesLoaded()
    {
        LoadingMessage.text = "Starting...";
        
        // Loads the scene after the active one in build settings: a launch scene at index 0 leads
        // to index 1.
        yield return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
