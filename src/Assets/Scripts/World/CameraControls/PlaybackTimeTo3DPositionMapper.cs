/*
 * Maps a playback time to a distance along one axis through a piecewise-linear curve held in three
 * parallel arrays: segment i begins at playbackTimes[i], starts at positions[i] and grows by
 * speeds[i] per unit of playback time. The Create methods rebuild these arrays, either from a
 * fixed slope or from an ExerciseSong's event durations and bar starts. Multi-point results have
 * their positions filled by RecalculatePositions, and every builder ends by raising
 * OnPositionsRecalculated so listeners can re-read the curve. GetPositionForPlaybackTime only
 * reads the arrays and relies on playbackTimes being in increasing order.
 */
using UnityEngine;

public class PlaybackTimeTo3DPositionMapper : MonoBehaviour {
	public delegate void Callback();
	/// <summary>
	/// Raised after each rebuild of the arrays, whether one point was set directly or many were
	/// accumulated.
	/// </summary>
	public event Callback OnPositionsRecalculated;
	
	/// <summary>
	/// Parallel arrays of equal length; index i describes the segment that starts at
	/// playbackTimes[i].
	/// </summary>
	public float[] playbackTimes;
	public float[] positions;
	public float[] speeds;
	
	void Awake()
	{
		// Gives a usable one-segment mapping before any song is loaded.
		CreateDefaultLinearMapping(6f);
	}
	
	/// <summary>
	/// Builds a single point at time -100 whose position is -100 times the slope, so position =
	/// slope × time for every later time; with slope 6 and time 2 the lookup gives -600 + 102 × 6 =
	/// 12.
	/// </summary>
	public void CreateDefaultLinearMapping(float oneSecondBlockWidthInScreen)
	{
		CreateGridPoints(1);
		playbackTimes[0] = -100f;
		positions[0] = playbackTimes[0] * oneSecondBlockWidthInScreen;
		speeds[0] = oneSecondBlockWidthInScreen;
		
		// Raised here because RecalculatePositions is not used for a single point.
		if(OnPositionsRecalculated != null)
		{
			OnPositionsRecalculated();
		}
	}
	
	/// <summary>
	/// Replaces all three arrays with new zero-filled arrays of the same length.
	/// </summary>
	private void CreateGridPoints(int pointCount)
	{
		playbackTimes = new float[pointCount];
		positions = new float[pointCount];
		speeds = new float[pointCount];		
	}
	
	/// <summary>
	/// Chooses one speed per bar from the fastest note starting in it, where a note's speed is 1 /
	/// duration, floored at 3.5. When no note exceeds 6.5 the result is one straight line at the
	/// fastest speed; otherwise each bar that has notes gets its own segment.
	/// </summary>
	public void CreateMappingFromExerciseSong(ExerciseSong exerciseSongRef)
	{
		int noteCount = exerciseSongRef.getNumberOfTrackEvents();
		if(noteCount <= 0)
		{
			CreateDefaultLinearMapping(6f);
			return;
		}
		
		float noteSpeedMinimum = 3.5f;
		float noteSpeedMaximum = 6.5f;
		
		// speed setting based on beat positions
		TempoTrack tempoTrackRef = exerciseSongRef.getTempoTrack();
		int[] barStartIndices = tempoTrackRef.GetBarStartIndices();
		float[] beatPositions = tempoTrackRef.GetBeatPositions();
		int numberOfBars = barStartIndices.Length;
		
		float[] barStartTimes = new float[numberOfBars];
		// A bar's start time is the beat position at that bar's first beat index.
		for(int i = 0; i < numberOfBars; ++i)
		{
			barStartTimes[i] = beatPositions[barStartIndices[i]];
		}
		
		float[] matchingSpeeds = new float[numberOfBars];
		for(int i = 0; i < numberOfBars; ++i)
		{
			// -1 marks a bar with no notes, so the second loop can skip it.
			matchingSpeeds[i] = -1f;
		}
		
		float lastSpeed = noteSpeedMinimum;
		for(int i = 0; i < noteCount; ++i)
		{
			float speed = 1f / exerciseSongRef.getExerciseEventDuration(i);
			if(speed < noteSpeedMinimum)
			{
				speed = noteSpeedMinimum;
			}
			
			int barIndex = 0;
			int unused = 0;
			ArrayHelpers.FindPriorAndNextElementsInIncreasingArray(barStartTimes, 
																	exerciseSongRef.getExerciseEventStartTime(i), out barIndex, out unused);
			// A negative index means no bar start was reported at or before the note, so the note
			// affects only lastSpeed.
			if(barIndex >= 0)
			{
				if(speed > matchingSpeeds[barIndex])
				{
					matchingSpeeds[barIndex] = speed;
					if(speed > noteSpeedMaximum)
					{
						// Speeds above the maximum are compressed to 30% of the excess; a raw
						// speed of 10 is stored as 0.3 × 3.5 + 6.5 = 7.55.
						matchingSpeeds[barIndex] = 0.3f*(speed-noteSpeedMaximum) + noteSpeedMaximum;
					}
				}
			}
			
			if(speed > lastSpeed)
			{
				lastSpeed = speed;	
			}
		}
		
		// lastSpeed holds the highest floored note speed, not the compressed per-bar value.
		if(lastSpeed <= noteSpeedMaximum)
		{
			CreateDefaultLinearMapping(lastSpeed);
			return;	
		}
		
		System.Collections.Generic.List<float> playbackTimesList = new System.Collections.Generic.List<float>();
		System.Collections.Generic.List<float> speedsList = new System.Collections.Generic.List<float>();
		
		// Starting at 1 means the first bar with notes always differs by at least 5.5 and is
		// always kept.
		float previousSpeed = 1f;
		for(int i = 0; i < numberOfBars; ++i)
		{
			if(matchingSpeeds[i] < 0f)
			{
				continue;	
			}
			
			// Bars slower than the maximum are raised to it, so every segment runs at 6.5 or
			// faster.
			if(matchingSpeeds[i] < noteSpeedMaximum)
			{
				matchingSpeeds[i] = noteSpeedMaximum;	
			}
			
			float speedDelta = Mathf.Abs(previousSpeed - matchingSpeeds[i]);
			// A bar within 0.1 of the previous kept speed adds no point, so the previous segment
			// simply continues through it.
			if(speedDelta < 0.1f)
			{
				continue;	
			}
			
			if(matchingSpeeds[i] > noteSpeedMaximum)
			{
				playbackTimesList.Add(barStartTimes[i]);
				speedsList.Add(matchingSpeeds[i]);
				previousSpeed = matchingSpeeds[i];
			}
			else
			{
				playbackTimesList.Add(barStartTimes[i]);
				speedsList.Add(noteSpeedMaximum);
				previousSpeed = noteSpeedMaximum;
			}
		}
		
		// The first kept bar's time becomes -100 so its speed also covers every earlier time.
		playbackTimesList[0] = -100f;
		playbackTimes = playbackTimesList.ToArray();
		speeds = speedsList.ToArray();
		positions = new float[speeds.Length];
		// Anchors the first segment so its line passes through zero at time zero;
		// RecalculatePositions then accumulates the rest.
		positions[0] = playbackTimes[0] * speeds[0];
		RecalculatePositions();
	}
	
	/// <summary>
	/// Builds one segment per track event, starting at its start time, plus a leading segment from
	/// -100. Speed is 1 / duration clamped to 5–15: duration 0.25 gives 4, raised to 5, and 0.05
	/// gives 20, lowered to 15.
	/// </summary>
	public void CreateMappingFromExerciseSongPerNote(ExerciseSong exerciseSongRef)
	{
		int noteCount = exerciseSongRef.getNumberOfTrackEvents();
		if(noteCount <= 0)
		{
			CreateDefaultLinearMapping(6f);
			return;
		}
		
		CreateGridPoints(noteCount+1);
		
		int idx = 0;
		playbackTimes[idx] = -100f;
		positions[idx] = playbackTimes[0] * 6f;
		speeds[idx] = 6f;
		++idx;
		
		float noteSpeedMinimum = 5f;
		float noteSpeedMaximum = 15f;
		
		for(int i = 0; i < noteCount; ++i)
		{
			float speed = 1f/exerciseSongRef.getExerciseEventDuration(i);
			speeds[idx] = Mathf.Clamp(speed, noteSpeedMinimum, noteSpeedMaximum);
			playbackTimes[idx] = exerciseSongRef.getExerciseEventStartTime(i);
			++idx;
		}
		// The leading segment takes the first note's speed and is re-anchored so it meets zero at
		// time zero.
		speeds[0] = speeds[1];
		positions[0] = playbackTimes[0] * speeds[0];
		
		
		RecalculatePositions();
	}
	
	/// <summary>
	/// Fills each position from the previous point plus elapsed time times the previous speed.
	/// Times -100 and 2 with first speed 7 and positions[0] = -700 give -700 + 102 × 7 = 14.
	/// positions[0] must already be set.
	/// </summary>
	private void RecalculatePositions()
	{
		for(int i = 1; i < positions.Length; ++i)
		{
			positions[i] = positions[i-1] + ((playbackTimes[i] - playbackTimes[i-1]) * speeds[i-1]);
		}
		
		if(OnPositionsRecalculated != null)
		{
			OnPositionsRecalculated();
		}
	}
	
	/// <summary>
	/// Picks one slope for a plain linear mapping from the shortest event duration, capped at 0.45
	/// and clamped to 0.125–0.45. It is interpolated from the base width at 0.125 to 4.8 at 0.45.
	/// Shortest 0.2875 gives t = 0.5 and, with base 7, 5.9. An empty song keeps 0.45 and gets 4.8.
	/// </summary>
	public void CreateMappingFromExerciseSongDefault(ExerciseSong exerciseSongRef)
	{
		int noteCount = exerciseSongRef.getNumberOfTrackEvents();
		float maximumSpeed = 0.45f;
		float speedUpperBound = maximumSpeed;
		float numberOfSlowNotes = 0;
		for(int i = 0; i < noteCount; ++i)
		{
			if(exerciseSongRef.getExerciseEventDuration(i) <= 0.15f)
			{
				++numberOfSlowNotes;
			}
			
			if(exerciseSongRef.getExerciseEventDuration(i) < speedUpperBound)
			{
				speedUpperBound = exerciseSongRef.getExerciseEventDuration(i);	
			}
		}
		
		float speedMinimum = 0.125f;
		speedUpperBound = Mathf.Clamp(speedUpperBound, speedMinimum, maximumSpeed);
		
		float oneSecondBlockWidth = 7f;
		float slowNoteRatio = 0f;
		if(noteCount > 0)
		{
			slowNoteRatio = numberOfSlowNotes / noteCount;	
		}
		
		// More than 20% of events lasting 0.15 or less raises the base width from 7 to 8.
		if(slowNoteRatio > 0.2f)
		{
			oneSecondBlockWidth = 8f;	
		}
		
		float scale = Mathf.Lerp(oneSecondBlockWidth, 4.8f, (speedUpperBound - speedMinimum) / (maximumSpeed - speedMinimum));
		CreateDefaultLinearMapping(scale);
	}
	
	public float GetPositionForPlaybackTime(float playbackTime)
	{
		int earlierIndex;
		int laterIndex;
		ArrayHelpers.FindPriorAndNextElementsInIncreasingArray(playbackTimes, playbackTime, out earlierIndex, out laterIndex);
		
		// A negative earlier index is treated as the first point, so times before it are
		// extrapolated along the first segment; times past the last point extend along the last
		// speed.
		if(earlierIndex < 0)
		{
			earlierIndex = 0;
		}
		
		float position = positions[earlierIndex] + (playbackTime - playbackTimes[earlierIndex]) * speeds[earlierIndex];
		
		return position;
	}
	
}
