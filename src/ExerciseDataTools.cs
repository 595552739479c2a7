/*
 * Static helpers for sbyte fret lists and comparable lists: counting, finding the minimum,
 * comparing element-wise and packing bytes into a long.
 */
using System.Collections.Generic;
public class ExerciseDataTools
{
	public static int CountEntriesGreaterThan<T>(T limit, IList<T> array) 
			where T : System.IComparable {
		int counter = 0;
		for (int i = 0, e = array.Count; i != e; ++i) {
			// Strictly greater, so entries equal to limit are not counted.
			if (array[i].CompareTo(limit) > 0) {
				counter += 1;
			}
		}
		return counter;
	}

	public static sbyte FindSmallestDefinedFret(IList<sbyte> frets) {
		var fretCount = frets.Count;

		sbyte smallestFretValue = 127;
		bool found = false;
		for (int i = 0; i != fretCount; ++i) {
			sbyte fret = frets[i];
			// Negative frets are skipped.
			if (fret < 0) {
				continue;
			}

			if (fret < smallestFretValue) {
				smallestFretValue = fret;
				found = true;
			}
		}

		if (found) {
			return smallestFretValue;
		} else {
			// Reached when the list is empty or holds only negative frets.
			return -1;
		}
	}

	public static bool AreArrayElementsEqual<T>(IList<T> a1, IList<T> a2) where T : System.IComparable {
		if (a1.Count != a2.Count) {
			return false;
		}
		
		for (int i = 0, count = a1.Count; i < count; ++i) {
			if (a1[i].CompareTo(a2[i]) != 0) {
				return false;
			}
		}

		return true;
	}

	public static long CreateUniqueIdFromArray(IList<sbyte> array) {
		var id = 0L;
		for (int i = 0, count = array.Count; i < count; ++i) {
			id <<= 8;
			// Casting to byte maps -1 to 255, so [1, -1] gives 0x01FF = 511; past eight entries
			// the earliest bytes shift out.
			id |= (byte)array[i];
		}
		return id;
	}

}
