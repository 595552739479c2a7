using UnityEngine;
using Drasaren;
using VectorToolsAPI = Drasaren.VectorToolsAPI;

public class KarplusStrong : MonoBehaviour
{
#region Parameters
	// Karplus-Strong excitation signal.
	public AudioClip excitationAudioClip;

	// Updated by Awake().
	public int SamplingRate { get; set; }

	// Controlled internally, can be used to disable unused synthesized sound from OnAudioFilterRead() to save CPU usage.
	public bool CurrentlyPlaying { get; private set; }

	// If true, infinite decay is used (strings last approximately equally long over the entire range of the instrument).
	// If false, the string decays slowly and sustains shorter when higher notes
	// are played. Sometimes DecayOn is not desirable, because the tones will die
	// out during sustained notes.
	//
	// IMPORTANT: If DecayOn is false, the loop filter may become unstable for 
	// low fundamental frequencies!
	private bool DecayOn { get; set; }
#endregion

#region Implementation
	/// <summary>
	/// Normalized to a peak of 1 in Awake. It stays null when no clip is set, and then each note
	/// starts from random noise instead.
	/// </summary>
	private float[] excitation;
	private int excitationReadPos;

	private float[] delayLine;
	/// <summary>
	/// Must stay at most 4096, the delayLine size, so f0 may not go below SamplingRate / 4096
	/// (about 11.7 Hz at 48 kHz).
	/// </summary>
	private int delayLength;
	private int readPos;

	// These are computed when SetBrightness() is called.
	private float brigthness = 0.05f; // A getter would be useful for this private variable.
	/// <summary>
	/// b0 + b1 is always 1 (see SetBrightness), so the loop filter has unity gain at DC and decay
	/// comes only from decayMultiplier.
	/// </summary>
	private float brigthness_b0;
	private float brigthness_b1;
	
	private float prevOutputSample;

	// Controls how long the synthesized sound keeps decaying. Computed for
	// each played note based on decayTimeT60 and the note's fundamental frequency.
	private float decayMultiplier = 0.9f;
	private float decayTimeT60 = 20.0f; // Changed at runtime by the GUI.

	// If the note is released even if the sound is not decayed completely,
	// decay faster. This prevents pitch bending when note releases.
	private float releaseDecay = 0.9f; // Changed at runtime by the GUI.

	// Low-pass to prevent aliasing etc.
	private float finalLowPass_b0 = 0.2f; // A scaling parameter: higher gives higher cutoff value.

	private SampleFilter pickDirectionFilter;

	private float pickDirection = 0.9f;

	/// <summary>
	/// Holds the previous filtered loop sample, not the previous input, so the brightness filter is
	/// recursive.
	/// </summary>
	private float prevSample;

#region MonoBehaviour methods
	void Awake()
	{
		SamplingRate = AudioSettings.outputSampleRate;
		// Allocate delay line (whole buffer with size = maximum delay length).
		// Assume lowest tone frequency A0 (and fs=96kHz) => 96000/27.5 = 3490.9 samples.
		// 4096 = 2^12, so need is 12-bit buffer.
		delayLine = new float[4096]; 

		if(excitationAudioClip != null)
		{
			excitation = new float[excitationAudioClip.samples];
			excitationAudioClip.GetData(excitation, 0);
			NormalizeAudio(excitation, excitation.Length);
		}

		// First notch filter that determines how the strings are "picked".
		pickDirectionFilter = new SampleFilter();
		pickDirectionFilter.b = new float[1];
		pickDirectionFilter.a = new float[2];
		// ResetStateVector and the setters below need these arrays allocated first; the sizes
		// match the indices SetPickDirection writes: b[0], a[0] and a[1].
		pickDirectionFilter.ResetStateVector();

		// These must be called to initialize the corresponding filter coefficients.
		SetPickDirection(pickDirection);
		SetBrightness(brigthness);

		// Initially, decay is on.
		DecayOn = true;

		// Handle synth notes triggered by KeyboardController.
		KeyboardController.NoteOn += PlayMidiNote;
		// The events are static, so OnDestroy must remove these handlers or the destroyed
		// component stays referenced.
		KeyboardController.NoteOff += StopMidiNote;
	}

	void OnDestroy()
	{
		// Unsubscribe.
		KeyboardController.NoteOn -= PlayMidiNote;
		KeyboardController.NoteOff -= StopMidiNote;
	}
#endregion

	public void SetBrightness(float aBrightness)
	{
		// First-order low-pass filter has the form 
		// H(z) = 1/(1-a1*z^{-1})
		//
		// with a1: 0 < a1 < 1. Higher means narrower bandwidth.
		//
		// Energy conservation: set b0 = (1-a1).

		brigthness = aBrightness; // Update private variable.

		// Example: brightness 0.05 gives b1 = 0.475 and b0 = 0.525. Brightness 1 gives b1 = 0 and
		// b0 = 1, leaving the loop unfiltered.
		brigthness_b1 = 0.5f*(1f - brigthness);
		brigthness_b0 = 1f - brigthness_b1;
	}


	static void NormalizeAudio(float[] data, int dataLen)
	{
		// The 0.001 floor keeps the division finite for a silent clip. A clip peaking at 0.25 is
		// scaled by 4, so its peak becomes 1.
		float maxAbs = 0.001f;
		for (int i = 0; i < dataLen; i++)
			if (data[i] > maxAbs)
				maxAbs = data[i];
			else if (data[i] < -maxAbs)
				maxAbs = -data[i];

		float scale = 1.0f / maxAbs;
		for (int i = 0; i < dataLen; i++)
			data[i] *= scale;
	}

	void RandomExcitation(float fundamentalFrequency)
	{
		// Delay length is an integer since it is an index to the delay line.
		delayLength = (int)(SamplingRate / fundamentalFrequency);

		Debug.Log("DelayLength = " + delayLength + " for f0 = " + fundamentalFrequency + ", fs = " + SamplingRate);

		for (int i = 0; i < delayLength; i++)
		{
			float z = (Random.value - 0.5f)*2.0f;
			delayLine[i] = z;
		}
		
		pickDirectionFilter.FilterArray(delayLine, delayLine, delayLength);

		// For 60dB decay in decayTimeT60 seconds:
		if (DecayOn)
			decayMultiplier = Mathf.Pow(0.001f, 1.0f/(fundamentalFrequency*decayTimeT60));
		else
			decayMultiplier = 1.0f;

		Debug.Log("Decay multiplier set to " + decayMultiplier);
	}

	public void SetPickDirection(float p)
	{
		// First-order notch filter has the form
		// H(z) = p - z^{-1} / 1 - p*z^{-1}

		// Save to private variable.
		pickDirection = p;

		pickDirectionFilter.b[0] = (1.0f - p);

		pickDirectionFilter.a[0] = 1.0f;
		pickDirectionFilter.a[1] = -p;
	}

	static void CopyLeftChannelDataToRight(float[] data)
	{
		// The step of 2 assumes an even data length; an odd one would index past the end.
		int dataLength = data.Length;

		// Stereo: fill right channel.
		for (int i=0; i!=dataLength; i = i+2)
		{
			data[i + 1] = data[i];
		}
	}

	public void PlayNote(float fundamentalFrequency)
	{
		// First disable synthesizing of possible previous note until new note is initialized.
		CurrentlyPlaying = false;

		if (excitation == null)
		{
			// Circular delay with periodic feedback (or no feedback at all, depends what loop filter is used...)
			// changing the delay sets the fundamental frequency.
			RandomExcitation(fundamentalFrequency);
		}
		else
		{
			// Use a read position to read the excitation signal.
			excitationReadPos = 0;
			delayLength = (int)(SamplingRate / fundamentalFrequency);
			decayMultiplier = DecayOn ? Mathf.Pow(0.001f, 1.0f/(fundamentalFrequency*decayTimeT60)) : 1.0f;

			// Reset delay line.
			VectorToolsAPI.VectorAPI.vfill(delayLine, 1, 0.0f, 0, delayLength);
		}

		// Restarting at 0 keeps readPos below a delayLength that may have shrunk for a higher
		// note.
		readPos = 0;

		prevSample = 0.0f; 
		prevOutputSample = 0.0f;

		// Synthesizing is implemented in OnAudioFilterRead. Only write into data buffer if CurrentlyPlaying.
		CurrentlyPlaying = true;
	}

	public void StopNote()
	{
		// OnAudioFilterRead will stop copying to data.
		CurrentlyPlaying = false;
	}

	public void PlayMidiNote(int midiNote)
	{
		Debug.Log("KarplusStrong: PlayMidiNote " + midiNote);

		PlayNote(KeyboardController.Midi2Hz(midiNote));
	}

	public void StopMidiNote(int midiNote)
	{
		Debug.Log("KarplusStrong: StopMidiNote " + midiNote);

		StopNote();
	}
	

	void OnAudioFilterRead(float[] data, int channels)
	{
		// When OnAudioFilterRead is called, data[] contains some value. Write zeros.
		int dataLength = data.Length;
		VectorToolsAPI.VectorAPI.vfill(data, 1, 0.0f, 0, dataLength);

		// Which amount of decaying is wanted in this sample frame?
		float decayNow = (CurrentlyPlaying ? decayMultiplier : releaseDecay ); 

		// Running sum.
		float oneZero_b1 = 1.0f - finalLowPass_b0;

		// Only the first channel of each interleaved frame is synthesized. The loop assumes
		// dataLength is a multiple of channels.
		for (int i=0; i!=dataLength; i = i+channels)
		{
			// Read sample from delay line.
			// No out-of-bounds possibility, because writing index is kept under buffer length.
			float currSample = delayLine[readPos];

			if (excitation != null && excitationReadPos < excitation.Length)
			{
				currSample += excitation[excitationReadPos];
				excitationReadPos++;
			}

			// Index management.
			int currWritePos = readPos;
			readPos++;
			if (readPos >= delayLength)
				readPos = 0;
			
			// Actual KS filtering. Same decaying in the loop filter as given in the Julius Smith book.
			currSample = decayNow * (brigthness_b0*currSample + brigthness_b1*prevSample);
			prevSample = currSample;

			delayLine[currWritePos] = currSample;

			// Averager filter to prevent the shrieking sound.
			float currOutputSample = finalLowPass_b0*currSample + oneZero_b1*prevOutputSample;
			prevOutputSample = currOutputSample;

			data[i] = currOutputSample;
		}

		// With more than two channels, the others stay zero from the fill above.
		if (channels == 2)
			CopyLeftChannelDataToRight(data);
	}
#endregion

#region GUI
	void OnGUI()
	{
		// For debugging purposes.
		GUILayout.BeginArea(new Rect(10, 10, 400, 400));

		// Brightness.
		float brightnessValue = GUILayout.HorizontalSlider(brigthness, 0f, 1f);
		if (brightnessValue != brigthness)
		{
			// value changed, update filter constants.
			SetBrightness(brightnessValue);
		}
		GUILayout.Label("Brightness " + brigthness);

		// Instant decay ON/OFF.
		DecayOn = GUILayout.Toggle(DecayOn, "Decay On");

		// Decay.
		if (DecayOn)
		{
			// Takes effect at the next note, since decayMultiplier is computed only when a note
			// starts.
			decayTimeT60 = GUILayout.HorizontalSlider(decayTimeT60, 0.1f, 30f);
			GUILayout.Label("Decay T60 (s): " + decayTimeT60);
		}

		// Release decay.
		releaseDecay = GUILayout.HorizontalSlider(releaseDecay, 0.8f, 0.95f);
		GUILayout.Label("Note release decay " + releaseDecay);

		// Pick direction.
		float pickValue = GUILayout.HorizontalSlider(pickDirection, 0f, 0.99f);
		if (pickValue != pickDirection)
		{
			SetPickDirection(pickValue);
		}
		GUILayout.Label("Pick direction: " + pickDirection);

		// Decimation filter.
		finalLowPass_b0 = GUILayout.HorizontalSlider(finalLowPass_b0, 0.001f, 1f);
		GUILayout.Label("Final low-pass control: " + finalLowPass_b0);

		GUILayout.EndArea();
	}
#endregion

}
