/// <summary>
/// Callback signature reporting a played note by its MIDI note number.
/// </summary>
public delegate void HasPlayedNoteEvent(int midiNote);
