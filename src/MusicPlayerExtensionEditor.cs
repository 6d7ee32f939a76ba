/*
 * Plays piano clips from Resources through an AudioSource added to the player's object, skipping
 * sample ids below 21; stopping does nothing.
 */
using UnityEngine;

public class MusicPlayerExtensionEditor : IMusicPlayerExtension
{
    private AudioSource _editorAudioSource;
    
    public void Initialize(MusicPlayer musicPlayer, System.Action<bool> callback)
    {
        this._editorAudioSource = musicPlayer.gameObject.AddComponent<AudioSource>();
        callback(true);
    }

    public void PlayNote(int noteId, int velocity, int trackId)
    {
        // If note is below the available samples range, skip it
        if (noteId < 21)
        {
            return;
        }
        
        // For example, note 60 loads "060_127", and velocity and track are ignored.
        var noteName = noteId.ToString().PadLeft(3,'0');
        var noteAudioClip = Resources.Load("Piano_v2_BRAVOLOR/" + noteName + "_127") as AudioClip;

        _editorAudioSource.PlayOneShot(noteAudioClip);
    }
    public void StopNote(int noteId, int velocity, int trackId) {}
    public void FullStop() {}
}
