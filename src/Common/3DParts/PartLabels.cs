/*
 * When song data loads, places one label per time section at the 3D x position of that section's
 * first measure start, then passes all labels and positions to labelGrid in one call.
 */
using UnityEngine;
using System.Collections.Generic;
using LanleTor;

public class PartLabels : MonoBehaviour
{
	public TextTimeGrid labelGrid;
	public float verticalPosition = 1.5f;

	private void Awake()
	{
		MainGameplayController.OnSongDataLoaded += HandleOnSongDataLoaded;
	}

	private void OnDestroy()
	{
		MainGameplayController.OnSongDataLoaded -= HandleOnSongDataLoaded;
	}

	private void HandleOnSongDataLoaded(SongData songData)
	{
		List<GuitarProTimeSection> guitarProTimeSections = songData.TimeSections;
		string[] labels = new string[guitarProTimeSections.Count];
		float[] x = new float[guitarProTimeSections.Count];
		GuitarProFilePlayer gpPlayer = MainGameplayController.GetGuitarProFilePlayer();
		PlaybackTimeTo3DPositionMapper mapper = TabBlocks.Instance.TimeToPositionMapper;
		// labels and x are parallel arrays in TimeSections order; an empty list yields empty
		// arrays.
		for(int i = 0; i < guitarProTimeSections.Count; i++)
		{
			labels[i] = guitarProTimeSections[i].SectionId;
			float sectionStartTime = gpPlayer.GpTimeGrid.MeasureStartTimes[ guitarProTimeSections[i].FirstMeasureIndex ];
			// Offset text slightly to the right so as to align to tempo track boundaries, e.g. left align.
			x[i] = mapper.GetPositionForPlaybackTime(sectionStartTime) + 0.2f;
		}
		// Every label shares the same vertical position.
		labelGrid.SetTexts(labels, x, verticalPosition);
	}
}
