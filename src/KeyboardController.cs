using UnityEngine;

// This script maps computer keyboard keys to MIDI note on/off events.
// The period and comma keys shift the played notes one octave up or down.
public class KeyboardController : MonoBehaviour
{
#region Interface.

	public delegate void Action<T>(T parameter);

#region Events
	public static event Action<int> NoteOn;

	public static event Action<int> NoteOff;
#endregion

	public static float Midi2Hz(float midiNote)
	{
		// MIDI 69 is A at 440 Hz, and every 12 steps doubles the frequency, e.g. 81 gives 880 Hz.
		return Mathf.Pow(2f, (midiNote - 69f)/12.0f)*440f;
	}

	public static string[] NoteNames = new string[] {"C", "C#/Db", "D", "D#/Eb", "E", "F", "F#/Gb", "G", "G#/Ab", "A", "A#/Bb", "B"};
			
#endregion

#region Implementation

	private int octaveOffset = 24; // 2 octaves

	/// <summary>
	/// The array order is semitone order: the index is added to octaveOffset, so reordering keys
	/// changes pitches.
	/// </summary>
	private KeyCode[] keys = new KeyCode[] { KeyCode.Z, KeyCode.S, KeyCode.X, KeyCode.D, KeyCode.C, KeyCode.V, KeyCode.G, KeyCode.B,
											KeyCode.H, KeyCode.N, KeyCode.J, KeyCode.M, KeyCode.Q, KeyCode.Alpha2, KeyCode.W, KeyCode.Alpha3,
											KeyCode.E, KeyCode.R, KeyCode.Alpha5, KeyCode.T, KeyCode.Alpha6, KeyCode.Y, KeyCode.Alpha7, KeyCode.U, KeyCode.I };

	

	void Update()
	{
		// Each key plays one semitone, starting from the current octave offset.
		for (int i = 0; i < keys.Length; i++)
		{
			// Note on.
			if (Input.GetKeyDown(keys[i]))
			{
				// The event is null when nothing has subscribed, and invoking it then would throw.
				if (NoteOn != null)
					NoteOn(i + octaveOffset);
			}

			// Note off.
			if (Input.GetKeyUp(keys[i]))
			{
				if (NoteOff != null)
					NoteOff(i + octaveOffset);
			}
		}

		// Octave up.
		if (Input.GetKeyUp(KeyCode.Period))
			octaveOffset += 12;

		// Octave down.
		if (Input.GetKeyUp(KeyCode.Comma))
			octaveOffset -= 12;
	}
#endregion

}
