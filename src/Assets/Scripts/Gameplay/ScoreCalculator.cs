/*
 * Tracks score, lives and per-part hit statistics for a play session. Each AccumulateScoringEvent
 * call scores a correct hit at the multiplier implied by lives before the event, then moves lives
 * up or down and fires events when score or multiplier change. Part counters and the total are
 * reset separately, and ResetAll also picks the lives step from the currently loaded song.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreCalculator
{
    public delegate void ScoreCalculatorCallback<T>(T parameter);

    public event ScoreCalculatorCallback<int> OnScoreChanged;
    public event ScoreCalculatorCallback<float> OnRatingChanged;
    public event ScoreCalculatorCallback<int> OnScoreMultiplierChanged;

    public const int MaxLives = 10;
    public int Lives { get; private set; }
    public int LivesChangeOnEvaluation { get; private set; }

    public int NotesHit { get; private set; }
    public int ChordsHit { get; private set; }

    public int EventCount { get; private set; }

    /// <summary>
    /// The total accumulates across parts; ResetPartScores clears partScore but leaves totalScore.
    /// </summary>
    private XorredInt totalScore;
    private XorredInt partScore;

    private Dictionary<TimingPerNote, int> timingEventCounts = new Dictionary<TimingPerNote, int>();

    public enum TimingPerNote
    {
        NONE = -1,
        EARLY,
        A_BIT_EARLY,
        PERFECT,
        A_BIT_LATE,
        LATE
    }

    public ScoreCalculator()
    {
        LivesChangeOnEvaluation = 1;
        ResetAll();
    }

    public void AccumulateScoringEvent(bool tonalityCorrect, TimingPerNote timing, bool singleNoteEvent, bool perfectChordChange)
    {
        // Taken before lives change, so a correct hit is paid at the pre-hit rate: at 8 lives a
        // perfect note scores (100+100)×4 = 800.
        var oldMultiplier = ComputeMultiplier(Lives);

        if (tonalityCorrect)
        {
            if (singleNoteEvent)
                NotesHit++;
            else
                ChordsHit++;

            var scoreToAdd = 100;

            if (perfectChordChange)
                scoreToAdd += 300;

            switch (timing)
            {
                case TimingPerNote.A_BIT_EARLY:
                case TimingPerNote.A_BIT_LATE:
                    scoreToAdd += 50;
                    break;
                case TimingPerNote.PERFECT:
                    scoreToAdd += 100;
                    break;
            }

            // Only correct events are counted by timing, so incorrect ones never appear in the
            // timing breakdown.
            IncreaseTimingEventCount(timing, 1);

            scoreToAdd *= oldMultiplier;
            totalScore.Value = totalScore.Value + scoreToAdd;
            partScore.Value = partScore.Value + scoreToAdd;

            if (OnScoreChanged != null)
                OnScoreChanged(totalScore.Value);
        }

        if (tonalityCorrect)
            Lives += LivesChangeOnEvaluation;
        else
            Lives -= LivesChangeOnEvaluation;

        // Keeps lives in 0..MaxLives, so a hit at 10 lives leaves them at 10; with step 2, 9 lives
        // plus a hit becomes 10.
        Lives = Mathf.Clamp(Lives, 0, MaxLives);

        var newMultiplier = ComputeMultiplier(Lives);
        if (newMultiplier != oldMultiplier)
        {
            if (OnScoreMultiplierChanged != null)
                OnScoreMultiplierChanged(newMultiplier);
        }

        EventCount += 1;
    }

    private void IncreaseTimingEventCount(TimingPerNote timing, int addCount = 1)
    {
        if (timingEventCounts.ContainsKey(timing))
        {
            timingEventCounts[timing] = timingEventCounts[timing] + addCount;
        }
        else
        {
            timingEventCounts.Add(timing, addCount);
        }
    }

    public int[] GetTimingEventCountsAsArray()
    {
        // One slot per timing from EARLY (0) to LATE (4); NONE is counted in the dictionary but
        // skipped here.
        var counts = new int[(int) TimingPerNote.LATE + 1];
        foreach (var pair in timingEventCounts)
        {
            if (pair.Key == TimingPerNote.NONE) continue;
            counts[(int) pair.Key] = pair.Value;
        }
        return counts;
    }

    public int ComputeMultiplier(int lives)
    {
        // Maps 0..10 lives to multiplier 0..5: 1 or 2 lives give 1, 8 gives 4, and 0 gives 0, so
        // hits score nothing until a life is regained.
        return Mathf.CeilToInt(1.0f * 5 * lives / MaxLives);
    }

    public int GetTotalScore()
    {
        return totalScore.Value;
    }

    public int GetPartScore()
    {
        return partScore.Value;
    }

    public void ResetAll()
    {
        // Reads the gameplay controller singleton, so one must exist when this runs, including
        // from the constructor; skill test songs move lives by 2 per event.
        if (SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData != null &&
            SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.Type ==
            SongData.SongType.GuitarTunaSkilltestSong)
        {
            LivesChangeOnEvaluation = 2;
        }
        else
        {
            LivesChangeOnEvaluation = 1;
        }
        ResetPartScores();
        ResetTotalScoreAndRating();
    }

    public void ResetPartScores()
    {
        partScore.Value = 0;
        NotesHit = 0;
        ChordsHit = 0;
        EventCount = 0;
        timingEventCounts.Clear();
    }

    public void ResetTotalScoreAndRating()
    {
        // Restarts at 8 lives, multiplier 4; the events fired here reach only listeners already
        // subscribed.
        Lives = 8;
        var multiplier = ComputeMultiplier(Lives);
        if (OnScoreMultiplierChanged != null)
            OnScoreMultiplierChanged(multiplier);

        totalScore.Value = 0;
        if (OnScoreChanged != null)
            OnScoreChanged(totalScore.Value);
    }
}
