/*
 * Drives the chord library screen through its buttons and reads each result back from the drawn
 * diagrams, the synthesizer's playing sources and the saved preferences. Frets turns one diagram
 * into a six-character string, so voicings can be compared as text. The fact changes root and
 * quality, toggles sharps and flats, plays the centred chord and applies two settings, checking
 * after each step.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The chord library
public class LibraryTests
{
	// The frets a diagram shows, high E first: x for a muted string, 0 for an open one, else the dot's fret.
	static string Frets(Transform board)
	{
		// Indices 5 down to 0 are walked so the string reads high E first; a dot's fret follows
		// from its height, so a dot at y 265 reads as fret 1 and one at y 95 as fret 2.
		return string.Concat(Enumerable.Range(0, 6).Reverse().Select(i =>
		{
			string top = board.Find("Top/" + i).GetComponent<UILabel>().text;
			if (top == "x") return "x";
			if (top == "o") return "0";
			return (1 + Mathf.RoundToInt((265 - board.Find("Dots/" + i).localPosition.y) / 170)).ToString();
		}));
	}

	[Fact]
	public void VoicingsOfRootAndQualityAreDrawnFlatsRenameAndTheCentredChordPlays()
	{
		TestEngine.Fresh();
		PlayerPrefs.SetInt("sessionCount", 5);
		ShellTests.StartApp();
		UICamera.Click(ShellTests.At("MainMenu/Tools/Library"));
		Engine.Run(1f);
		var library = ShellTests.At("Library").transform;
		Assert.Equal("x32010", Frets(library.Find("Chords/Grid/0")));

		UICamera.Click(library.Find("Second/Grid/b").gameObject);
		UICamera.Click(library.Find("First/Grid/j").gameObject);
		Engine.Run(0.5f);
		Assert.Equal("x02210", Frets(library.Find("Chords/Grid/0")));

		// The label expected after the toggle depends on the flag's state before it, so the check
		// holds whichever way the flag starts.
		bool sharp = MainLibrary.sharp;
		UICamera.Click(library.Find("Sharp").gameObject);
		Assert.Equal(sharp ? "Db" : "C#", library.Find("First/Grid/b/Label").GetComponent<UILabel>().text);

		UICamera.Click(library.Find("Play").gameObject);
		Engine.Step();
		// Each clip name is a note letter then an octave, and the pitch shift adds semitones: clip
		// A2 at pitch 1 gives 2·12 + 12 + 9 = 45, the lowest note expected.
		var played = GameObject.Find("Synthesizer").GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying)
			.Select(s => Mathf.RoundToInt(int.Parse(s.clip.name.Substring(1)) * 12 + 12 + "C D EF G A B".IndexOf(s.clip.name[0]) + 12 * Mathf.Log(s.pitch, 2)));
		Assert.Equal(new[] { 45, 52, 57, 60, 64 }, played.OrderBy(n => n));

		UICamera.Click(library.Find("Settings").gameObject);
		Engine.Run(0.3f);
		var settings = library.Find("Menus/SettingsChordLibrary(Clone)");
		settings.Find("Rotate").GetComponent<UISlider>().value = 1;
		settings.Find("Fingering").GetComponent<UISlider>().value = 0;
		Assert.Equal(90f, library.Find("Chords/Grid/0").eulerAngles.z, 1);
		Assert.False(library.Find("Hand").gameObject.activeSelf);
		Assert.Equal(new[] { 1, 0 }, new[] { PlayerPrefs.GetInt("RotateDiagCL"), PlayerPrefs.GetInt("FingeringCL") });
		TestEngine.Assert.NoErrors();
	}
}
