/*
 * Builds the game's note sequence from a MIDI file stored as JSON. Track 0 gives the notes to
 * play, track 1 the accompaniment, and all later tracks a merged background layer. Each main note
 * collects the notes that start before the next main note. The result is cached after the first
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SequencesSamplesProvider
{
    private readonly MidiFile _sequencesSource;
    
    private GameNote[] _sampleSequence;

    public SequencesSamplesProvider(TextAsset sequenceFile)
    {
        // The JSON must have at least two tracks, because tracks[1] is read.
        _sequencesSource = JsonUtility.FromJson<MidiFile>(sequenceFile.text);
    }

    public GameNote[] GetSamplesSequence()
    {
        if (_sampleSequence != null)
        {
            return _sampleSequence;
        }
        
        var notes = new List<GameNote>();
        var mainNotesTrack = _sequencesSource.tracks.First();
        var mainNotes = mainNotesTrack.notes;
        var noteAmount = mainNotes.Length;

        var accompagnementTrackNotes = new List<MidiNote>(_sequencesSource.tracks[1].notes);

        var backgroundTracksNotes = new List<MidiNote>();

        for (int i = 2; i < _sequencesSource.tracks.Length; i++)
        {
            backgroundTracksNotes.AddRange(_sequencesSource.tracks[i].notes);
        }

        // Both lists are sorted by time because the loops below walk them with cursors that never
        // move back.
        accompagnementTrackNotes = accompagnementTrackNotes.OrderBy(note => note.time).ToList();
        backgroundTracksNotes = backgroundTracksNotes.OrderBy(note => note.time).ToList();

        var accompagnementSourceAmount = accompagnementTrackNotes.Count;
        var backgroundNotesSourceAmount = backgroundTracksNotes.Count;

        var accompagnementTrackNote = 0;
        var backgroundTrackNote = 0;
        
        for (int i = 0; i < noteAmount; i++)
        {
            var note = mainNotes[i];
            
            var gameNote = new GameNote
            {
                noteToPlay = note,
                backgroundNotes = new List<MidiNote>(),
                perfectNotes = new List<MidiNote>()
            };

            // The last main note is bounded by float.MaxValue, so it absorbs every remaining note.
            var nextNoteStartTime = i + 1 < noteAmount ? mainNotes[i + 1].time : float.MaxValue;
            
            // With main notes at 0 and 2 and accompaniment notes at 0.5, 1.9 and 2.1, the first
            // group gets 0.5 and 1.9, and the second gets 2.1.
            for (;accompagnementTrackNote < accompagnementSourceAmount && accompagnementTrackNotes[accompagnementTrackNote].time < nextNoteStartTime; accompagnementTrackNote++)
            {
                gameNote.perfectNotes.Add(accompagnementTrackNotes[accompagnementTrackNote]);
            }

            for (;backgroundTrackNote < backgroundNotesSourceAmount && backgroundTracksNotes[backgroundTrackNote].time < nextNoteStartTime; backgroundTrackNote++)
            {
                gameNote.backgroundNotes.Add(backgroundTracksNotes[backgroundTrackNote]);
            }
            
            notes.Add(gameNote);
        }

        _sampleSequence = notes.ToArray();

        return _sampleSequence;
    }
}
