using System;

/// <summary>
/// A song as JSON, read with JsonUtility: tracks of notes, track 0 the main notes, track 1 the
/// accompaniment, later tracks the background.
/// </summary>
[Serializable]
public class MidiFile
{
    public MidiTrack[] tracks;
}

[Serializable]
public class MidiTrack
{
    public MidiNote[] notes;
}

/// <summary>
/// A note: its MIDI number, start time and duration in seconds, and velocity from 0 to 1.
/// </summary>
[Serializable]
public class MidiNote
{
    public int midi;
    public float time;
    public float duration;
    public float velocity;
}
