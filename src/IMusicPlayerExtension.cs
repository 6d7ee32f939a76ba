/*
 * Contract for a music player extension: initialization that reports a boolean through a callback,
 * starting and stopping notes per track, and a full stop.
 */
using System;
using UnityEngine;

public interface IMusicPlayerExtension
{
    void Initialize(MusicPlayer musicPlayer, Action<bool> callback);
    void PlayNote(int noteId, int velocity, int trackId);
    void StopNote(int noteId, int velocity, int trackId);
    void FullStop();
}
