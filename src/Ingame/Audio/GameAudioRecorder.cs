using System;
using UnityEngine;

namespace Drasaren.AudioUtils
{
    // Keeps what the game plays (the listener's output) so the evaluator can tell it apart from the player.
    public class GameAudioRecorder : MonoBehaviour
    {
        /// <summary>
        /// 65536 samples of the first channel only: about 1.4 s at 48 kHz.
        /// </summary>
        private readonly float[] history = new float[1 << 16];
        private long received;
        private double latestReadTimeSec;

        public int outputSampleRate { get { return AudioSettings.outputSampleRate; } }

        // The system time of the latest output block, on the clock the song and the microphone use.
        public double getLatestAudioFilterReadTimeSec() { return latestReadTimeSec; }

        // The playback rate matters only to an offline analysis of what was kept, which this build does not make.
        public void informAboutPlaybackSpeed(float sampleRate) { }

        public int getNumSamplesReceived() { return (int)received; }

        // The newest count samples, oldest first.
        public void getPlaybackBufferData(float[] buffer, int count)
        {
            long end = received;
            for (int i = 0; i < count; i++)
            {
                // The double modulo keeps the index non-negative when count exceeds what has been
                // received; those slots give whatever the ring holds there.
                buffer[i] = history[(int)((end - count + i) % history.Length + history.Length) % history.Length];
            }
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            for (int i = 0; i < data.Length; i += channels)
            {
                history[(int)(received % history.Length)] = data[i];
                received++;
            }
            // Wall-clock seconds taken from DateTime ticks when the block arrives.
            latestReadTimeSec = DateTime.Now.Ticks / (double)TimeSpan.TicksPerSecond;
        }
    }
}
