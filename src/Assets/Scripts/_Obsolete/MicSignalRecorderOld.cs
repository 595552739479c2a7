using UnityEngine;
using Drasaren.MicrophoneOld;

namespace Drasaren.MicrophoneOld 
{
	/**	<summary>Records signal from a MicSignalFeeder instance</summary>
	 * <remarks>This script will record an even multiple of the recorded microphone mono samples.</remarks>
 	 */
	public class MicSignalRecorderOld : MonoBehaviour 
	{
		float[] bufferRecording;
		int singleBufferSize;
		int recordingLengthMultiple = 4; // Amount of seconds to record
		private MicSignalFeederOld micSignalFeeder;
		bool recording = false;
		bool paused;
		int recordingBufferAt = 0;
	
		/**	<summary>Access the microphone signal feeder(class implementing AudioSignalSink) this recorder component is using</summary>
		 */
		public MicSignalFeederOld MicSignalFeeder
		{
			get { return micSignalFeeder; }
			set { micSignalFeeder = value; }
		}
		
		// Use this for initialization
		void Start () 
		{
			if (audio == null) 
			{
				gameObject.AddComponent<AudioSource>();
				audio.playOnAwake = false;
			}
		}
	
		/**	<summary>Destroys the recorded data and the recorded clip.</summary>
 		 */
		public void DestroyRecordedData()
		{
			bufferRecording = null;
			
			if (audio != null)
				audio.clip = null;
		}
		
		/**	<summary>Clears the recording buffer. Does not stop recording.</summary>
		 */
		private void ClearRecordingBuffer()
		{
			for (int i=0; i<bufferRecording.Length; i++)
			{
				bufferRecording[i] = 0;
			}
			recordingBufferAt = 0;
		}
		
		/**	<summary>The callback method called from the MicSignalFeeder</summary>
		 */
		public void RecordMicSignalFeederData(float[] samples, int count, int channels, double timeAt)
		{
			if (!recording)
			{
				return;
			}
			
			// Copies the whole array, not just count, and treats every value as a mono sample.
			for (int i=0; i<samples.Length; i++)
			{
				bufferRecording[recordingBufferAt] = samples[i];
 				recordingBufferAt++;

				// The write index wraps to the start; while paused, new samples overwrite the
				// oldest ones instead of stopping.
				if (recordingBufferAt == bufferRecording.Length)
				{
                	recordingBufferAt = 0;
					if (!paused)
					{
						StopRecording();	
					}
				}
			}
		}

		/**	<summary>Should be called once on component initialization to start recording</summary>
		 */
		public void StartRecording()
		{
			// Check the sampling rate of the MicSignalFeeder (one second of samples) and 
			// multiply to give enough time for the recording to stop and the clip to play back
			
			int newBufferSz = micSignalFeeder.GetSamplingRateHz();
			
			// The buffer is only reallocated when the sampling rate changes.
			if (bufferRecording == null || newBufferSz != singleBufferSize)
			{
				singleBufferSize = newBufferSz;
				// One second of mono samples times the multiple, e.g. 44100 Hz × 4 = 176400
				// floats, so the buffer holds four seconds.
				bufferRecording = new float[singleBufferSize * recordingLengthMultiple];
			}

			// The sink is registered and removed by this name, so both strings must match.
			micSignalFeeder.AddAudioSignalSink(RecordMicSignalFeederData, "RecordMicSignalFeederData");
			ClearRecordingBuffer();
			// Set last, so callbacks arriving before the buffer is cleared are ignored.
			recording = true;
		}
		
		/**	<summary>Stops the recording and puts the recorded data into the playback clip</summary>
		 */
		public void StopRecording()
		{
			recording = false;
			
			micSignalFeeder.RemoveAudioSignalSink("RecordMicSignalFeederData");
			if (audio != null)
			{
				// The existing clip is reused unless it is too short or its rate no longer
				// matches, so repeated recordings avoid reallocating.
				if (audio.clip == null || audio.clip.samples < bufferRecording.Length || audio.clip.frequency != singleBufferSize)
					audio.clip = AudioClip.Create ("MicSignalFeederRecording", bufferRecording.Length, 1, singleBufferSize, false, false);
				
				audio.clip.SetData(bufferRecording, 0);
			}
		}
		
		/**	<summary>Returns true if the recorder is currently recording new data</summary>
		 */
		public bool IsRecording()
		{
			return recording;
		}

		/**	<summary>Stops the currently playing clip</summary>
		 */
		public void StopRecClipPlayback()
		{
			if (audio != null)
			{
				audio.Stop();
			}
		}
		
		/**	<summary>Starts playing the recorded clip</summary>
		 */
		public void PlayRecordedClip()
		{
			if (audio != null)
			{
				audio.Play();
			}
		}

		/**	<summary>Returns true if there is a current recording to play</summary>
		 */
		public bool HasRecording()
		{
			return audio != null && audio.clip != null;	
		}	
		
		/**	<summary>Returns true if the recording audio file is currently playing back*/
		public bool IsRecordedClipPlaying()
		{
			if (audio == null) return false;
			
			return audio.isPlaying;
		}
	}
}
