/*
 * Places each lyric text on a label grid at the 3D x position of its playback time, then recolours
 * the texts as playback passes them. The grid is rebuilt whenever LyricsLoader raises
 * OnLyricsChanged. Update recolours only when the number of passed texts changes.
 */
using UnityEngine;
using System.Collections.Generic;
using LanleTor;

public class Lyrics3D : MonoBehaviour
{
	public TextTimeGrid labelGrid;
	public Color upcomingTextColor;
	public Color passedTextColor;
	public LyricsLoader lyricsLoader;

	private int previousProcessedId = -1;

	private void Start()
	{
		lyricsLoader.OnLyricsChanged += HandleOnLyricsChanged;
	}

	private void OnDestroy()
	{
		lyricsLoader.OnLyricsChanged -= HandleOnLyricsChanged;
	}

	private void HandleOnLyricsChanged()
	{
		// Reset so that the next Update recolours every new label.
		previousProcessedId = -1;

		List<string> texts = lyricsLoader.LyricTexts;
		int textCount = texts.Count;

		if(textCount == 0)
		{
			labelGrid.ClearTexts();
			return;
		}

		List<float> textTimesInSeconds = lyricsLoader.LyricTimes;
		PlaybackTimeTo3DPositionMapper positionMapper = TabBlocks.Instance.TimeToPositionMapper;
		List<float> textXPositions = new List<float>();
		for(int i = 0; i < textCount; i++)
		{
			textXPositions.Add( positionMapper.GetPositionForPlaybackTime(textTimesInSeconds[i]) );
		}

		labelGrid.SetTexts(texts, textXPositions, 0.7f);

		bool visible = PrivarenSettings.LyricsMode == LyricsModeEnum.Scrolling;
		this.gameObject.SetActive(visible);
	}

	private void Update()
	{
		List<float> textTimesInSeconds = lyricsLoader.LyricTimes;
		int textCount = textTimesInSeconds.Count;
		if(textCount == 0)
		{
			return;
		}

		ExerciseAudioTrack exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
		float currentPlaybackTime = exerciseAudioTrack.CurrentSongPositionSec();

		// Needs LyricTimes sorted in ascending order. With times 1, 2, 3 and playback at 2.5 s,
		// the search misses and ~index is 2. At exactly 2 s it returns 1, and adding 1 also gives
		// 2, so a text counts as passed from its own time on.
		int index = textTimesInSeconds.BinarySearch(currentPlaybackTime);
		int nextProcessedId = ~index;
		if(index >= 0)
		{
			nextProcessedId = index + 1;
		}

		if(previousProcessedId == nextProcessedId)
		{
			return;
		}
		previousProcessedId = nextProcessedId;

		// Color texts based on whether they have passed the ball's x position.
		int i = 0;
		for(; i < nextProcessedId; i++)
		{
			labelGrid.SetTextColor(i, passedTextColor);
		}
		for(; i < textCount; i++)
		{
			labelGrid.SetTextColor(i, upcomingTextColor);
		}
	}
}
