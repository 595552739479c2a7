using System;
using System.IO;
using System.Linq;
using LanleTor;
using UnityEngine;
using Xunit;

// The 3D tab highway of a loaded song; the event mini-marker strip
public class HighwayTests
{
	[Fact]
	public void TheHighwayShowsEachEventAtItsPlaceAndColoursItOnceEvaluated()
	{
		// the first song's first two notes played right, its third (D3) played as F3
		var samples = new float[44100 * 6];
		// 53 is F3, played where D3 is expected.
		int[] played = { 40, 45, 53 };
		// Each note is plucked at 2.07 s plus half a second per note.
		for (int k = 0; k < played.Length; k++) PlayAlongTests.Pluck(samples, 44100, played[k], 2.07 + 0.5 * k);
		string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		Wav.Write(wav, samples, 44100, 1);
		SongsTests.OpenSongs(wav);
		try
		{
			SongsTests.StartFirstSong();
			PlayAlongTests.RunInRealTime(3.2f);
			TabBlocks tab = TabBlocks.Instance;
			Transform blocks = GameObject.Find("World/TabBlocks/Blocks").transform;
			// A block is found by its x within 0.01 of the event's position; Single throws if none
			// or two sit there.
			Func<int, Transform> block = i => blocks.Cast<Transform>().Single(b => Mathf.Abs(b.localPosition.x - tab.GetEventXPosition(i)) < 0.01f);
			Assert.True(tab.GetEventXPosition(1) > tab.GetEventXPosition(0));
			Assert.Equal("0", block(0).Find("Note(Clone)/FretLabel").GetComponent<TextMesh>().text);
			Func<int, Color32> colour = i => block(i).Find("Note(Clone)/Start").GetComponent<MeshFilter>().mesh.colors32[0];
			Assert.Equal((Color32)tab.tabColors.successfullChordBlockColor, colour(0));
			Assert.Equal((Color32)tab.tabColors.successfullChordBlockColor, colour(1));
			Assert.Equal((Color32)tab.tabColors.failedChordBlockColor, colour(2));

			// the strings' lights are linked: the next note's string is lit
			var lights = GameObject.Find("World/Lights/Bass").GetComponent<GuitarStringLightSetterToRenderer>();
			Assert.All(lights.stringLightRenderers.Take(6), r => Assert.NotNull(r));
			int next = ExerciseAPI.getSong().getNextExerciseEventIndex();
			// The first string whose fret is not -1, -1 being an unplayed string.
			int lit = Array.FindIndex(ExerciseAPI.getSong().getFrets(next), f => f >= 0);
			Assert.True(lights.stringLightRenderers[lit].enabled);

			// the parts' names at their first bars, just right of the bar line
			var parts = GameObject.Find("World/TabBlocks/Parts").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
			Assert.Equal(new[] { "Verse", "Chorus" }, parts.Select(t => t.GetComponent<TextMesh>().text));
			// The Chorus label sits 0.2 to the right of the position for 4 s, where its first bar
			// starts.
			Assert.Equal(tab.TimeToPositionMapper.GetPositionForPlaybackTime(4f) + 0.2f, parts[1].localPosition.x, 3);

			// the strip: a yellow line where each part starts, each note's bar on its string's row
			var strip = (Texture2D)ShellTests.At("GamePlay/Main/Markers").GetComponent<UITexture>().material.mainTexture;
			// Part starts at 2/9 and 4/9 of the strip's width.
			int verseX = (int)(2f / 9f * strip.width), chorusX = (int)(4f / 9f * strip.width);
			Assert.Equal(Color.yellow, strip.GetPixel(chorusX, 0));
			Assert.Equal(Color.yellow, strip.GetPixel(verseX, 0));
			Assert.Equal(tab.tabColors.GetColorForFingerId(-1), strip.GetPixel(verseX, 6));
			// Five pixels right of the line the strip is transparent, so the line is narrower than
			// that.
			Assert.Equal(0f, strip.GetPixel(verseX + 5, 0).a);
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void LyricsSitOnTheNotesFromTheBarTheyStartOn()
	{
		// the second song's lyrics start on its third bar (at 4 s), a bar after its first notes
		SongsTests.OpenSongs();
		UICamera.Click(ShellTests.At("Songs/Song1"));
		PlayAlongTests.RunInRealTime(0.5f);
		var lyrics = GameObject.Find("World/TabBlocks/Lyrics").GetComponent<LyricsLoader>();
		Assert.Equal(new[] { "Here", "we", "go,", "first", "frets" }, lyrics.LyricTexts);
		// One word per beat, half a second apart at 120 BPM, from 4 s.
		Assert.Equal(new[] { 4f, 4.5f, 5f, 5.5f, 6f }, lyrics.LyricTimes);
		TestEngine.Assert.NoErrors();
	}
}
