using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class RequiredResourceLoader
{

	/// <summary>
	/// Starts the native synthesizer and blocks the coroutine until it reports initialized. The
	/// label is updated with extraction progress.
	/// </summary>
	public IEnumerator Load(Text loadingMessage, string defaultText)
	{

        // The class name must not be obfuscated
        AndroidJavaClass unityPlayerActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        // Get the singleton
        AndroidJavaObject unityPlayerActivity = unityPlayerActivityClass.GetStatic<AndroidJavaObject>("currentActivity");


		// The class name must not be obfuscated
		AndroidJavaClass synthesizerAppManagerClass = new AndroidJavaClass("com.brarotia.sdk.synthesizer.SynthesizerAppManager");

		// Get the singleton
		AndroidJavaObject synthesizerAppManager = synthesizerAppManagerClass.CallStatic<AndroidJavaObject>("getInstance");


        // The class name must not be obfuscated
        AndroidJavaClass soundExtractorManagerInstanceClass = new AndroidJavaClass("com.bravolor.android.sdk.extractor.SoundExtractorManager$Instance");

        // Get the singleton
        AndroidJavaObject soundExtractorManager = soundExtractorManagerInstanceClass.CallStatic<AndroidJavaObject>("get",unityPlayerActivity);


        // The class name must not be obfuscated
        AndroidJavaClass soundSystemLauncherUtilsClass = new AndroidJavaClass("com.obleren.dancingball2.unitylib.SoundSystemLauncherUtils");

        // call launchSynthesizerInitializer()
        soundSystemLauncherUtilsClass.CallStatic("launchSynthesizerInitializer",unityPlayerActivity);

        // The two values start different, so the label is written on the first pass, before any
        // progress is read.
        var progress = 0.0f;
        var lastUiUpdateProgress = -1.0f;

		// Build In wait loop
		while(!synthesizerAppManager.Call<bool>("isInitialized"))
		{
            // Maybe update UI
            if (progress != lastUiUpdateProgress) {
                // progress is formatted as a fraction with the percent format: 0.42 shows as 42%.
                loadingMessage.text = string.Format("{0:d} {1:0%}", defaultText, progress);
                lastUiUpdateProgress = progress;
            }

            // Wait
            yield return new WaitForSeconds(0.1f);


			AndroidJavaObject progressJava = soundExtractorManager.Call<AndroidJavaObject>("getExtractFromAssetsProgress");

			// Progress is read after the wait, so the label shows it on the next pass. The value
			// is assumed to be 0 to 1 to fit the percent format.
			progress = progressJava.Call<float>("getProgressPercent");
			progressJava.Dispose();
		}

		// Short extra pause after init, before the caller goes on.
		yield return new WaitForSeconds(0.5f);
	}
	
	public bool NeedToBeLoaded()
	{
		return true;
	}


}
