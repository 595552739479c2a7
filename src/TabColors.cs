/*
 * Picks display colours for single notes by finger and for chord blocks by chord name.
 */
using UnityEngine;

public class TabColors : MonoBehaviour {

	public Color[] singleNoteColorsByFinger;
	public Color[] pitchClassColors;
	
	public Color xChordBlockColor;
	public Color oChordBlockColor;

	public Color successfullChordBlockColor = Color.green;
	public Color failedChordBlockColor = Color.red;

	public Color GetColorForFingerId (sbyte fingerId)
    {
		// Out-of-range ids are clamped, so -1 gives the first colour and 9 with five colours gives
		// the last.
		var index = Mathf.Clamp((int) fingerId, 0, singleNoteColorsByFinger.Length - 1);
		return singleNoteColorsByFinger[index];
	}
	
	public Color GetColorForChordName (string chordName)
    {
		if (chordName == "X") {
			return xChordBlockColor;
		}

		if (chordName == "O") {
			return oChordBlockColor;
		}

		int pitchClass = ChordLibrary.GetPitchClassForChordName(chordName);
		
		// An unrecognised chord name (-1) falls back to the first pitch-class colour.
		if (pitchClass == -1) {
			pitchClass = 0;
		}
		
		return pitchClassColors[pitchClass];
	}
}
