/*
 * Plain data only: GameNote groups MidiNote references, all starting null, and Music holds a MIDI
 * TextAsset and WorldSkin.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameNote
{
    public MidiNote noteToPlay = null;

    public List<MidiNote> backgroundNotes = null;

    public List<MidiNote> perfectNotes = null;

}

public class Music : MonoBehaviour
{
    public TextAsset MidiFile;
    public WorldSkin skin; 
}
