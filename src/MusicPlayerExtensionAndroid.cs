/*
 * Drives the native "synthesizer" library on Android. Initialize loads seven sample files into
 * slots 0 to 6 on a background thread and then reports success. Note ids below 21 go to those
 * sample slots, and higher ids go to the synthesizer voice, so callers use small ids for effects
 * and MIDI numbers for music.
 */
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

public class MusicPlayerExtensionAndroid : IMusicPlayerExtension
{
    #region Native Methods

    [DllImport("synthesizer")]
    private static extern void playNote(int noteId, int velocity, int trackId);

    [DllImport("synthesizer")]
    private static extern void stopNote(int noteId, int velocity, int trackId);
    
    [DllImport("synthesizer")]
    private static extern void fullStop();

    [DllImport("synthesizer")]
    private static extern void loadSample(string filePathDat, int sampleId);

    [DllImport("synthesizer")]
    private static extern void playSample(int sampleId);

    [DllImport("synthesizer")]
    private static extern void stopSample(int sampleId);

    #endregion
    
    public void Initialize(MusicPlayer musicPlayer, System.Action<bool> callback)
    {
        // The current activity is reached through the Java bridge on the calling thread to find
        // the app's private files directory before the worker starts.
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        var fileDir = activity.Call<AndroidJavaObject>("getFilesDir");
        var fileDirPath = fileDir.Call<string>("getAbsolutePath");

        // The callback fires on this worker thread, only after all seven load calls have returned.
        var initThread = new Thread(() =>
        {
            LoadSample(0, "wrong_1", fileDirPath);
            LoadSample(1, "SimonPerfectSound1", fileDirPath);
            LoadSample(2, "SimonPerfectSound_Sparkle", fileDirPath);
            LoadSample(3, "SimonPerfectSound2", fileDirPath);
            LoadSample(4, "success_1", fileDirPath);
            LoadSample(5, "interLevel", fileDirPath);
            LoadSample(6, "death5", fileDirPath);

            callback(true);
        }) {
            Name = "MusicPlayer::initThread"
        };
        
        initThread.Start();
    }
    
    public void PlayNote(int noteId, int velocity, int trackId)
    {
        // If note is below the available samples range, just play a sample
        if (noteId < 21)
        {
            // Id 1 maps to slot 0 and id 7 to slot 6, matching the load order above; for example,
            // PlayNote(5, 100, 0) plays slot 4.
            playSample(noteId - 1);
        }
        else
        {
            playNote(noteId, velocity, trackId);
        }
    }
    
    public void StopNote(int noteId, int velocity, int trackId)
    {
        // If note is below the available samples range, just stop a sample
        if (noteId < 21)
        {
            // Uses the same id-minus-one mapping as PlayNote, so a sample started by an id is
            // stopped by that same id.
            stopSample(noteId - 1);
        }
        else
        {
            stopNote(noteId, velocity, trackId);
        }
    }
    

    public void FullStop()
    {
        fullStop();
    }


    private static void LoadSample(int sampleId, string sampleFileName, string extStoragePath)
    {
        // Each sample resolves to a .dat file in a fixed subfolder of the files directory taken in
        // Initialize.
        var filePath = extStoragePath + "/game_audio/com_brarotia_dancingball2/effect_v1/" + sampleFileName + ".dat";
        loadSample(filePath, sampleId);
    }
}
