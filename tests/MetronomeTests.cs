/*
 * Sets the metronome to 3/4 at 150 BPM through its buttons and records every beat its audio source
 * announces, together with the time that click is due. The recorded beat numbers and their spacing
 * show the bar and the tempo. The dial, the saved preferences and tap tempo are checked
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The metronome
public class MetronomeTests
{
	[Fact]
	public void ClicksAreScheduledOnTheBeatWithTheAccentOnOneAndSettingsPersist()
	{
		TestEngine.Fresh();
		PlayerPrefs.SetInt("sessionCount", 5);
		ShellTests.StartApp();
		UICamera.Click(ShellTests.At("MainMenu/Tools/Metronome"));
		Engine.Step();
		var metronome = GUIChooser.Instance.metro;
		var beats = new List<(int beat, double at)>();
		// Each announcement arrives ahead of its click, so dspTime plus the lead gives the moment
		// the click will sound.
		metronome.audioSourceMetronome.OnNextBeatWillPlay += (beat, ahead) => beats.Add((beat, AudioSettings.dspTime + ahead));

		// 3/4 from the signature list, 150 BPM by the plus button
		UICamera.Click(ShellTests.At("Metronome/Key"));
		Engine.Run(0.3f);
		UICamera.Click(ShellTests.At("Metronome/Menus/KeyList(Clone)/Main/Grid/e__Rhythm: 3 4/BG"));
		for (int i = 0; i < 30; i++) UICamera.Click(ShellTests.At("Metronome/Plus"));
		Assert.Equal("3/4", ShellTests.At("Metronome/Key/Label").GetComponent<UILabel>().text);
		Assert.Equal("150", ShellTests.At("Metronome/Bpm").GetComponent<UILabel>().text);

		UICamera.Click(ShellTests.At("Metronome/Play"));
		Engine.Run(2.05f);
		Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, beats.ConvertAll(b => b.beat).ToArray());
		// At 150 BPM a beat lasts 60 / 150 = 0.4 s, so consecutive due times must differ by that
		// to three places.
		for (int i = 1; i < beats.Count; i++) Assert.Equal(0.4, beats[i].at - beats[i - 1].at, 3);
		Assert.True(ShellTests.At("Metronome/Accent").GetComponent<AudioSource>().isPlaying);

		// the dial: a touch straight above its centre is 134 BPM
		UICamera.Click(ShellTests.At("Metronome/Play"));
		Input.PressTouch(new Vector2(320, 511));
		Engine.Step();
		Assert.Equal("134", ShellTests.At("Metronome/Bpm").GetComponent<UILabel>().text);
		Assert.Equal(new[] { 134, 3, 4 }, new[] { PlayerPrefs.GetInt("BPM"), PlayerPrefs.GetInt("Metronome1"), PlayerPrefs.GetInt("Metronome2") });

		// taps 0.75 s apart: 80 BPM
		for (int i = 0; i < 3; i++)
		{
			UICamera.Click(ShellTests.At("Metronome/Tap"));
			// Three taps 0.75 s apart give a beat of 60 / 0.75 = 80 BPM.
			Engine.Run(0.75f);
		}
		Assert.Equal("80", ShellTests.At("Metronome/Bpm").GetComponent<UILabel>().text);
		TestEngine.Assert.NoErrors();
	}
}
