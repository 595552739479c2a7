using System.Collections.Generic;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using LanleTor;
using UnityEngine;

// Listens to the guitar in games 4 to 6: the chroma of the latest audio is compared with the notes of each
// chord of the round; the chord to play, heard clearly a few times running, is right; another one is wrong.
public class GuitarSignalProcessor : MonoBehaviour
{
    // Open strings, high E first, as the diagrams number them.
    private static readonly int[] openStrings = { 64, 59, 55, 50, 45, 40 };
    /// <summary>
    /// Windows overlap by half. At 44100 Hz a frame is judged every 2048 samples, about 46 ms, so
    /// three frames take about 139 ms.
    /// </summary>
    private const int windowSize = 4096;
    private const float matchLevel = 0.8f;
    private const int framesToDecide = 3;

    private Diagrams.GuitarSignal signal;
    private List<Diagrams.Chords> chords = new List<Diagrams.Chords>();
    private MicSignalFeeder feeder;
    private MicSignalFeeder.AudioSignalSink sink;
    private Chroma chroma;
    private float[] window = new float[windowSize];
    private int filled;
    private int sameFrames;
    private string lastHeard;
    private string answered;

    public void Init(Diagrams.GuitarSignal guitarSignal)
    {
        signal = guitarSignal;
        answered = null;
        // Dropping any earlier sink first keeps a repeated Init from leaving two sinks fed.
        SignalSinkRemove();
        GameObject go = GameObject.Find("MicSignalProcessor");
        feeder = go != null ? go.GetComponent<MicSignalFeeder>() : null;
        if (feeder == null)
        {
            // the tuner has not listened yet (a game opened over the first run's intro): the play-along's microphone
            ExerciseAPI.initializeMicAudioProcessing();
            feeder = ExerciseAPI.getMicSignalFeeder();
        }
        chroma = new Chroma(feeder.GetSamplingRateHz(), windowSize);
        sink = new MicSignalFeeder.AudioSignalSink(ProcessAudio);
        feeder.AddAudioSignalSink(sink);
        if (!feeder.IsRecording())
        {
            feeder.StartRecording();
        }
    }

    public void AddChords(List<Diagrams.Chords> list)
    {
        chords = list;
    }

    public void StopGame(bool disableMic)
    {
        SignalSinkRemove();
        if (disableMic && feeder != null)
        {
            feeder.StopRecording();
        }
    }

    public void SignalSinkRemove()
    {
        if (feeder != null && sink != null)
        {
            feeder.RemoveAudioSignalSink(sink);
        }
        sink = null;
        filled = 0;
    }

    private void ProcessAudio(float[] samples, int count, int channels, double time)
    {
        // Only the first channel of each interleaved frame is kept, and a trailing partial frame
        // is dropped: stereo with count 8 takes samples 0, 2, 4 and 6.
        for (int i = 0; i + channels <= count; i += channels)
        {
            window[filled++] = samples[i];
            if (filled == windowSize)
            {
                Decide(WelEvaluator.ChromaAboveMean(chroma, window, feeder.GetSamplingRateHz()));
                // The newer half becomes the start of the next window.
                System.Array.Copy(window, windowSize / 2, window, 0, windowSize / 2);
                filled = windowSize / 2;
            }
        }
    }

    private void Decide(float[] heard)
    {
        Diagrams.Chords present = signal.presentChord;
        // Once the presented chord is answered, it is not judged again until presentChord's name
        // changes.
        if (present.strings == null || present.name == answered)
        {
            return; // no chord presented yet, or the right one was heard and the next is still to come
        }
        for (int s = 0; s < 6; s++)
        {
            bool sounding = present.strings[s] >= 0 && heard[Note(present, s) % 12] > 0.5f;
            signal.HighLightString(s, sounding ? (Color)new Color32(128, 201, 0, 255) : Color.white);
        }
        string best = null;
        // Starting at matchLevel means only a match above 0.8 counts; on a tie the first chord in
        // the list wins.
        float bestMatch = matchLevel;
        foreach (Diagrams.Chords chord in chords)
        {
            float match = Match(heard, chord);
            if (match > bestMatch)
            {
                bestMatch = match;
                best = chord.name;
            }
        }
        // A frame with no match sets lastHeard to null, so a run only grows while the same chord
        // stays best.
        sameFrames = best != null && best == lastHeard ? sameFrames + 1 : 1;
        lastHeard = best;
        if (best == null || sameFrames < framesToDecide)
        {
            return;
        }
        // After each verdict the run restarts. A wrong chord held on gives Wrong again every three
        // frames.
        sameFrames = 0;
        if (best == present.name)
        {
            answered = present.name;
            signal.Correct();
        }
        else
        {
            signal.Wrong();
        }
    }

    private static int Note(Diagrams.Chords chord, int s)
    {
        int fret = chord.strings[s];
        // chord.fret is a position: 0 and 1 add nothing, 3 adds 2 to every string's fret. String 5
        // (40) at fret 1 with chord.fret 3 gives 43, pitch class 7.
        return openStrings[s] + fret + (chord.fret == 0 ? 0 : chord.fret - 1);
    }

    // Cosine of the heard chroma and the chord's pitch classes, each counted once for every string that plays it
    // (G's three Gs and two Bs weigh more than its one D, as they sound).
    private static float Match(float[] heard, Diagrams.Chords chord)
    {
        float[] template = new float[12];
        for (int s = 0; s < 6; s++)
        {
            if (chord.strings[s] >= 0)
            {
                template[Note(chord, s) % 12] += 1f;
            }
        }
        float dot = 0f, heardNorm = 0f, templateNorm = 0f;
        for (int pc = 0; pc < 12; pc++)
        {
            dot += heard[pc] * template[pc];
            heardNorm += heard[pc] * heard[pc];
            templateNorm += template[pc] * template[pc];
        }
        // Silence gives 0. With every string muted the template is zero, giving 0/0 = NaN, which
        // never beats matchLevel.
        return heardNorm > 0f ? dot / Mathf.Sqrt(heardNorm * templateNorm) : 0f;
    }
}
