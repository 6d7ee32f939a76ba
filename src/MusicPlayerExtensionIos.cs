/*
 * Forwards every call unchanged to native code linked into the iOS app itself, so the id, velocity
 * and track are passed through as they are, and any sample routing happens on the native side.
 */
using System.Runtime.InteropServices;

public class MusicPlayerExtensionIos : IMusicPlayerExtension
{
    #region Native Methods

    [DllImport("__Internal")]
    private static extern void initializeSoundSystem();

    [DllImport("__Internal")]
    private static extern void playNote(int noteID, int velocity, int trackID);

    [DllImport("__Internal")]
    private static extern void stopNote(int noteID, int velocity, int trackID);
    
    [DllImport("__Internal")]
    private static extern void fullStop();

    #endregion
    
    public void Initialize(MusicPlayer musicPlayer, System.Action<bool> callback)
    {
        // Setup is synchronous: the native sound system is initialized before the callback reports
        // true on the calling thread.
        initializeSoundSystem();
        callback(true);
    }
    
    public void PlayNote(int noteId, int velocity, int trackId)
    {
        playNote(noteId, velocity, trackId);
    }
    
    public void StopNote(int noteId, int velocity, int trackId)
    {
        stopNote(noteId, velocity, trackId);
    }
    
    public void FullStop()
    {
        fullStop();
    }
}
