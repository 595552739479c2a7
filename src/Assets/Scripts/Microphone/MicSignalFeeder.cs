using System.Collections.Generic;
using Drasaren.MicrophoneOld;
using UnityEngine;

namespace Drasaren.Microphone
{
    // The microphone feeder of the tuner and the play-along: MicSignalFeederOld with its sinks kept by delegate
    // instead of by tag.
    public class MicSignalFeeder : MicSignalFeederOld
    {
        public float playbackSpeed = 1f;
        public int numFramesRecordingButNoData;

        private readonly Dictionary<AudioSignalSink, string> sinkTags = new Dictionary<AudioSignalSink, string>();
        private int sinksAdded;
        private int lastPosition = -1;

        public void AddAudioSignalSink(AudioSignalSink sink)
        {
            // Tags run sink1, sink2 and so on and are never reused, so a removed sink's tag cannot
            // clash with a later one.
            string tag = "sink" + (++sinksAdded);
            sinkTags[sink] = tag;
            AddAudioSignalSink(sink, tag);
        }

        public void RemoveAudioSignalSink(AudioSignalSink sink)
        {
            string tag;
            // Removing a sink that was never added does nothing.
            if (sinkTags.TryGetValue(sink, out tag))
            {
                sinkTags.Remove(sink);
                RemoveAudioSignalSink(tag);
            }
        }

        /// <summary>
        /// Counts distinct sinks, not tags handed out.
        /// </summary>
        public int GetAudioSignalSinkCount() { return sinkTags.Count; }

        // Counts the frames in which the device has delivered nothing new.
        void LateUpdate()
        {
            int position = UnityEngine.Microphone.GetPosition(GetCurrentRecordingDeviceName());
            // Stays at 0 while the recording position moves, and grows by one for each frame it
            // stays put.
            numFramesRecordingButNoData = position == lastPosition ? numFramesRecordingButNoData + 1 : 0;
            lastPosition = position;
        }
    }
}
