using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    // The evaluator's audio analysis: the pitch of the latest audio, found with the YIN difference function
    // over the periods of the MIDI range set by setMinAndMaxLevels, and how periodic (note-like) it is.
    public partial class WelEvaluator
    {
        // Below this RMS level the input counts as silence.
        private const float silenceLevel = 0.002f;
        // The first normalised-difference dip below this is taken as the period.
        private const float dipThreshold = 0.15f;

        public readonly float sampleRate;
        public readonly float marginSec;
        // In-tune window and the window a pitch is still taken for the chosen string, in semitones.
        public readonly float spotDist;
        public readonly float spotDistExtra;
        private readonly bool logAnalysis;

        public float pitchHz { get; private set; }
        public float periodicity { get; private set; }
        public float level { get; private set; }

        private int minPeriod, maxPeriod;
        private float[] window = new float[0];
        private float[] difference = new float[0];
        private int filled;

        public WelEvaluator(float sampleRate, float marginSec = 0.1f, float spotDist = 0.07f, float spotDistExtra = 2f, bool logAnalysis = false)
        {
            this.sampleRate = sampleRate;
            this.marginSec = marginSec;
            this.spotDist = spotDist;
            this.spotDistExtra = spotDistExtra;
            this.logAnalysis = logAnalysis;
            setMinAndMaxLevels(40, 64);
        }

        // The lowest and highest MIDI notes to listen for; four semitones of slack on each side.
        public void setMinAndMaxLevels(int minMidi, int maxMidi)
        {
            minPeriod = Mathf.Max(2, Mathf.FloorToInt(sampleRate / MidiToHz(maxMidi + 4)));
            maxPeriod = Mathf.CeilToInt(sampleRate / MidiToHz(minMidi - 4));
            window = new float[2 * maxPeriod + 2];
            difference = new float[maxPeriod + 2];
            filled = 0;
        }

        public static float MidiToHz(float midi)
        {
            return 440f * Mathf.Pow(2f, (midi - 69f) / 12f);
        }

        // Adds the newest samples (mixed to mono) and analyses the window once it is full.
        public bool AddAudio(float[] samples, int count, int channels)
        {
            int frames = count / Math.Max(1, channels);
            int keep = Math.Max(0, Math.Min(filled, window.Length - frames));
            Array.Copy(window, filled - keep, window, 0, keep);
            int start = Math.Max(0, frames - window.Length);
            filled = keep;
            for (int i = start; i < frames; i++)
            {
                float sum = 0f;
                for (int c = 0; c < channels; c++) sum += samples[i * channels + c];
                window[filled++] = sum / channels;
            }
            if (filled < window.Length) return false;
            Analyse();
            return true;
        }

        private void Analyse()
        {
            int length = maxPeriod + 1;
            float energy = 0f;
            for (int j = 0; j < window.Length; j++) energy += window[j] * window[j];
            level = Mathf.Sqrt(energy / window.Length);
            pitchHz = 0f;
            periodicity = 0f;
            if (level < silenceLevel) return;

            float runningSum = 0f;
            int best = -1;
            for (int tau = 1; tau <= maxPeriod; tau++)
            {
                float d = 0f;
                for (int j = 0; j < length; j++)
                {
                    float delta = window[j] - window[j + tau];
                    d += delta * delta;
                }
                runningSum += d;
                difference[tau] = runningSum > 0f ? d * tau / runningSum : 1f;
            }
            for (int tau = minPeriod; tau <= maxPeriod; tau++)
            {
                if (difference[tau] < dipThreshold)
                {
                    while (tau + 1 <= maxPeriod && difference[tau + 1] < difference[tau]) tau++;
                    best = tau;
                    break;
                }
                if (best < 0 || difference[tau] < difference[best]) best = tau;
            }
            float shift = 0f;
            if (best > 1 && best < maxPeriod)
            {
                float a = difference[best - 1], b = difference[best], c = difference[best + 1];
                float denominator = a - 2f * b + c;
                if (denominator > 0f) shift = 0.5f * (a - c) / denominator;
            }
            pitchHz = sampleRate / (best + shift);
            periodicity = Mathf.Clamp01(1f - difference[best]);
            if (logAnalysis) Debug.Log("WelEvaluator pitch " + pitchHz + " Hz, periodicity " + periodicity + ", level " + level);
        }
    }
}
