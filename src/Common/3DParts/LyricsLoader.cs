using UnityEngine;
using System.Collections.Generic;
using System.Text;
using PhoneGuitarTab.Tablature.GuitarPro;
using LanleTor;

public class LyricsLoader : MonoBehaviour
{
	public delegate void LyricsLoaderCallback();
	public event LyricsLoaderCallback OnLyricsChanged;

	public List<string> LyricTexts { get; private set; }
	public List<float> LyricTimes { get; private set; }
	public List<int> LyricPhraseStartIds { get; private set; }

	private void Awake()
	{
		LyricTexts = new List<string>();
		LyricTimes = new List<float>();
		LyricPhraseStartIds = new List<int>();
		MainGameplayController.OnSongDataLoaded += HandleOnSongDataLoaded;
	}

	private void OnDestroy()
	{
		MainGameplayController.OnSongDataLoaded -= HandleOnSongDataLoaded;
	}

	private void NotifyLyricsChange()
	{
		if(OnLyricsChanged != null)
		{
			OnLyricsChanged();
		}
	}

	private void HandleOnSongDataLoaded(SongData songData)
	{
		// Reset.
		LyricTexts.Clear();
		LyricTimes.Clear();
		LyricPhraseStartIds.Clear();

		// Extract lyrics from Gp file data.
		GpFile gpFile = songData.GuitarProFile;
		if(gpFile == null)
		{
			NotifyLyricsChange();
			return;
		}

		Lyrics gpLyrics = gpFile.Header.Lyrics;
		if(gpLyrics == null)
		{
			NotifyLyricsChange();
			return;
		}

		GuitarProFilePlayer gpPlayer = MainGameplayController.GetGuitarProFilePlayer();

		// Extract Lyrics.

		int measureRolloutCount = gpPlayer.GpTimeGrid.RolledOutMeasureIds.Length;
		int trackCount = gpFile.Body.Tracks.Length;
		MeasureTrackPair[] measureTrackPairs = gpFile.Body.MeasureTrackPairs;

		int trackIndex = gpLyrics.TrackNumber - 1; // Lyrics' track index appears to be 1 higher than nominal.
		if(trackIndex < 0 || trackIndex >= trackCount)
		{
			NotifyLyricsChange();
			return;
		}

		string lyricString = gpLyrics.Lines[0];
		// Split lyrics to lyric nugget (syllables & words).
		string[] gpLyricPhrases = SplitGuitarProLyrics(lyricString);

		Debug.Log("Reading lyrics from track " + gpFile.Body.Tracks[trackIndex].Name);

		float secondsPerBeat = GuitarProFileTool.ConvertBPMToSecondsPerBeat(gpFile.Header.AdditionalInfo.Tempo);
		List<float> currentMeasureTempoEvents = new List<float>();

		int nextLyricId = 0;
		for(int mId = 0; mId < measureRolloutCount; mId++)
		{
			// Tempo updates.

			int measureIndex = gpPlayer.GpTimeGrid.RolledOutMeasureIds[mId];
			int measureTrackPairId = trackCount * measureIndex + trackIndex;

			GuitarProFileTool.GetGuitarProTempoEventsInMeasure(measureIndex, gpFile.Body, currentMeasureTempoEvents);
			if(currentMeasureTempoEvents.Count > 0)
			{
				// NOTE: Only first event's position is currently supported.
				secondsPerBeat = 60f / currentMeasureTempoEvents[0];
			}

			// Lyrics.

			if(measureIndex < gpLyrics.MeasureNumbers[0] - 1)
			{
				continue;
			}

			List<Beat> beats = measureTrackPairs[measureTrackPairId].Beats;
			int beatCount = beats.Count;
			float measureTimeOffset = 0;
			for(int bId = 0; bId < beatCount; bId++)
			{
				Beat beat = beats[bId];
				if(beat.Notes != null && beat.Notes.Length > 0 && !beat.Notes[0].IsTieNote)
				{
					// Note that GPX comes pre-processed to have only one note per beat.

					if(nextLyricId < gpLyricPhrases.Length)
					{
						LyricTexts.Add(gpLyricPhrases[nextLyricId]);
						LyricTimes.Add(measureTimeOffset + gpPlayer.GpTimeGrid.MeasureStartTimes[mId]);
						nextLyricId++;
					}
				}

				measureTimeOffset += GuitarProFileTool.BeatDurationTo4thNotes(beat) * secondsPerBeat;
			}
		}

		LyricPhraseStartIds = FindPhraseStartIndices(LyricTimes, LyricTexts);

		NotifyLyricsChange();
	}

	public static List<int> FindPhraseStartIndices(IList<float> lyricTextTimes, IList<string> lyricTexts)
	{
		List<int> phraseStartIds = new List<int>();

		int lyricCount = lyricTextTimes.Count;
		if(lyricCount == 0)
		{
			return phraseStartIds;
		}

		// First phrase always at index 0.
		phraseStartIds.Add(0);

		// Second split condition: A long time passes between previous and next lyric.
		float timeSinceLastPhraseSplit = lyricTextTimes[0];

		for(int i = 1; i < lyricCount; i++)
		{
			string previousText = lyricTexts[i - 1].Trim();

			// First skip condition: If last lyric was a part of a whole lyric.
			bool isHyphenatedWord = previousText.EndsWith("-");
			if(isHyphenatedWord)
			{
				continue;
			}

			// First split condition: If last lyric ends with comma.
			bool previousEndsInComma = previousText.EndsWith(",");

			float secondsSincePhraseStart = lyricTextTimes[i] - timeSinceLastPhraseSplit;
			bool isTooLate = secondsSincePhraseStart > 4;

			bool previousSplitAndTooLate = secondsSincePhraseStart > 1 && previousEndsInComma;

			// Third split condition: Rest syllables/dashes usually split phrases well even if long time passed between.
			float howLongAgoPreviousLyricWasAdded = lyricTextTimes[i] - lyricTextTimes[i - 1];
			bool isLongTimeSincePrevious = howLongAgoPreviousLyricWasAdded > 2;

			if(previousSplitAndTooLate || isLongTimeSincePrevious || isTooLate)
			{
				phraseStartIds.Add(i);
				timeSinceLastPhraseSplit = lyricTextTimes[i];
			}
		}

		return phraseStartIds;
	}

	public static List<string> GetPhraseTexts(IList<int> phraseStartIds, IList<string> lyricTexts)
	{
		List<string> phraseTexts = new List<string>();

		int lineCount = lyricTexts.Count;
		int phraseCount = phraseStartIds.Count;
		for(int phraseId = 1; phraseId <= phraseCount; phraseId++)
		{
			int startLyricId = phraseStartIds[phraseId - 1];

			// Last line will extend past the song end.
			int endLyricId = lineCount;
			if(phraseId < phraseCount)
			{
				endLyricId = phraseStartIds[phraseId];
			}

			StringBuilder builder = new StringBuilder();
			for(int phraseLyricId = startLyricId; phraseLyricId < endLyricId; phraseLyricId++)
			{
				builder.Append(lyricTexts[phraseLyricId]);
				builder.Append(' ');
			}

			phraseTexts.Add(builder.ToString());
		}

		return phraseTexts;
	}

	// Will store words as separate entries.
	// Entries ending with hyphen denote a word that was clipped for some reason.
	public static string[] SplitGuitarProLyrics(string gpLyrics)
	{
		string[] lyricPhrases = gpLyrics.Split(new char[]{ ' ', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

		List<string> fixedPhraseList = new List<string>();

		char[] hyphenSplitter = new char[]{ '-' };
		foreach(string lStr in lyricPhrases)
		{
			// Split also by '-' character.
			string[] partialPhrases = lStr.Split(hyphenSplitter, System.StringSplitOptions.RemoveEmptyEntries);
			int partialCount = partialPhrases.Length;
			for(int i = 0; i < partialCount; i++)
			{
				string lPart = partialPhrases[i];
				if(i < partialCount - 1) // Does not fix duplicate '-' in lyrics.
				{
					lPart = lPart + " -";
				}
				fixedPhraseList.Add(lPart);
			}
		}

		lyricPhrases = fixedPhraseList.ToArray();

		return lyricPhrases;
	}
}
