using System;
using System.Collections;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public static MusicPlayer instance;
    public bool isMuted = false;

    public event Action<bool> MuteStateChangedEvent;
    public event HasPlayedNoteEvent hasPlayedNoteEvent;
    
    private IMusicPlayerExtension _musicPlayerExtension;
    
    private bool _initialized;

    private void Awake()
    {
        _musicPlayerExtension = CreateMusicPlayerExtension();

        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }

        DontDestroyOnLoad(this);
        
        initialize();
    }


    public void initialize()
    {
        _musicPlayerExtension.Initialize(this, isExtensionInitialized => _initialized = isExtensionInitialized);
    }


    public void playNote(MidiNote note, float delay, bool isAccompagnement, float pitch, bool isGrowing = false, float perfectStreak = 0)
    {
        StartCoroutine(playNoteCoroutine(note, delay, isAccompagnement, pitch, isGrowing, perfectStreak));
    }

    public void playWordlTransition(){
        if (isMuted || !_initialized)
        {
            return;
        }
        
        _musicPlayerExtension.PlayNote(6, 127, 0);
    }

    public void playDeath(){
         if (isMuted || !_initialized)
        {
            return;
        }

        _musicPlayerExtension.PlayNote(7, 127, 0);
    }

    public void playWrongNote()
    {
        if (isMuted || !_initialized)
        {
            return;
        }
        
        _musicPlayerExtension.PlayNote(1, 100, 0);
    }

    public void playSuccessNote(){
        if (isMuted || !_initialized)
        {
            return;
        }

        _musicPlayerExtension.PlayNote(5, 100, 0);
    }

    public void playPerfect(float perfectStreak)
    {
        if (isMuted || !_initialized)
        { 
            return;
        }

        perfectStreak = Mathf.Min(9,Mathf.Max(0, perfectStreak));

        var perfectStreakFloat = Mathf.Pow(perfectStreak / 8, 2);

        if (perfectStreak > 5)
        {
            _musicPlayerExtension.PlayNote(4, (int)(102 + perfectStreakFloat * 7), 0);
        }
        
        _musicPlayerExtension.PlayNote(3, 100, 0);
    }


    public void toggleMute()
    {
        isMuted = !isMuted;

        MuteStateChangedEvent?.Invoke(isMuted);

        if (isMuted)
        {
            stopAllNotes();
        }
    }


    private IEnumerator playNoteCoroutine(MidiNote note, float delay, bool isAccompagnement, float pitch, bool isGrowing, float perfectStreak)
    {
        if (isMuted)
        {
            yield break;
        }
        
        yield return new WaitForSeconds(delay);

        if (isMuted || !_initialized)
        {
            yield break;
        }

        var velocity = Mathf.RoundToInt(note.velocity * 127);

        _musicPlayerExtension.PlayNote(note.midi, velocity, isAccompagnement ? 1 : 0);
        
        hasPlayedNoteEvent?.Invoke(note.midi);

        if (!isAccompagnement && perfectStreak > 0)
        {
            perfectStreak = Mathf.Min(9,Mathf.Max(0, perfectStreak));

            var perfectStreakFloat = Mathf.Pow(perfectStreak / 8, 2);

            _musicPlayerExtension.PlayNote(2, (int)(104 + 22 * perfectStreakFloat), 0);
            if (perfectStreak > 5)
            {
                _musicPlayerExtension.PlayNote(4, (int)(102 + perfectStreakFloat * 7), 0);
            }
            if (isGrowing)
            {
                _musicPlayerExtension.PlayNote(3, 119, 0);
            }
        }

        yield return new WaitForSeconds(note.duration / pitch);

        if (isMuted)
        {
            yield break;
        }
        _musicPlayerExtension.StopNote(note.midi, velocity, isAccompagnement ? 1 : 0);
    }


    public void stopAllNotes()
    {
        StopAllCoroutines();
        _musicPlayerExtension.FullStop();
    }


    private static IMusicPlayerExtension CreateMusicPlayerExtension()
    {
#if UNITY_EDITOR
        return new MusicPlayerExtensionEditor();
#elif UNITY_IOS
        return new MusicPlayerExtensionIos();
#elif UNITY_ANDROID
        return new MusicPlayerExtensionAndroid();
#else
        return new MusicPlayerExtensionEditor();
#endif
    }
}
