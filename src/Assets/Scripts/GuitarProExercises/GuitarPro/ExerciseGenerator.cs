using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

// Builds the exercises that are not played as written.
public static class ExerciseGenerator
{
	// The skill test: the file's phrases (its marked sections, repeats played out) in a random order, on its first
	// track alone; the bars before the first phrase stay where they are, so the song keeps its length in bars.
	public static GpFile RandomlySelectPhrasesFromGuitarProFile(GpFile gpFile)
	{
		int trackCount = gpFile.Body.Tracks.Length;
		int[] rolledOut = GuitarProFileTool.RolloutMeasureIndicesForMeasures(gpFile.Body.Measures);
		List<GuitarProTimeSection> phrases = GuitarProTimeSection.GetSections(gpFile);
		for (int i = phrases.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			GuitarProTimeSection swap = phrases[i];
			phrases[i] = phrases[j];
			phrases[j] = swap;
		}

		List<int> order = new List<int>();
		int leadIn = phrases.Min(phrase => phrase.FirstMeasureIndex);
		for (int i = 0; i < leadIn; i++)
		{
			order.Add(rolledOut[i]);
		}
		foreach (GuitarProTimeSection phrase in phrases)
		{
			for (int i = phrase.FirstMeasureIndex; i <= phrase.LastMeasureIndex; i++)
			{
				order.Add(rolledOut[i]);
			}
		}

		GpFile result = new GpFile();
		result.Version = gpFile.Version;
		result.Header = gpFile.Header;
		result.Body.Tracks = new Track[] { gpFile.Body.Tracks[0] };
		result.Body.Measures = new Measure[order.Count];
		result.Body.MeasureTrackPairs = new MeasureTrackPair[order.Count];
		for (int i = 0; i < order.Count; i++)
		{
			Measure measure = gpFile.Body.Measures[order[i]];
			result.Body.Measures[i] = new Measure { NumeratorSignature = measure.NumeratorSignature, DenominatorSignature = measure.DenominatorSignature, PresenceMarker = measure.PresenceMarker };
			result.Body.MeasureTrackPairs[i] = gpFile.Body.MeasureTrackPairs[order[i] * trackCount];
		}
		return result;
	}
}
