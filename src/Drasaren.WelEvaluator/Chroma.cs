/*
 * Builds a 12-row chroma matrix from mono audio. For each hop-spaced window it passes the window
 * and log-spaced bin frequencies, 7 per semitone from the lowest to the highest tone, to a
 * Salience object and then reads the per-bin values in CQTSpec. Each semitone's neighbourhood of
 * bins is folded into its pitch-class row with squared Hann weights.
 */
using UnityEngine;

namespace Drasaren.WelEvaluator
{
// This class extracts a 12-component chroma from audio,
// using salience analysis over semitone-spaced frequency bins
public class Chroma
{
    private float Fs;  // sample_rate
    private int win_size;
    private float[] data_segment;     // analyzed audio window

    private int min_pitch_tone_;
    private int max_pitch_tone_;
    private Salience salienceExtractor_;

    private float[] CQTfreq;    // bin frequencies
    private float[] CQTSpec;    // bin spectrum
    private int middleIndex;
    private float[] weights;
    private int number_of_bins_per_tone_ = 7;

    public Chroma(float sample_rate, int window_size, int min_pitch_tone = 28, int max_pitch_tone = 99)
    {
        Fs = sample_rate;
        win_size = window_size;
        min_pitch_tone_ = min_pitch_tone;
        max_pitch_tone_ = max_pitch_tone;
        data_segment = new float[win_size];

        // allocate number of columns from min to max pitch
        // one semitone is number_of_bins_per_tone_ = 7 bins
        int cqt_size = (max_pitch_tone_ - min_pitch_tone_ + 1) * number_of_bins_per_tone_;

        CQTSpec = new float[cqt_size];
        CQTfreq = new float[cqt_size];

        // f[hz] = 440 * 2^( (t - 69 + (n - middle)/bins)/12 )
        middleIndex = (number_of_bins_per_tone_ - 1) / 2;
        for (int i = 0; i < cqt_size; i++)
        {
            // Bin middleIndex (3) of each semitone sits exactly on the tone; for tone 28 that is
            // 440 * 2^(-41/12), about 41.2 Hz.
            CQTfreq[i] = 440f * Mathf.Pow(2f, (min_pitch_tone_ - 69f + ((float)(i - middleIndex)) / ((float)number_of_bins_per_tone_)) / 12f);
        }

        salienceExtractor_ = new Salience(Fs, win_size);
        salienceExtractor_.muutaPaivityksenRajaTaajuustasoa(0f);

        // Weights cover 13 bins, six on each side of a semitone centre, with 1 at the centre.
        int two_bins = (2 * number_of_bins_per_tone_) - 1;
        weights = new float[two_bins];
        // squared Hann window
        for (int i = 0; i < two_bins; i++)
        {
            weights[i] = 0.5f * (1 - Mathf.Cos(2 * Mathf.PI * (i + 1) / ((float)two_bins + 1)));
            weights[i] *= weights[i];
        }
        // normalize overlapping weights of neighbouring semitones
        for (int j = 0; j < number_of_bins_per_tone_ - 1; j++)
        {
            // Adjacent centres are 7 bins apart, so a bin has weight j in one semitone and j+7 in
            // the one below; dividing by their sum makes its two weights add to 1.
            float sum = weights[j] + weights[j + number_of_bins_per_tone_];
            weights[j] /= sum;
            weights[j + number_of_bins_per_tone_] /= sum;
        }
    }

    // extracting
    public float[,] Extract(float[] audio, float sample_rate, int window_size, int hop_size)
    {
        // The extractor and the window buffer are rebuilt only when the rate or window size
        // change.
        if (sample_rate != Fs || window_size != win_size)
        {
            Fs = sample_rate;
            win_size = window_size;
            data_segment = new float[win_size];

            salienceExtractor_.OminaisuuksienArvot(Fs, win_size);
        }

        int n = 12;
        // Frame count floor((length - window) / hop) + 1, at least 0; 4096 samples, window 1024
        // and hop 512 give 7.
        int bufferLength = Mathf.Max(0, 1 + Mathf.FloorToInt((float)(audio.Length - win_size) / (float)hop_size));
        float[,] chroma_buffer = new float[n, bufferLength];

        for (int i = 0; i < bufferLength; i++)
        {
            int k = i * hop_size;
            for (int j = 0; j < win_size; j++)
            {
                data_segment[j] = audio[k];
                k++;
            }
            // spectrum computation and salience estimation
            int s = -1;
            salienceExtractor_.KaynnistaAnalyysi(CQTSpec, data_segment, win_size, null, CQTfreq, s, 0, 0);

            // postprocess CQTSpec to get chroma by summation
            for (int t = min_pitch_tone_; t <= max_pitch_tone_; t++)
            {
                // Tone numbers follow the MIDI scale (69 is 440 Hz), so row 0 holds C.
                int chroma_index = t % n;
                int v = (t - min_pitch_tone_) * number_of_bins_per_tone_ + middleIndex;
                int w = v - (number_of_bins_per_tone_ - 1);
                int x = v + (number_of_bins_per_tone_ - 1);
                int y;
                if (w < 0)
                {
                    y = 0;
                }
                else
                {
                    y = w;
                }
                w = y;
                int last;
                if (x >= CQTSpec.Length)
                {
                    last = CQTSpec.Length - 1;
                }
                else
                {
                    last = x;
                }
                x = last;
                // Offset into the weights that keeps them aligned with bins when w was clamped;
                // for the lowest tone v = 3, w becomes 0 and z starts at 3.
                int z = number_of_bins_per_tone_ - 1 - v + w;

                for (int bin = w; bin <= x; bin++)
                {
                    // Rows start at zero and add up contributions from every tone of the same
                    // pitch class.
                    chroma_buffer[chroma_index, i] += weights[z] * CQTSpec[bin];
                    z++;
                }
            }
        }

        return chroma_buffer;
    }
}
}
