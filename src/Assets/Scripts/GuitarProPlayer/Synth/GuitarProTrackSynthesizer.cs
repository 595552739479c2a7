/*
 * Turns one Guitar Pro track into a time-sorted list of notes, then plays them through an
 * AudioSampleMidiPlayer as the playback position moves. SetGuitarProFileAndTrack walks the time
 * grid's rolled-out measures and stores each note's start and length in audio seconds.
 * SetCurrentPlaybackPositionSeconds is called again and again with the position. A cursor moves
 * through the list and hands each note that starts within the next 0.2 s to the player with its
 * delay. Subclasses may fill the protected list themselves, as the metronome does when the list is
 * empty.
 */
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

/// <summary>
/// Plays a Guitar Pro track's notes through its sample player, scheduled a little ahead of the playback position.
/// </summary>
public class GuitarProTrackSynthesizer : MonoBehaviour, INotesTrackSynthesizer
{
    private const double scheduleAheadSeconds = 0.2;

    protected struct TimedNote
    {
        public float time, duration, midi;
    }

    /// <summary>
    /// Kept sorted by time; nextNote is the index of the first note not yet scheduled.
    /// </summary>
    protected readonly List<TimedNote> notes = new List<TimedNote>();
    private int nextNote;
    /// <summary>
    /// Starting at MinValue means the first position set is never taken for a jump backwards.
    /// </summary>
    private double lastPosition = double.MinValue;
    private bool doPlay = true;

    public AudioSampleMidiPlayer MidiPlayer { get; private set; }

    protected virtual void Awake()
    {
        MidiPlayer = gameObject.AddComponent<AudioSampleMidiPlayer>();
    }

    // A bend value of 100 is a whole tone.
    public static float ConvertGPBendValueToSemitones(int bendValue)
    {
        // 100 gives 2 semitones, 50 gives 1, 25 gives 0.5.
        return bendValue / 50f;
    }

    public void SetGuitarProFileAndTrack(GpFile gpFile, int trackId, GuitarProTimeGrid gpTimeGrid)
    {
        notes.Clear();
        Track track = gpFile.Body.Tracks[trackId];
        int trackCount = gpFile.Body.Tracks.Length;
        for (int m = 0; m < gpTimeGrid.RolledOutMeasureIds.Length; m++)
        {
            float beatOffset = 0f;
            // Pairs are stored measure by measure: with 3 tracks, measure 2 of track 1 is pair 2 *
            // 3 + 1 = 7.
            foreach (Beat beat in gpFile.Body.MeasureTrackPairs[gpTimeGrid.RolledOutMeasureIds[m] * trackCount + trackId].Beats)
            {
                float length = GuitarProFileTool.BeatDurationTo4thNotes(beat);
                // Offsets are in quarter notes within the measure; the grid maps them to seconds,
                // so tempo changes shape both start and length.
                float start = gpTimeGrid.GetAudioTimeForGuitarProTime(m, beatOffset);
                float end = gpTimeGrid.GetAudioTimeForGuitarProTime(m, beatOffset + length);
                foreach (Note note in beat.Notes)
                {
                    // Rests, tied notes (which continue an earlier note) and dead notes are
                    // skipped, but beatOffset still advances below.
                    if (beat.RestBit || note.IsTieNote || note.IsDeadNote)
                    {
                        continue;
                    }
                    // a drum track's fret is its MIDI note
                    float midi = track.IsDrumsTrack ? note.FretNumber : track.StringTuning[note.StringIndex] + track.Capo + note.FretNumber;
                    notes.Add(new TimedNote { time = start, duration = end - start, midi = midi });
                }
                beatOffset += length;
            }
        }
        // The cursor scan below relies on ascending times.
        notes.Sort((a, b) => a.time.CompareTo(b.time));
        nextNote = 0;
    }

    public float GetTrackVolume() { return MidiPlayer.trackVolume; }
    public void SetTrackVolume(float volume) { MidiPlayer.trackVolume = volume; }
    public bool GetDoPlay() { return doPlay; }
    public void SetDoPlay(bool play) { doPlay = play; }

    public virtual void SetCurrentPlaybackPositionSeconds(double timeSeconds)
    {
        // On a jump back, the cursor returns to the first note at or after the new position; if
        // there is none, nothing is left to play.
        if (timeSeconds < lastPosition)
        {
            nextNote = notes.FindIndex(n => n.time >= timeSeconds);
            if (nextNote < 0) nextNote = notes.Count;
        }
        lastPosition = timeSeconds;
        // With the position at 10.0, a note at 10.15 is scheduled now with a 0.15 s delay, and one
        // at 10.25 waits for a later call.
        for (; nextNote < notes.Count && notes[nextNote].time < timeSeconds + scheduleAheadSeconds; nextNote++)
        {
            TimedNote note = notes[nextNote];
            // Notes already in the past after a forward jump, and every note while doPlay is off,
            // are passed over, so unmuting releases no backlog.
            if (doPlay && note.time >= timeSeconds)
            {
                MidiPlayer.PlayMidiNote(note.midi, (float)(note.time - timeSeconds), note.duration, 1f);
            }
        }
    }
}
