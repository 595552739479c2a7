using UnityEngine;
using System;
using System.Collections.Generic;
using Drasaren.MicrophoneOld;

namespace Drasaren.MicrophoneOld
{
	using Microphone = UnityEngine.Microphone;
	/**	<summary>Provides a signal that is the builting microphone signal</summary>
	 *	<remarks>It is important to ensure that the Signal Sinks that get
	 *	added have tags that are unique, otherwise the AddAudioSignalSink
	 *	method will fail because a sink with that tag is already in the 
	 * 	collection.</remarks>
	 */
	[RequireComponent(typeof (AudioSource))]
	public class MicSignalFeederOld : MonoBehaviour 
	{
		/**	<summary>Delegate for callback that is attached to MicSignalFeeder instance</summary>
		 *	<remarks>Callback methods get periodically called with
		 *	recorded audio data.</remarks>
		 */
		public delegate void AudioSignalSink(float[] samples, int count, int channels, double timeAt);
		
		/**	<summary>Name of the device that the MicSignalFeeder is currently using</summary>
		 *	<remarks>Null when the MicSignalFeeder is not using a device, or
		 *	no device has been selected yet for the MicSignalFeeder.
		 */
		private string deviceName = null;
		
		/**	<summary>How many chunks of data the MicSignalFeeder has
		 *	read and fed so far since it was initialized</summary>
		 */
		private int chunksRead = 0;

		/**	<summary>How many chunks of data to take from the recording device per
		 *	processing cycle</summary>
		 *	<remarks>The default is to each time take 20ms worth of audio data.
		 *	The lower the value, the lower the latency between a sound from the
		 *	microphone arriving and being processed.</remarks>
		 */
		public float audioChunkSzSec = 0.02f;

		/**	<summary>How many samples to take from the recording device per
		 *	processing cycle</summary>
		 *	<remarks>Used internally by the computer. */
		public int audioChunkSzSamples;
		
		/**	<summary>The last position in the internal buffer array where we read a chunk from</summary>
		 */
		private int lastReadChunkAt;

		/**	<summary>The last position in the internal buffer array where we read data from (until we make for one chunk of data to feed to sinks)</summary>
		 */
		private int lastReadDataAt;

		/**	<summary>Time at beginning of the recording clip</summary>
		 */
		private DateTime recStartTime;
		
		/**	<summary>Accumulated time so far that we've observed since the start
		 *	of the current recording callback
		 */
		private double timeSinceRecStartSec = 0;
		
		/**	<summary>How many times the calculated time has fallen out of sync with the real time by at least 15ms</summary>
		 */
		private int timeOutOfSyncCount;
		
		/**	<summary>This array of floats holds one chunk of audio data</summary>
		 */
		private float[] chunkBuffer;
		
		/**	<summary>Temporary buffer for circular array returns when passing
		 *	chunk to the audio clip
		 */
		private float[] tempBuffer;

		/** <summary>Lists all the external AudioSignalSink subscribers that take one chunk of audio data at a time</summary>
		 */	
		private Dictionary<string, AudioSignalSink> SignalSinks;
		
		/** <summary>List of tags to be removed from the audio sink list after e.g. a loop through all these sinks finished</summary>
		 */
		private List<string> sinksScheduledForRemoval = new List<string>();
		
		/** <summary>
		 *  The sampling rate preferred for the recording. 
		 *  For optimum results, should be equal to the engine output sampling rate.
		 *  But if the recording device won't support it, then it is best set to
		 *  the maximum value that it (hopefully) will support and then 
		 *  we will take an integer fraction of that to feed to the sampling rate.
		 *  </summary>
		 */
		private int samplingRateHz = 44100; // Overridden later, by default we try to use output engine frequency
		
		/**	<summary>Getter for the sampling rate used by the mic feeder</summary>
		 */
		public int GetSamplingRateHz()
		{
			return samplingRateHz;
		}
		
		/// <summary>
		/// Counts live instances across the class. Awake increments it and OnDestroy decrements it.
		/// </summary>
		private static int initializeCount; // class singleton instance counter

		private int initializationCount;

		private int recordingLengthSec;

		private double timeScale;

		// How many consecutive samples Unity's timestamps should be off to consider the time base out of sync 
		private const int maxTimeOutOfSyncCount = 20;

		/** <summary>How many time units the timestamp can differ from the estimated time 
		 * to consider that the timestamp is out of sync with our estimate
		 */
		private const double timestampOutOfSyncTolerance = 0.015;

		/** <summary>How many time units the timestamp can differ from the estimated time 
		 * to immediately jump the estimated timestamp forward instead of a blend interpolation
		 */
		private const double timestampResetTolerance = 0.1; // 100ms
		
		/**	<summary>The number of times the audio input data has been initialized this application was started</summary>
		 */
		public int InitializationCount
		{
			get { return initializationCount; }
    		private set { initializationCount = value; }
		}

		/**	<summary>Length of the looping recording buffer in seconds. 
		 * Won't take effect until restart of recording.</summary>
		 */
		public int RecordingLengthSec
		{
			get { return recordingLengthSec; }
			set { recordingLengthSec = value; }
		}

		/**	<summary>Factor applied to the duration of recorded samples when estimating their time</summary>
		 */
		public double TimeScale
		{
			get { return timeScale; }
			set { timeScale = value; }
		}
		
		/**	<summary>External API to add an audio signal sink as callback</summary>
		 */
		public void AddAudioSignalSink(AudioSignalSink aSink, string sinkTag)
		{
			if (SignalSinks == null) SignalSinks = new Dictionary<string, AudioSignalSink>();
			Debug.Log("Adding audio signal sink: " + sinkTag);
			// Re-adding a tag that is pending removal drops the old entry now, so Add does not
			// throw. Any other duplicate tag throws from Dictionary.Add.
			if (sinksScheduledForRemoval.Remove(sinkTag)) SignalSinks.Remove(sinkTag);
			SignalSinks.Add(sinkTag, aSink);
		}
		
		/**	<summary>External API to remove an audio signal sink as callback</summary>
		 */
		public void RemoveAudioSignalSink(string sinkTag)
		{
			if (SignalSinks != null)
			{
				Debug.Log ("Removing audio signal sink: " + sinkTag);
				// Removal is deferred to the next read cycle, so sinks are not removed while they
				// are being fed. Unknown tags are ignored there.
				sinksScheduledForRemoval.Add (sinkTag);
			}
		}
		
		/**	<summary>Getter for the list of available recording device names</summary>
		 */
		public string[] GetMicrophoneDeviceList()
		{
			return Microphone.devices;
		}
		
		private void Awake () 
		{			
			// Starts at -1 so the first successful Initialize makes it 0.
			InitializationCount = -1;
			TimeScale = 1d;
			RecordingLengthSec = 1;
			
			initializeCount++; // For checking how many instances have been created so far
				
			if (initializeCount > 1) Debug.LogError("Creating more than one MicSignalFeeder, required singleton pattern");

			if (IsMicrophoneAvailable())
			{
				// The first listed device is used by default.
				deviceName = GetMicrophoneDeviceList()[0];
				Initialize();
			}
		}

		private void OnDestroy()
		{
			StopRecording();
			initializeCount--;
		}

		/**	<summary>Selects the recording device to use, if it is among the available devices</summary>
		 */
		public bool SetRecordingDevice(string newDeviceName)
		{
			bool found = false;
			string[] devices = GetMicrophoneDeviceList();

			if (devices != null)
			{
				foreach (string device in devices)
				{
					if (newDeviceName == device)
					{
						found = true;
						break;
					}
				}
			}

			if (!found)
			{
				Debug.LogWarning("Trying to set recording device to " + newDeviceName + " but could not find it in current devices. Doing nothing");
				return false;
			}

			bool wasRecording = IsRecording();
			if (wasRecording) StopRecording(); // the old device is ended, the new one records in its place
			deviceName = newDeviceName;
			Initialize();
			if (wasRecording) StartRecording();
			return true;
		}
		
		/**	<summary>Getter for the name of the recording device currently selected
		 */
		public string GetCurrentRecordingDeviceName()
		{
			return deviceName;
		}

		private void Initialize() 
		{
			Debug.Log("Available microphone devices: " + String.Join(", ", GetMicrophoneDeviceList()) + ", count = " + GetMicrophoneDeviceList().Length);
			
			if (!IsMicrophoneAvailable()) 
			{
				Debug.LogWarning("Microphone.devices.Length == 0, no microphone.");
				return;
			}
			
			if (deviceName == null) 
			{
				Debug.LogWarning("No recording device selected for microphone");
				return;
			}
			
			int minFreq = 0, maxFreq = 0;
			Microphone.GetDeviceCaps(deviceName, out minFreq, out maxFreq);
			if (minFreq == 0 && maxFreq == 0) // No info available, assume up to 48kHz
			{
				maxFreq = 48000;
			}
			
			samplingRateHz = AudioSettings.outputSampleRate;
			// Use half the device engine sampling rate, if it's available
			if (samplingRateHz > 40000 && minFreq <= samplingRateHz/2) samplingRateHz /= 2;
			
			// Limit to possible values of the recording device
			if (samplingRateHz > maxFreq) samplingRateHz = maxFreq;
			if (samplingRateHz < minFreq)  samplingRateHz = minFreq;
			
			// PROBLEM with removing completely!
			// On ARM devices we have massive delay in output if we use a higher frequency
			// Just limit this to 24kHz for now, allows us to reach 35ms currently
			samplingRateHz = 24000;

			// At 24000 Hz and 0.02 s, a chunk is 480 samples.
			audioChunkSzSamples = Mathf.RoundToInt(samplingRateHz * audioChunkSzSec);
			chunkBuffer = new float[audioChunkSzSamples];
			tempBuffer = new float[audioChunkSzSamples];
			
			timeSinceRecStartSec = 0;
			
			InitializationCount++;
			
			Debug.Log ("Recording sampling rate set to " + samplingRateHz + 
						", audio engine output sampling rate " + AudioSettings.outputSampleRate + 
						", audioChunkSzSamples: " + audioChunkSzSamples + ", initialization count " + InitializationCount);
		}
		
		// Update is called once per frame
		private void Update () 
		{
			ReadAndFeedMicrophoneSignal();
		}
		
		private void ReadAndFeedMicrophoneSignal()
		{
    		// While not recording, pending sink removals wait too.
    		if (!Microphone.IsRecording(deviceName) || audio.clip == null) return;

			// Remove sinks from processing that were scheduled for removal
			foreach (string removeTag in sinksScheduledForRemoval)
			{
				SignalSinks.Remove (removeTag);
			}
			sinksScheduledForRemoval.Clear();

			int bufferSize = audio.clip.samples;
			int recordingPosition = Microphone.GetPosition(deviceName);
			// Samples recorded that have not yet been fed to feeder sinks
			int remainingRecordedChunk = (recordingPosition - lastReadDataAt + bufferSize) % bufferSize;
			// Samples recorded since the last time check
			int newSamples = (recordingPosition - lastReadChunkAt + bufferSize) % bufferSize;
			
			if (newSamples > 0) 
			{
				lastReadChunkAt = recordingPosition;
				// We can determine the time the chunk started and ended at, based on 
				// it's known sampling-rate
				recStartTime = System.DateTime.Now;
				// Wall-clock seconds since DateTime's epoch.
				double currentTimeSec = recStartTime.Ticks / (double)TimeSpan.TicksPerSecond;
				// The estimate advances by the new samples' duration times timeScale. 480 samples
				// at 24000 Hz add 0.02 s.
				double estimateSec = timeSinceRecStartSec + newSamples / (double)samplingRateHz * timeScale;

				// Check if we need to reset our absolute-time keeper to real time or just ignore this
				if (currentTimeSec > estimateSec + timestampOutOfSyncTolerance)
				{
					timeOutOfSyncCount++;
				}
				else
				{
					timeOutOfSyncCount = 0;
				}
				
				// The time base resets after more than 20 such updates in a row, or at once when
				// real time leads by more than 100 ms. Zero is used as the reset marker.
				if (timeOutOfSyncCount > maxTimeOutOfSyncCount || 
					currentTimeSec > estimateSec + timestampResetTolerance)
				{
					timeSinceRecStartSec = 0;
				}
				
				// Use the real time if it is behind the estimate or if we need to reset to real time
				if (currentTimeSec < estimateSec || timeSinceRecStartSec == 0) 
				{
					timeSinceRecStartSec = currentTimeSec;
				}
				else
				{
					timeSinceRecStartSec = estimateSec;
				}
			}

			// Record and feed audio if we have filled the buffer
			while (remainingRecordedChunk >= audioChunkSzSamples) 
			{
				if (lastReadDataAt + audioChunkSzSamples <= bufferSize) 
				{
					audio.clip.GetData(chunkBuffer, lastReadDataAt);
				} 
				else 
				{
					// GetData doesn't support wrapping, so we need to split it up.
					int availableAtTheEnd = bufferSize - lastReadDataAt;
					int neededFromTheBeginning = audioChunkSzSamples - availableAtTheEnd;
					// tempBuffer is chunk-sized, so this read covers the clip's last chunk of
					// samples, and its tail is copied. With a buffer of 24000, lastReadDataAt
					// 23800 and 480-sample chunks, 200 samples come from the end and 280 from the
					// start.
					audio.clip.GetData(tempBuffer, bufferSize - tempBuffer.Length);
					int copyChunkFrom = 0;
					Array.Copy( tempBuffer, tempBuffer.Length - availableAtTheEnd, chunkBuffer, 0, availableAtTheEnd );
					copyChunkFrom = availableAtTheEnd;
					audio.clip.GetData(tempBuffer, 0);
					Array.Copy( tempBuffer, 0, chunkBuffer, copyChunkFrom, neededFromTheBeginning );
				}
				
				// The end of this audio chunk at the estimated absolute time
				double chunkEndTimeSec = timeSinceRecStartSec - 
					((remainingRecordedChunk - audioChunkSzSamples) / (double)samplingRateHz * timeScale);
				
				// Feed any signal sinks
				if (SignalSinks != null) 
				{
					// Feeding from a copy of the values keeps the iteration valid if a sink adds
					// sinks during its callback.
					List<AudioSignalSink> sinks = new List<AudioSignalSink>(SignalSinks.Values);
					foreach (AudioSignalSink aSink in sinks) 
					{
						// chunkBuffer is reused for every chunk, so sinks must copy data they
						// keep. The channel count is always 1.
						aSink(chunkBuffer, chunkBuffer.Length, 1, chunkEndTimeSec);	
					}
				}
				
				lastReadDataAt = (lastReadDataAt + audioChunkSzSamples) % bufferSize;
				chunksRead++;
				remainingRecordedChunk = (recordingPosition - lastReadDataAt + bufferSize) % bufferSize;
			}
		}
		
		/**	<summary>Checks that the currently selected recording device is available, otherwise resorts to default <summary> */
		private void ValidateCurrentlySelectedDeviceIsAvailable()
		{
			string[] devices = GetMicrophoneDeviceList();
			bool isAvailable = false;
			
			for (int i=0; i<devices.Length; i++)
			{
				if (devices[i] == deviceName)
				{
					isAvailable = true;
					break;
				}
			}
			
			// Ensure there is a device to use
			if (!isAvailable)
			{
				// A null device name makes Unity's Microphone use the default device.
				deviceName = null;

				if (devices.Length > 0) 
				{
					deviceName = devices[0];
				}
			}
		}
		
		/** <summary>Call this method to start using the MicSignalFeeder, otherwise we don't do anything!</summary>
		 */
		public bool StartRecording()
		{
			ValidateCurrentlySelectedDeviceIsAvailable(); // If device used was unplugged, switch to using another one
			
			lastReadDataAt = 0;
			chunksRead = 0;
			
			bool loop = true;
			// Looping clip of RecordingLengthSec × samplingRateHz samples, e.g. 24000 for one
			// second. Its length is the bufferSize used when reading.
			audio.clip = Microphone.Start(deviceName, loop, RecordingLengthSec, samplingRateHz);
			
			bool success = (audio.clip != null);
					Debug.Log ("Starting recording with device = \"" + deviceName + 
					"\", recording buffer length (s) = " + RecordingLengthSec + 
					", sampling rate = " + samplingRateHz + 
					", rec position samples = " + Microphone.GetPosition(deviceName) +
					", success = " + success);
			return success;
		}
		
		/** <summary>Returns true if the microphone is available and ready for use</summary>
		 *  <returns> True if microphone is plugged in and set on. Note that even so, individual device names can be invalid still.
		 */
		public bool IsMicrophoneAvailable()
		{
			string[] mics = GetMicrophoneDeviceList();
			return (mics != null && mics.Length > 0);
		}

		/** <summary>Returns true if the currently set microphone is still recording</summary>
		 */
		public bool IsRecording()
		{
			return Microphone.IsRecording(deviceName);
		}

		/** <summary>Call this method to stop using the microphone input</summary>
		 */
		public void StopRecording()
		{
			Debug.Log ("Stop recording with device \"" + deviceName + "\"");
			Microphone.End(deviceName);
		}
	}
}
