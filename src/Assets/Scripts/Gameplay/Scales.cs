/*
 * Converts scales between pitch-class sets (semitones above the root, 0 to 11) and step intervals,
 * and builds modes by rotating the intervals and summing them back into pitch classes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Scales {
	// 0 1 2 3 4 5 6 7 8 9 10 11
	//    WW W HW WWW HW

	public static int[] MajorScalePcs = new int[] { 0, 2, 4, 5, 7, 9, 11 };
	public static int[] MinorScalePcs = new int[] { 0, 2, 3, 5, 7, 8, 10 };
	public static int[] HarmonicMinorScalePcs = new int[] { 0, 2, 3, 5, 7, 8, 11 };

	private static List<int> tmpList = new List<int>();

	/// <summary>
	/// Each interval is the gap to the next pitch class and the last wraps to the octave, so the
	/// major scale gives {2,2,1,2,2,2,1}.
	/// </summary>
	public static int[] PitchClassesToIntervals(int[] scalePcs)
	{
		var n = scalePcs.Length;
		var intervals = new int[n];
		for (var i = 0; i < n - 1; i++)
		{
			var scaleIPitch = scalePcs[i];
			var scaleINextPitch = scalePcs[i + 1];
			var interval = scaleINextPitch - scaleIPitch;
			intervals[i] = interval;
		}

		intervals[n - 1] = 12 - scalePcs[n - 1];
		return intervals;
	}

	/// <summary>
	/// Rotates in place through the shared tmpList; offset 1 moves the last element to the front,
	/// and offsets must lie within -n..n.
	/// </summary>
	public static void PermutateVector(int[] vector, int offsetToRight)
	{
		tmpList.Clear();
		tmpList.InsertRange(0, vector);

		var n = vector.Length;

		for (var iTmpOrIPermut = 0; iTmpOrIPermut < n; iTmpOrIPermut++)
		{
			var iTmp = iTmpOrIPermut - offsetToRight;
			if (iTmp >= n)
			{
				iTmp -= n;
			}
			else if (iTmp < 0)
			{
				iTmp += n;
			}
			vector[iTmpOrIPermut] = tmpList[iTmp];
		}
	}

	/// <summary>
	/// Example: major with offset -1 yields intervals {2,1,2,2,2,1,2} and pitch classes
	/// {0,2,3,5,7,9,10}.
	/// </summary>
	public static int[] CreateScaleModePermutation(int[] scalePcsToPermutate, int modeOffsetToRight)
	{
		var scaleIntervalsToPermutate = PitchClassesToIntervals(scalePcsToPermutate);
		PermutateVector(scaleIntervalsToPermutate, modeOffsetToRight);

		var n = scalePcsToPermutate.Length;
		var newScalePcs = new int[n];
		var cumSum = 0;
		for (var i = 0; i < n; i++)
		{
			newScalePcs[i] = cumSum;
			cumSum += scaleIntervalsToPermutate[i];
		}

		return newScalePcs;
	}

	/// <summary>
	/// Inverse of PitchClassesToIntervals: starts at 0 and sums all but the last interval.
	/// </summary>
	public static int[] IntervalsToPitchClasses(int[] intervals)
	{
		var n = intervals.Length;
		var pitches = new int[n];
		pitches[0] = 0;
		for (var iInterval = 0; iInterval < n - 1; iInterval++)
		{
			var p = pitches[iInterval] + intervals[iInterval];
			pitches[iInterval + 1] = p;
		}

		return pitches;
	}
}
