using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    // The evaluator's exercise: its events, and deciding from the microphone's audio whether each was played:
    // once EvaluatorTimeScope says the song is far enough past an event, the audio around its start is checked for
    // the expected notes (the pitch of a single note, the chroma of a chord) and for the onset; a bent note is
    // decided by BendEvaluator, over frames of the audio's pitch salience.
    public partial class WelEvaluator
    {
        // Seconds of audio looked at before and after an event's start.
        private const float windowBefore = 0.15f, windowAfter = 0.35f;
        /// <summary>
        /// Samples of audio after the onset used to find the pitch or chroma; 2048 is about 43 ms
        /// at 48 kHz.
        /// </summary>
        private const int chromaWindow = 2048;

        // The frames: every frameSeconds, the pitch salience of the latest salienceWindow samples over Chroma's grid
        // (binsPerSemitone bins a semitone from MIDI salienceLowestMidi). A rising bend is followed a bin or more a
        // frame, so these set the slowest bend found: a whole tone rising in 14 frames (0.35 s).
        public const float frameSeconds = 0.025f;
        /// <summary>
        /// MIDI note m lies in salience bin (m - 28) * 7: open low E (40) is bin 84.
        /// </summary>
        public const int binsPerSemitone = 7, salienceLowestMidi = 28;
        private const int salienceHighestMidi = 99, salienceWindow = 2048;
        // Seconds of a bent note that the bend evaluator follows from its onset.
        private const float bendSeconds = 0.5f;
        private FrameData[] frames = new FrameData[0];
        private int framesWritten, framedUpTo;
        private Salience salience;
        private float[] saliencePitches, frameSamples;
        private BendEvaluator bendEvaluator;
        private readonly EvaluatorTimeScope timeScope = new EvaluatorTimeScope();

        public class EvaluationHistory
        {
            public int evaluatedCount;
            public void reset() { evaluatedCount = 0; }
        }

        public ExerciseEvent[] chordInfos = new ExerciseEvent[0];
        public int numChordInfos;
        public EvaluationHistory evaluationHistory = new EvaluationHistory();
        /// <summary>
        /// Standard guitar tuning, low string first (E2 A2 D3 G3 B3 E4).
        /// </summary>
        public sbyte[] openStringMidiNotes = { 40, 45, 50, 55, 59, 64 };
        public string instrumentType = "guitar";

        // Delays between the speaker and the microphone (seconds): the device's default, from the DSP settings or the
        // platform's estimate, is the one used (no estimate is made here from the song's own output).
        public float defaultPlaybackToMicDelaySec, deviceMicOffsetAfterPlaybackEnds, estimatedPlaybackToMicDelaySec, relativePlaybackToMicDelaySec, playbackToMicDelaySec;
        /// <summary>
        /// The setter writes the default, and updateWithLatestMicAudio copies it into the field the
        /// getter reads, so a set value shows only after the next microphone block.
        /// </summary>
        public float PlaybackToMicDelay { get { return playbackToMicDelaySec; } set { defaultPlaybackToMicDelaySec = value; } }
        public float AudioInputLatencySeconds { get; set; }

        // The microphone's last seconds and the song time of the newest sample.
        private readonly float[] micHistory = new float[48000 * 3];
        private int micWritten;
        private float micSongTimeAtEnd;
        // The song's output of the last seconds, and the song time of its newest sample.
        private readonly float[] refHistory = new float[48000 * 3];
        private int refWritten, refRate = 44100;
        private float refSongTimeAtEnd;
        private Chroma chroma;

        public void addChord(float time, float duration, sbyte[] frets, ActionType[] actions, sbyte[] fingers, string shortName, string longName, Expression[] bends, bool ignore)
        {
            if (numChordInfos == chordInfos.Length)
            {
                // Capacity doubles, starting at 16, so adding stays amortised constant.
                Array.Resize(ref chordInfos, Math.Max(16, chordInfos.Length * 2));
            }
            ExerciseEvent e = new ExerciseEvent(frets.Length);
            e.startTime = e.timeInFile = time;
            e.duration = e.displayDuration = duration;
            // The event keeps its own copies, so the caller may reuse its arrays.
            e.frets = (sbyte[])frets.Clone();
            e.actions = (ActionType[])actions.Clone();
            e.fingers = (sbyte[])fingers.Clone();
            e.shortName = shortName;
            e.longName = longName;
            e.ignore = ignore;
            e.expressionsForPadding = bends;
            Array.Copy(e.frets, e.midiNoteValues, e.frets.Length);
            Array.Copy(e.actions, e.actionType, e.actions.Length);
            e.updateChordChipAndActiveStringCount(openStringMidiNotes, new sbyte[openStringMidiNotes.Length]);
            chordInfos[numChordInfos++] = e;
        }

        public void setInstrumentType(string type) { instrumentType = type; }

        public void setOpenStringMidiNotes(sbyte[] notes) { openStringMidiNotes = (sbyte[])notes.Clone(); }

        public void clear()
        {
            // The array keeps its capacity; only the count goes back to 0.
            numChordInfos = 0;
            reset();
        }

        public void reset()
        {
            for (int i = 0; i < numChordInfos; i++) chordInfos[i].reset();
            evaluationHistory.reset();
            // Reads are bounded by these counts, so zeroing them leaves the old ring contents
            // unreadable.
            micWritten = refWritten = framesWritten = framedUpTo = 0;
            // A time of -1 marks a frame slot that holds nothing.
            for (int f = 0; f < frames.Length; f++) frames[f].time = -1f;
        }

        // The song's own output, whose newest sample is delaySamples after the song's start: what of it the
        // microphone picks up is taken out of the microphone's audio before an event is decided.
        public void updateWithLatestRefAudio(float[] samples, int count, int outputSampleRate, float delaySamples)
        {
            for (int i = 0; i < count; i++) refHistory[(refWritten + i) % refHistory.Length] = samples[i];
            refWritten += count;
            refRate = outputSampleRate;
            // Song time of the newest reference sample: 88200 samples at 44100 Hz is 2 s.
            refSongTimeAtEnd = delaySamples / outputSampleRate;
        }

        // Subtracts from the microphone's audio, which starts at the song time from, the reference at the same
        // times, scaled by how much of it the audio holds (least squares).
        private void RemoveReference(float[] audio, float from)
        {
            float[] reference = new float[audio.Length];
            double both = 0.0, energy = 0.0;
            for (int i = 0; i < audio.Length; i++)
            {
                // Position of sample i in the reference history. If the newest reference sample is
                // at 2.0 s and this sample is at 1.9 s, at 44100 Hz it lies 4410 samples before
                // refWritten.
                double at = refWritten - (refSongTimeAtEnd - (from + i / sampleRate)) * refRate;
                // Positions the ring no longer holds, or that lack a following sample to
                // interpolate with, stay 0 and add nothing to the sums.
                if (refWritten == 0 || at < Math.Max(0, refWritten - refHistory.Length) || at >= refWritten - 1) continue;
                int index = (int)at;
                float fraction = (float)(at - index);
                reference[i] = Mathf.Lerp(refHistory[index % refHistory.Length], refHistory[(index + 1) % refHistory.Length], fraction);
                both += audio[i] * reference[i];
                energy += reference[i] * reference[i];
            }
            if (energy <= 0.0) return;
            // The least-squares gain is <audio, ref> / <ref, ref>, so the subtraction removes the
            // part of the audio along the reference.
            float gain = (float)(both / energy);
            for (int i = 0; i < audio.Length; i++) audio[i] -= gain * reference[i];
        }

        // Microphone audio whose newest sample is micToPlaybackDelaySamples after the song's start (at rateHz).
        public void updateWithLatestMicAudio(float[] signal, int count, float micToPlaybackDelaySamples, EvaluationMode mode, int[] eventIds, float rateHz)
        {
            for (int i = 0; i < count; i++) micHistory[(micWritten + i) % micHistory.Length] = signal[i];
            micWritten += count;
            playbackToMicDelaySec = defaultPlaybackToMicDelaySec;
            // Song time of the newest microphone sample, less the input latency and the
            // speaker-to-microphone delay.
            micSongTimeAtEnd = micToPlaybackDelaySamples / rateHz - AudioInputLatencySeconds - playbackToMicDelaySec;
            AddFrames();
            if (framesWritten == 0) return;
            int latest = (framesWritten - 1) % frames.Length;
            timeScope.UpdateEventsAffectedAndEventsReadyToEvaluate(marginSec, chordInfos, numChordInfos, frames, latest, 0f, 0, 1f, 0f, mode, eventIds, 2 * numChordInfos);
            timeScope.Reset();
            // the ready events are decided in their order, as the song's scoring counts them: a later one waits for a bend
            int next = 0;
            for (int i = timeScope.moveIterationIndex_ReadyToEval(mode); i >= 0; i = timeScope.moveIterationIndex_ReadyToEval(mode))
            {
                while (next < numChordInfos && (chordInfos[next].evaluated || chordInfos[next].ignore || (eventIds != null && Array.IndexOf(eventIds, next) < 0))) next++;
                if (i != next) continue;
                ExerciseEvent e = chordInfos[i];
                bool heard = EvaluateBends(e, i, latest, mode, Evaluate(e, i));
                // In waitForNote, an unheard event stays pending and is tried again on the next
                // block, which holds back every later event. In other modes it is decided either
                // way.
                if (mode == EvaluationMode.waitForNote && !heard) continue;
                e.evaluated = true;
                evaluationHistory.evaluatedCount++;
            }
        }

        // A frame for every frameSeconds of the microphone's audio: the pitch salience of the latest samples, at the
        // song time of their middle, with its strongest and mean salience (what the bend evaluator weighs them by).
        private void AddFrames()
        {
            // Built on first use because the salience grid and the hop depend on sampleRate.
            if (salience == null)
            {
                salience = new Salience(sampleRate, salienceWindow);
                salience.muutaPaivityksenRajaTaajuustasoa(0f);
                // (99 - 28) * 7 + 1 = 498 bins, one seventh of a semitone apart, both ends
                // included.
                saliencePitches = new float[(salienceHighestMidi - salienceLowestMidi) * binsPerSemitone + 1];
                for (int i = 0; i < saliencePitches.Length; i++) saliencePitches[i] = MidiToHz(salienceLowestMidi + (float)i / binsPerSemitone);
                // 3 / 0.025 = 120 frames, the same three seconds the microphone history holds.
                frames = new FrameData[Mathf.CeilToInt(3f / frameSeconds)];
                for (int f = 0; f < frames.Length; f++) frames[f] = new FrameData { time = -1f, salience = new float[saliencePitches.Length] };
                frameSamples = new float[salienceWindow];
                bendEvaluator = new BendEvaluator(5, frameSeconds, bendSeconds, BendEvaluationMode.performingExercise);
            }
            int hop = Mathf.RoundToInt(frameSeconds * sampleRate);
            for (; framedUpTo + hop <= micWritten; framedUpTo += hop)
            {
                int end = framedUpTo + hop;
                // A frame is skipped until a full window exists, and also when the ring has
                // already overwritten the start of its window.
                if (end < salienceWindow || end - salienceWindow < micWritten - micHistory.Length) continue;
                for (int i = 0; i < salienceWindow; i++) frameSamples[i] = micHistory[(end - salienceWindow + i) % micHistory.Length];
                int f = framesWritten++ % frames.Length;
                salience.KaynnistaAnalyysi(frames[f].salience, frameSamples, salienceWindow, null, saliencePitches);
                // The frame is timed at the middle of its window, measured back from the newest
                // microphone sample.
                frames[f].time = micSongTimeAtEnd - (micWritten - end + salienceWindow / 2) / sampleRate;
                frames[f].windowSalienceMax = frames[f].salienceSum = frames[f].pitchFuzziness = Mathf.Max(frames[f].salience);
                frames[f].pitchFuzzinessNorm = frames[f].salience.Average();
            }
        }

        // An event with bends is decided by them: each bent string's pitch salience is followed from the note's onset
        // by the bend evaluator, and the event is right when every bend was found.
        private bool EvaluateBends(ExerciseEvent e, int index, int latest, EvaluationMode mode, bool heard)
        {
            bool anyBend = false, allFound = true;
            for (int s = 0; e.expressionsForPadding != null && s < e.expressionsForPadding.Length; s++)
            {
                Expression bend = e.expressionsForPadding[s];
                if (bend == null || bend.ignore || e.frets[s] < 0) continue;
                bendEvaluator.resetEvaluatorState();
                // Start bin of the bent string's note: the low E string at fret 5 is (40 + 5 - 28)
                // * 7 = 119.
                bendEvaluator.EvaluateBend(chordInfos, numChordInfos, index, s, latest, (latest + 1) % frames.Length, true, marginSec, bendSeconds, mode,
                    frames, null, (openStringMidiNotes[s] + e.frets[s] - salienceLowestMidi) * binsPerSemitone, binsPerSemitone, 1f, 0f, 1f, new sbyte[e.frets.Length]);
                anyBend = true;
                allFound &= bend.detectionScore > 0f;
            }
            if (!anyBend) return heard;
            // When bends exist they override the pitch or chroma score, with 100 or 0.
            e.score = allFound ? 100f : 0f;
            return allFound;
        }

        // The samples between two song times, if the history still holds them.
        private float[] Window(float from, float to)
        {
            int end = micWritten - Mathf.RoundToInt((micSongTimeAtEnd - to) * sampleRate);
            int start = end - Mathf.RoundToInt((to - from) * sampleRate);
            // null when the range is empty, not yet recorded or already overwritten; Evaluate then
            // counts the event as not heard.
            if (to <= from || start < 0 || start < micWritten - micHistory.Length || end > micWritten) return null;
            float[] window = new float[end - start];
            for (int i = 0; i < window.Length; i++) window[i] = micHistory[(start + i) % micHistory.Length];
            return window;
        }

        // True when the expected notes were heard.
        private bool Evaluate(ExerciseEvent e, int index)
        {
            e.score = 0f;
            // The window is cut at the newest sample, so an early check sees less than
            // windowAfter.
            float[] audio = Window(e.startTime - windowBefore, Mathf.Min(e.startTime + windowAfter, micSongTimeAtEnd));
            if (audio == null) return false;
            // The song's own output is removed before the onset search so its notes don't count as
            // a pluck.
            RemoveReference(audio, e.startTime - windowBefore);
            List<int> notes = Notes(e);
            int onset = Onset(audio);
            if (onset < 0 || notes.Count == 0) return false;
            e.detectedOnsetTime = e.startTime - windowBefore + onset / sampleRate;
            // Only a single note has ringing notes taken out; a chord keeps its audio as is.
            if (notes.Count == 1) CancelRingingNotes(audio, index, notes[0]);
            float[] after = new float[Mathf.Min(chromaWindow, audio.Length - onset)];
            Array.Copy(audio, onset, after, 0, after.Length);
            if (notes.Count == 1)
            {
                int midi = notes[0];
                // Limits the pitch search to two semitones either side of the expected note.
                setMinAndMaxLevels(midi - 2, midi + 2);
                if (!AddAudio(after, after.Length, 1) || periodicity < 0.5f) return false;
                float heard = 69f + 12f * Mathf.Log(pitchHz / 440f, 2f);
                e.detectedPitchOffset = Mathf.RoundToInt(midi - heard);
                // The score falls linearly with the distance: 0.25 semitones off gives 75, and a
                // semitone or more gives 0.
                e.score = Mathf.Clamp01(1f - Mathf.Abs(heard - midi)) * 100f;
            }
            else
            {
                if (chroma == null) chroma = new Chroma(sampleRate, chromaWindow);
                float[] frame = new float[chromaWindow];
                // A shorter tail is zero-padded to the chroma window.
                Array.Copy(after, frame, after.Length);
                float[] heard = ChromaAboveMean(chroma, frame, sampleRate);
                int found = 0;
                HashSet<int> classes = new HashSet<int>();
                // Pitch classes are deduplicated, so octaves of one note count once.
                foreach (int n in notes) classes.Add(n % 12);
                foreach (int pc in classes) if (heard[pc] > 0.3f) found++;
                // A triad with 2 of 3 classes scores 66.7, below the 70 needed, so all three are
                // required. Four classes pass with 3 found (75).
                e.score = 100f * found / classes.Count;
            }
            e.pfGetData_ = new[] { e.score, e.detectedOnsetTime };
            return e.score > 70f;
        }

        // The notes expected of an event: its played strings, not the muted or percussive ones.
        private List<int> Notes(ExerciseEvent e)
        {
            List<int> notes = new List<int>();
            for (int s = 0; s < e.frets.Length; s++)
            {
                if (e.frets[s] >= 0 && e.actions[s] != ActionType.none && e.actions[s] != ActionType.mutedStrum && e.actions[s] != ActionType.percussiveEvent) notes.Add(openStringMidiNotes[s] + e.frets[s]);
            }
            return notes;
        }

        // The notes of the two events before, which may still sound, are taken out of the audio: each sample less
        // the one a period of such a note before it (a note whose harmonics are all the expected note's stays).
        private void CancelRingingNotes(float[] audio, int index, int midi)
        {
            for (int j = index - 1; j >= 0 && j >= index - 2; j--)
            {
                foreach (int ringing in Notes(chordInfos[j]))
                {
                    float harmonic = MidiToHz(midi) / MidiToHz(ringing);
                    // Skipped when the expected note is within 3% of a whole-number harmonic of
                    // the ringing one (A2 ringing, A3 expected: ratio 2), because the filter would
                    // remove the expected note as well.
                    if (Mathf.Abs(harmonic - Mathf.Round(harmonic)) < 0.03f * harmonic) continue;
                    float period = sampleRate / MidiToHz(ringing);
                    // Runs backwards so each sample subtracts an earlier sample that has not yet
                    // been changed.
                    for (int i = audio.Length - 1; i - period >= 0f; i--)
                    {
                        float at = i - period;
                        int before = (int)at;
                        audio[i] -= Mathf.Lerp(audio[before], audio[before + 1], at - before);
                    }
                }
            }
        }

        // The chroma of a frame above its mean, scaled to 1 at its peak (0 below the mean).
        public static float[] ChromaAboveMean(Chroma chroma, float[] frame, float rate)
        {
            float[,] c = chroma.Extract(frame, rate, frame.Length, frame.Length);
            float[] pitchClasses = new float[12];
            float mean = 0f, max = 0f;
            for (int pc = 0; pc < 12; pc++) mean += c[pc, 0] / 12f;
            for (int pc = 0; pc < 12; pc++)
            {
                pitchClasses[pc] = Mathf.Max(0f, c[pc, 0] - mean);
                max = Mathf.Max(max, pitchClasses[pc]);
            }
            // A flat chroma leaves every class at 0.
            for (int pc = 0; pc < 12 && max > 0f; pc++) pitchClasses[pc] /= max;
            return pitchClasses;
        }

        // The first 10 ms block whose level rises to twice the quietest of the three blocks before it (a pluck, also
        // over a string that still sounds); -1 if none is loud enough.
        private int Onset(float[] audio)
        {
            // A 10 ms block: 480 samples at 48 kHz.
            int block = Mathf.Max(1, Mathf.RoundToInt(sampleRate * 0.01f));
            // The first block can never be an onset, since twice float.MaxValue is infinite.
            float[] recent = { float.MaxValue, float.MaxValue, float.MaxValue };
            for (int start = 0, b = 0; start + block <= audio.Length; start += block, b++)
            {
                float energy = 0f;
                for (int i = start; i < start + block; i++) energy += audio[i] * audio[i];
                float rms = Mathf.Sqrt(energy / block);
                if (rms > 0.02f && rms > 2f * Mathf.Min(recent)) return start;
                recent[b % recent.Length] = rms + 1e-4f;
            }
            return -1;
        }
    }
}
