using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class GameNotesPlayer : MonoBehaviour
{

	public GameNote[] Notes { get; private set; } //The order is important

	private Coroutine _playNoteCoroutine;
	private bool _isPause = true;

	public void Load(Music music, float startOffset = 0)
	{
		var sequencesSamplesProvider = new SequencesSamplesProvider(music.MidiFile);

		Load(sequencesSamplesProvider, startOffset);
	}

	public void Load(SequencesSamplesProvider samplesProvider, float startOffset = 0)
	{
		//Build the music sequence
		Notes = samplesProvider.GetSamplesSequence();

		NormalizeNotes(Notes, GameProgression.CycleDuration, startOffset);
	}

	public void StartPlayNotes(GameProgression progression)
	{
		if (_playNoteCoroutine == null)
		{
			_playNoteCoroutine = StartCoroutine(PlayNotesRoutine(Notes, progression));
		}
		_isPause = false;
	}

	public void StopPlayNotes()
	{
		if (_playNoteCoroutine != null)
		{
			StopCoroutine(_playNoteCoroutine);
			_playNoteCoroutine = null;
		}
	}

	public void PausePlayNotes()
	{
		_isPause = true;
	}

	public void PlayWorldTransitionNote()
	{
		MusicPlayer.instance.playWordlTransition();
	}
	
	public void PlayDeath()
	{
		MusicPlayer.instance.playDeath();
	}

	public void PlayPerfect(float perfectStreak)
	{
		MusicPlayer.instance.playPerfect(perfectStreak);
	}

	private IEnumerator PlayNotesRoutine(GameNote[] notes, GameProgression progression)
	{
		int index = 0;
		float timeOrigine = 0;

		var player = MusicPlayer.instance;

		while (true)
		{
			if (_isPause)
			{
				yield return null;
				continue;
			}

			// Notes must not be empty; the index wraps to 0 after the last note, so the sequence
			// loops for as long as the routine runs.
			var note = notes[index];
			var noteToPlay = note.noteToPlay;
			var noteToPlayTime = noteToPlay.time;
			// Note times are relative to the current loop, so they are compared against time
			// elapsed since timeOrigine, not against absolute progression time.
			if (noteToPlayTime <= progression.CurrentTime - timeOrigine)
			{
				var timeScale = progression.TimeScale;
				
				player.playNote(noteToPlay, 0, false, timeScale);
				note.backgroundNotes.ForEach(c =>
				{
					// Background notes are delayed by their offset from the main note, divided by
					// the time scale, so at a scale of 2 an offset of 0.5 plays 0.25 later.
					player.playNote(c, (c.time - noteToPlayTime)/timeScale, true, timeScale);
				});

				index++;
				if (index >= notes.Length)
				{
					// Each new loop restarts its time origin at the moment the last note fires.
					timeOrigine = progression.CurrentTime;
					index = 0;
				}
			}

			yield return null;
		}
	}

	//Vs normalize approach, this hypothesis is more robust when there is multi tempo music
	private void NormalizeNotes(GameNote[] notes, float cycleDuration, float startOffset)
	{
		//We build cycle parts with the notes, and normalize per part
		//We don't have to normalize the last note (since there no more transition note) and characterNote is already in [0;1]
		float curveFactor = 0;
		// Where the current main note lands before the offset: the first note's time scaled by the
		// first gap's factor, then one cycle after the previous note.
		float normalizedTime = 0;

		for (int i = 0; i < notes.Length - 1; i++)
		{
			var currentPositionNote = notes[i];
			var nextPositionNote = notes[i + 1];

			//Current position note
			var note = currentPositionNote.noteToPlay;
			var noteTime = note.time;

			var timeWindow = nextPositionNote.noteToPlay.time - note.time;

			// Each gap between consecutive notes is stretched to one cycle: a gap of 0.25 with a
			// cycle of 1 gives a factor of 4.
			curveFactor = cycleDuration / timeWindow;
			if (i == 0) normalizedTime = note.time * curveFactor;

			note.duration *= curveFactor;
			note.time = normalizedTime + startOffset;

			// Background notes keep their offset from the main note, stretched by the same factor.
			foreach (var midiNote in currentPositionNote.backgroundNotes)
			{
				midiNote.duration *= curveFactor;
				midiNote.time = (midiNote.time - noteTime) * curveFactor + note.time;
			}
			normalizedTime += cycleDuration;
		}

		//Last note
		var lastPositionNote = notes[notes.Length - 1];

		var lastNote = lastPositionNote.noteToPlay;
		var lastNoteTime = lastNote.time;
		// The last note reuses the factor of the previous gap because it has no following note to
		// measure against.
		lastNote.duration *= curveFactor;
		lastNote.time = normalizedTime + startOffset;

		foreach (var midiNote in lastPositionNote.backgroundNotes)
		{
			midiNote.duration *= curveFactor;
			midiNote.time = (midiNote.time - lastNoteTime) * curveFactor + lastNote.time;
		}
	}
}
