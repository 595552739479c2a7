using UnityEngine;
using Drasaren;
using VectorToolsAPI = Drasaren.VectorToolsAPI;

// This class implements a plucked string synthesizer in real-time,
// based on the C++ implementation of the Julius O. Smith's book "
// "Introduction to digital filters". Reference:

/*
// This implementation uses the C++ code from the book:
/ Karplus-Strong filter
// ----------------------
// 1. input excitation
// 2. dl[0]+dl[1]
// 3. feedback-factor A=0.995 to A=1.0 (e.g., 0.9990 to 0.9995)
// 4. remove high-freq (us of an averager)
*/

// -------------------
// We have the following (non-ideal) filters in the plucked string synthesizer. 
// To get relevant pitch, the delay line length is set according to the chosen tone.
//
//---------------> *------>
//    /|\           |   |1/(1-R*z^{-1})
//     |         /----- /|\ |
//     [D]      |   |    [*]R
//     |       /    \    |                      		OutputGain
//     |      / 	   \  |                       	   |\
//     -------<	.5  z^{-1} 	> -> .5  z^{-1}  -> -> -> |->
//     | Delay line L= f0/fs  LoopGain  |/OutputLossFilter(1-B0)/
//
// The output filter has transfer function 
//
// 1
// ------------------
// 1 - R*z^{-1}
//
// 1. Loop gain (gain, g), having transfer function: 
//
// B0 + (1-B0)*0.5*z^{-1}
//
// with 0 < B0 < 1.
//
// 2. Output loss filter, having transfer function: 
//
// 1-Rl
// ------------------
// 1 - Rl*z^{-1}

public class PluckedStringSynthesizer : MonoBehaviour
{

	// Parameters.
	public AudioClip excitationAudioClip;

	// Updated by Awake().
	public int SamplingRate { get; set; }

	// Controlled internally, can be used to disable unused synthesized sound e.g.
	// from OnAudioFilterRead() to save CPU usage.
	public bool CurrentlyPlaying { get; private set; }

	// If true, infinite decay is used (strings last approximately equally long over the entire range of the instrument).
	// If false, the string decays slowly and sustains shorter when higher notes
	// are played. Sometimes DecayOn is not desirable, because the tones will 
	// die out during sustained notes.
	private bool DecayOn { get; set; }

	// Implementation.
	private float[] excitation;

	private int excitationReadPos;

	// Implementation of PluckedStringSynthesizer is a circular delay line.
	private DelayLine stringLoop;

	// String loop filter.
	private OneZeroFilter stringLoopFilter;

	// Output integrator.
	private OnePoleFilter outputIntegrator;
	/// <summary>
	/// Zero at Awake, so the output filter starts with b0 = 1 and a1 = 0 and passes the signal
	/// unchanged.
	/// </summary>
	private float Rl;

	// Controls how long the synthesized sound keeps decaying. Computed for
	// each played note based on decayTimeT60 and the note's fundamental frequency.
	private float decayMultiplier = 0.9f;

	private float decayTimeT60 = 20.0f; // Changed at runtime by the GUI.

	// If the note is released even if the sound is not decayed completely,
	// decay faster. This prevents pitch bending when note releases.
	private float releaseDecay = 0.9f; // Changed at runtime by the GUI.


#region MonoBehaviour methods
	void Awake()
	{
		// Get value once per runtime, assume that does not change during runtime.
		SamplingRate = AudioSettings.outputSampleRate;

		// Allocate delay line (whole buffer with size defined by user)
		stringLoop = new DelayLine();
		stringLoop.SetMaxDelayLineLength(4096);
		stringLoop.SetDelay(1024.0f);
		
		// If no excitation signal given from outside, use an impulse.
		if(excitationAudioClip == null)
		{
			// A single sample of 1.0, so each note starts from one impulse in the loop.
			CreateImpulseExcitationSignal(1.0f);
		}
		else
		{
			ReadExcitationSignalFromAudioClip(excitationAudioClip);
		}

		// Initially, decay is on.
		DecayOn = true;

		outputIntegrator = new OnePoleFilter();
		// Must follow the allocation above, because the setter writes into outputIntegrator. The
		// same holds for the string loop filter below.
		SetOutputIntegratorController(Rl);
		outputIntegrator.previousOutputSample = 0.0f;

		stringLoopFilter = new OneZeroFilter();
		// 0.5 gives b1 = 0.5, a plain two-point average.
		SetStringLoopControllerValue(0.5f);
		stringLoopFilter.previousInputSample = 0.0f;

		// Handle synth notes triggered by KeyboardController.
		KeyboardController.NoteOn += PlayMidiNote;
		KeyboardController.NoteOff += StopMidiNote;
	}

	void OnDestroy()
	{
		// Unsubscribe.
		KeyboardController.NoteOn -= PlayMidiNote;
		KeyboardController.NoteOff -= StopMidiNote;
	}
#endregion

	// Reads sound file to excitation vector.
	public void ReadExcitationSignalFromAudioClip(AudioClip clip)
	{
		excitation = new float[clip.samples];

		clip.GetData(excitation, 0);

		excitationReadPos = 0;
	}

	public void CreateImpulseExcitationSignal(float unitImpulse)
	{
		excitation = new float[1]; // Only one element, because of impulse.
		excitation[0] = unitImpulse;

		excitationReadPos = 0;
	}

	public void SetStringLoopControllerValue(float b0)
	{
		// Filter coefficients.
		stringLoopFilter.b0 = b0;
		// b0 + b1 = 1 keeps unity gain at DC, so decay is set only by decayMultiplier. b0 = 0.7
		// gives b1 = 0.3.
		stringLoopFilter.b1 = 1.0f - b0;
	}

	public void SetOutputIntegratorController(float aRl)
	{
		Rl = aRl;
		// With a1 = -Rl, OnAudioFilterRead computes y = (1-Rl)*x + Rl*y[n-1]. Rl = 0.9 gives 0.1*x
		// + 0.9*previous, with unity gain at DC.
		outputIntegrator.b0 = 1.0f - Rl;
		outputIntegrator.a1 = -Rl;
	}

	// NOTE: fundamental frequency can be set at any time after Awake 
	// so it is possible to retune instruments etc.
	public void SetFundamentalFrequency(float f0)
	{
		// Float division, so a fractional delay such as 48000 / 440 = 109.09 is passed.
		stringLoop.SetDelay(SamplingRate / f0);

		// For 60dB decay in decayTimeT60 seconds:
		if (DecayOn)
			decayMultiplier = Mathf.Pow(0.001f, 1.0f / (f0 * decayTimeT60));
		else
			decayMultiplier = 1.0f;
	}
#region noteHandling

	public void PlayNote(float fundamentalFrequency)
	{
		// The delay line is not cleared here, so a new pluck adds to whatever the string still
		// holds.
		excitationReadPos = 0;

		// DecayOn and decayTimeT60 are read only here, so GUI changes take effect at the next
		// note.
		SetFundamentalFrequency(fundamentalFrequency);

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
		Debug.Log("PluckedStringSynthesizer: PlayMidiNote " + midiNote);

		PlayNote(KeyboardController.Midi2Hz(midiNote));
	}

	public void StopMidiNote(int midiNote)
	{
		Debug.Log("PluckedStringSynthesizer: StopMidiNote " + midiNote);

		StopNote();
	}

	void OnAudioFilterRead(float[] data, int channels)
	{
		// When OnAudioFilterRead is called, data[] contains some value. Write zeros.
		int dataLength = data.Length;
		VectorToolsAPI.VectorAPI.vfill(data, 1, 0.0f, 0, dataLength);

		// "Lazy sound release" 
		float decayNow = (CurrentlyPlaying ? decayMultiplier : releaseDecay); 

		// Only the first channel of each frame is written; the others stay zero unless copied to
		// the right channel below.
		for (int i = 0; i != dataLength; i = i + channels)
		{
			// Read sample from the output of the circular delay line.
			float currSample = stringLoop.GetCurrentSample();

			// Add excitation to the above, if not end of inpute signal sample array.
			if (0 <= excitationReadPos && excitationReadPos < excitation.Length)
				currSample += excitation[excitationReadPos];

			excitationReadPos++;

			//-> 1 
			//------------------------
			// 1 - R*z^{-1}
			float filteredSample = outputIntegrator.b0*currSample - outputIntegrator.a1*outputIntegrator.previousOutputSample;
			outputIntegrator.previousOutputSample = filteredSample;

			data[i] = filteredSample;
		
			// -> LPF(w) -> Decay
			//     /|\
			//      |
			//    (delayed)
			// B0 + (1-B0)*0.5*z^{-1}
			// Filter is causal, because input dependency is with less, not equal arrow.
			filteredSample = stringLoopFilter.b0*currSample + stringLoopFilter.b1*stringLoopFilter.previousInputSample;
			stringLoopFilter.previousInputSample = currSample;


				// Actual KS filtering. Same decaying in the loop filter as given in the Julius Smith book.
			filteredSample *= decayNow;

			// Write directly into the circular buffer.
			stringLoop.delayLineData[stringLoop.writeIndex] = filteredSample;
			
			// Increase write index etc.
			stringLoop.AdvanceWritePosition();
		}

		// Stereo: fill right channel.
		if (channels == 2)
			CopyLeftChannelDataToRight(data);
	}
#endregion

	// Copy left channel data to right channel.
	static void CopyLeftChannelDataToRight(float[] data)
	{
		int dataLength = data.Length;

		// Stereo: fill right channel.
		for (int i=0; i!=dataLength; i = i+2)
		{
			data[i + 1] = data[i];
		}
	}

#region GUI
	void OnGUI()
	{
		// For debugging purposes.
		GUILayout.BeginArea(new Rect(10, 10, 400, 400));
		
		// Instant decay
		DecayOn = GUILayout.Toggle(DecayOn, "Decay On");

		// Decay.
		if (DecayOn)
		{
			GUILayout.Label("Decay T60 (s): " + decayTimeT60);
			decayTimeT60 = GUILayout.HorizontalSlider(decayTimeT60, 0.1f, 30.0f);
		}

		// Release decay.
		GUILayout.Label("Note release decay " + releaseDecay);
		releaseDecay = GUILayout.HorizontalSlider(releaseDecay, 0.8f, 0.95f);
		
		// Controlling excitation should have effect for infinite decays.
		GUILayout.Label("String loop filter B0 " + stringLoopFilter.b0);
		float currVal = GUILayout.HorizontalSlider(stringLoopFilter.b0, 0.01f, 0.99f);
		if (currVal != stringLoopFilter.b0)
		{
			SetStringLoopControllerValue(currVal);
		}

		// Decimation filter.
		GUILayout.Label("Output filter B0 " + Rl);
		// The cap below 1 keeps the output one-pole stable. At 1, b0 would be 0 and no input would
		// pass.
		float currRl = GUILayout.HorizontalSlider(Rl, 0.0f, 0.99f);
		if (currRl != Rl)
		{
			SetOutputIntegratorController(currRl);
		}

		GUILayout.EndArea();
	}
#endregion

}
