/*
 * Runs the games through the app's own screens. Each test resets the engine, starts the app, opens
 * the games menu, clicks pack and level buttons and advances engine time, then reads labels and
 * active objects. Microphone input comes from a WAV file named in the UNITY_MICROPHONE variable;
 * the tests write that file with synthetic tones and clear the variable in a finally block.
 * Scores, best scores and the session count live in PlayerPrefs. One test drives a
 * GuitarSignalProcessor directly with a stub signal to check which chord it hears.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Chord games; the custom game
public class GamesTests
{
	/// <summary>
	/// Path of the game panel, under which each game's diagram, buttons and score panel sit.
	/// </summary>
	const string Game = "Games/Root/Diagrams/Game/";

	// firstRun: the games are opened over the intro, before the tuner has listened.
	static Diagrams StartGames(string micWav = null, bool firstRun = false)
	{
		// Starts from a fresh engine with microphone processing undone, before the microphone file
		// is named and the app is started.
		TestEngine.Fresh();
		LanleTor.ExerciseAPI.uninitializeMicAudioProcessing();
		Environment.SetEnvironmentVariable("UNITY_MICROPHONE", micWav);
		// A session count of 0 marks the first run, and 5 marks a returning player.
		PlayerPrefs.SetInt("sessionCount", firstRun ? 0 : 5);
		ShellTests.StartApp();
		UICamera.Click(ShellTests.At("MainMenu/Games"));
		// One frame lets the menu click take effect before the Diagrams component is looked up.
		Engine.Step();
		return ShellTests.At("Games/Root/Diagrams").GetComponent<Diagrams>();
	}

	static void StartLevel(int gameType, int level)
	{
		UICamera.Click(ShellTests.At("Games/PackScreen/Packs/Types/" + gameType));
		UICamera.Click(ShellTests.At("Games/PackScreen/Packs/Levels/" + level));
		// Two seconds of engine time let the level open before the test reads its screen.
		Engine.Run(2f);
	}

	static string Label(string path) { return ShellTests.At(path).GetComponent<UILabel>().text; }

	// The chord of pack 0 that game 1's diagram shows (its x/o marks and dot heights).
	static string ShownChord(Diagrams diagrams)
	{
		var board = ShellTests.At(Game + "Diagram1/Board").transform;
		int[] frets = Enumerable.Range(0, 6).Select(i =>
		{
			string top = board.Find("Top/" + i).GetComponent<UILabel>().text;
			// An x mark is a muted string (-1) and an o an open one (0). Otherwise the fret comes
			// from the dot height, one fret per 170 units down from 265: a dot at y 95 gives 1 +
			// (265 - 95) / 170 = 2.
			return top == "x" ? -1 : top == "o" ? 0 : 1 + Mathf.RoundToInt((265 - board.Find("Dots/" + i).localPosition.y) / 170);
		}).ToArray();
		// Takes the first of pack 0's chords 1 to 4 whose strings match, so two chords with the
		// same frets would both resolve to the first.
		return Enumerable.Range(1, 4).Select(c => diagrams.GetChord(0, c)).First(c => c.strings.SequenceEqual(frets)).name;
	}

	static void Answer(Diagrams diagrams, bool right)
	{
		string shown = ShownChord(diagrams);
		// Takes the first active button whose label is the shown chord for a right answer, or is
		// not the shown chord for a wrong one.
		var button = Enumerable.Range(0, 4).Select(i => ShellTests.At(Game + "Buttons/" + i))
			.First(b => b.activeSelf && (Label(Game + "Buttons/" + b.name + "/Label") == shown) == right);
		UICamera.Click(button);
	}

	[Fact]
	public void Game1RoundsScoreCostAndAddTimeAndTheEndShowsTheWinScreen()
	{
		var diagrams = StartGames();
		StartLevel(1, 0);
		// The level first presents its chords one at a time, and each click on the panel moves to
		// the next: G, then D.
		Assert.Equal("G", Label("Games/Root/Present/Title"));
		UICamera.Click(ShellTests.At("Games/Root/Present"));
		Assert.Equal("D", Label("Games/Root/Present/Title"));
		UICamera.Click(ShellTests.At("Games/Root/Present"));
		Engine.Run(0.5f);

		// A right answer scores a point and sounds the synthesizer.
		Answer(diagrams, true);
		Assert.Equal("1", Label(Game + "UpPanel/Score"));
		Assert.Contains(GameObject.Find("Synthesizer").GetComponentsInChildren<AudioSource>(), s => s.isPlaying);
		Engine.Run(0.5f);
		int time = int.Parse(Label(Game + "UpPanel/Time"));
		// A wrong answer takes a second off the clock and leaves the score alone.
		Answer(diagrams, false);
		Assert.Equal(time - 1, int.Parse(Label(Game + "UpPanel/Time")));
		Assert.Equal("1", Label(Game + "UpPanel/Score"));

		for (int i = 0; i < 3; i++)
		{
			time = int.Parse(Label(Game + "UpPanel/Time"));
			Answer(diagrams, true);
			Engine.Run(2f);
		}
		Assert.Equal("4", Label(Game + "UpPanel/Score"));
		// After the last right answer and 2 s of play, the clock is 2 to 5 seconds above its value
		// before that answer. So a right answer adds more time than the 2 s that passed.
		Assert.InRange(int.Parse(Label(Game + "UpPanel/Time")), time + 2, time + 5);

		// the streak brings the next chord of the pack to learn
		Assert.True(ShellTests.At("Games/Root/Present").activeSelf);
		UICamera.Click(ShellTests.At("Games/Root/Present"));
		// 75 s of play runs the clock out, which opens the win screen with the score.
		Engine.Run(75f);
		Assert.True(ShellTests.At("Games/Root/Win").activeSelf);
		Assert.Equal("4", Label("Games/Root/Win/Score"));
		// The best score is kept in PlayerPrefs under a key for this level and game.
		Assert.Equal(4, PlayerPrefs.GetInt("High_Score_0_0_game_1"));
		// Each star is an object under the win screen, and as many must be active as HowManyStars
		// gives for game 1 and a score of 4.
		Assert.Equal(HighScore.HowManyStars(1, 4), Enumerable.Range(0, 5).Count(i => ShellTests.At("Games/Root/Win/Stars/" + i).activeSelf));
		TestEngine.Assert.NoErrors();
	}

	// the custom game's win screen (level 100) keeps no best score: the level won before it does not decide the banner
	[Fact]
	public void TheCustomGamesWinScreenIsNotComparedWithTheLevelWonBefore()
	{
		StartGames();
		// A best of 9 for level 0 is above the score of 3 shown below. So the banner stays hidden
		// for level 0 but shows for level 100.
		PlayerPrefs.SetInt("High_Score_0_0_game_1", 9);
		var win = ShellTests.At("Games/Root/Win").GetComponent<WinUI>();
		Games.gameType = 1;
		foreach (int level in new[] { 0, 100 })
		{
			Games.levelNumber = level;
			win.Show(3);
			Engine.Run(3f);
			Assert.Equal(level == 100, ShellTests.At("Games/Root/Win/HighScore").activeSelf);
		}
	}

	[Fact]
	public void ALockedPackOpensTheStore()
	{
		StartGames();
		// Level 6 of game 1 is locked: opening it switches to the shop tool and hides the games
		// screen.
		StartLevel(1, 6);
		Assert.Equal(GUIChooser.ToolType.Shop, GUIChooser.Instance.GetPressedTool());
		Assert.False(ShellTests.At("Games").activeSelf);
	}

	[Fact]
	public void Game4HearsThePresentedChordFromTheMicrophone()
	{
		// D major as the diagram has it: D3 A3 D4 F#4
		string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		// MIDI note numbers; each becomes 440 * 2^((n - 69) / 12) Hz, so 69 is 440 Hz and 57 is
		// 220 Hz.
		int[] notes = { 50, 57, 62, 66 };
		// Twelve seconds at 44100 samples per second of four sines at 0.12 each, so the sum never
		// passes 0.48 in either direction.
		var chord = Enumerable.Range(0, 44100 * 12).Select(i => (float)notes.Sum(n => 0.12 * Math.Sin(2 * Math.PI * 440 * Math.Pow(2, (n - 69) / 12.0) * i / 44100))).ToArray();
		Wav.Write(wav, chord, 44100, 1);
		try
		{
			StartGames(wav, true);
			StartLevel(4, 0);
			Assert.Equal("Play the chord on your guitar", Label("Games/Root/Counter/Text"));
			UICamera.Click(ShellTests.At("Games/Root/Counter"));
			// Half a second after the counter is dismissed the diagram shows D. Within another 0.6
			// s the D from the microphone scores a point.
			Engine.Run(0.5f);
			Assert.Equal("D", Label(Game + "Diagram4/Name"));
			Engine.Run(0.6f);
			Assert.Equal("1", Label(Game + "UpPanel/Score"));
			// the next chord is another one: hearing D again for it is wrong and costs a second
			Assert.NotEqual("D", Label(Game + "Diagram4/Name"));
			int time = int.Parse(Label(Game + "UpPanel/Time"));
			Engine.Run(0.5f);
			Assert.Equal("1", Label(Game + "UpPanel/Score"));
			Assert.True(int.Parse(Label(Game + "UpPanel/Time")) < time);
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void TheCustomGameTakesSixChordsFromOpenPacksAndUnlimitedTimeNeverEnds()
	{
		StartGames();
		const string Custom = "Games/PackScreen/Custom/";
		// Chords are named pack/chord. Six from packs 0 and 1 fill the custom pack, so a seventh
		// brings the warning.
		foreach (var chord in new[] { "0/1", "0/2", "0/3", "0/4", "1/1", "1/2" })
			UICamera.Click(ShellTests.At(Custom + chord));
		UICamera.Click(ShellTests.At(Custom + "1/3"));
		Assert.Equal("Choose at most 6 chords", Label("Warnings/Warning(Clone)/Text"));
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));

		// The finally block below clears TimeScript.unlimited, a static that outlives the test,
		// whatever the assertions do.
		UICamera.Click(ShellTests.At(Custom + "Unlimited"));
		try
		{
			UICamera.Click(ShellTests.At(Custom + "Game1"));
			Engine.Run(2f);
			// The custom game plays as level 100.
			Assert.Equal(100, Games.levelNumber);
			Assert.Equal("Custom pack", Label("Games/Root/Ready/Pack"));
			Assert.Equal("G", Label("Games/Root/Present/Title"));
			UICamera.Click(ShellTests.At("Games/Root/Present"));
			Assert.Equal("D", Label("Games/Root/Present/Title"));
			UICamera.Click(ShellTests.At("Games/Root/Present"));
			// 90 s is past the 75 s that ended the timed game in the first test, yet no end screen
			// appears.
			Engine.Run(90f);
			Assert.False(ShellTests.At("Games/Root/TimesUp").activeSelf);
			Assert.False(ShellTests.At("Games/Root/Win").activeSelf);
			Assert.True(ShellTests.At(Game + "Diagram1").activeSelf);
		}
		finally { TimeScript.unlimited = false; }

		// a chord of a locked pack sends to the store
		UICamera.Click(ShellTests.At(Custom + "6/1"));
		Assert.Equal(GUIChooser.ToolType.Shop, GUIChooser.Instance.GetPressedTool());
		TestEngine.Assert.NoErrors();
	}

	// A strum of the chord as its diagram has it: every string a decaying tone with a quieter octave.
	static float[] Strum(Diagrams.Chords chord, double seconds)
	{
		// Open-string MIDI notes with the high E at index 0, so here chord strings run from high
		// to low.
		int[] open = { 64, 59, 55, 50, 45, 40 };
		var hz = Enumerable.Range(0, 6).Where(s => chord.strings[s] >= 0)
			.Select(s => 440 * Math.Pow(2, (open[s] + chord.strings[s] + Math.Max(0, chord.fret - 1) - 69) / 12.0)).ToArray();
		return Enumerable.Range(0, (int)(44100 * seconds)).Select(i =>
		{
			double t = i / 44100.0;
			// Each tone fades by e^(-2t), halving in about 0.35 s, with its octave at a quarter of
			// its level. Six strings reach at most 6 * 0.06 * 1.25 = 0.45.
			return (float)(hz.Sum(f => 0.06 * Math.Exp(-2 * t) * (Math.Sin(2 * Math.PI * f * t) + 0.25 * Math.Sin(4 * Math.PI * f * t))));
		}).ToArray();
	}

	class Signal : Diagrams.GuitarSignal
	{
		/// <summary>
		/// Count the processor's Correct and Wrong calls; the test sets presentChord to the chord
		/// it asks for.
		/// </summary>
		public int correct, wrong;
		public Diagrams.Chords presentChord { get; set; }
		public void Correct() { correct++; }
		public void Wrong() { wrong++; }
		public void HighLightString(int str, Color color) { }
	}

	[Fact]
	public void TheListenerHearsEachChordOfPack0AsItselfAndNotAsAnother()
	{
		string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		TestEngine.Fresh();
		var pack = new GameObject("Diagrams").AddComponent<Diagrams>();
		var chords = Enumerable.Range(1, 4).Select(i => pack.GetChord(0, i)).ToList();
		// Each of pack 0's four chords sounds for 2 s, in order.
		Wav.Write(wav, chords.SelectMany(c => Strum(c, 2)).ToArray(), 44100, 1);
		try
		{
			StartGames(wav);
			var listener = new GameObject("Listener").AddComponent<GuitarSignalProcessor>();
			var signal = new Signal();
			listener.Init(signal);
			listener.AddChords(chords);
			for (int k = 0; k < chords.Count; k++)
			{
				// while chord k sounds, another one is asked for, then chord k itself
				signal.presentChord = chords[(k + 1) % chords.Count];
				// The 0.9 s here and the 1.1 s below add up to the 2 s that chord k sounds, so
				// both windows fall inside it.
				Engine.Run(0.9f);
				Assert.Equal(k, signal.correct);
				Assert.True(signal.wrong > 0, chords[k].name + " played while " + signal.presentChord.name + " is asked for is not answered wrong");
				signal.presentChord = chords[k];
				Engine.Run(1.1f);
				Assert.True(k + 1 == signal.correct, chords[k].name + " is not heard as itself");
				// Wrong answers are checked per chord, so the count is reset before the next
				// chord.
				signal.wrong = 0;
			}
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void Game6HearsTheChordsToPlayInTurnAndTheNamesMoveOn()
	{
		string silence = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		// One second of silence, so the game starts with nothing heard.
		Wav.Write(silence, new float[44100], 44100, 1);
		try
		{
			var diagrams = StartGames(silence);
			UICamera.Click(ShellTests.At("Games/PackScreen/Packs/Types/6"));
			UICamera.Click(ShellTests.At("Games/PackScreen/Packs/Levels/0"));
			var pack = Enumerable.Range(1, 4).Select(i => diagrams.GetChord(0, i)).ToList();
			// The five names shown are mapped back to chords of the pack.
			var shown = Enumerable.Range(0, 5).Select(i => pack.First(c => c.name == Label(Game + "Diagram6/" + i + "/Name"))).ToList();
			// the player plays another chord first, then the five shown in turn, a second each
			var played = new[] { pack.First(c => c.name != shown[0].name) }.Concat(shown);
			// After a second of silence each chord sounds for 1 s: first one that is not asked
			// for, then the five shown, in turn.
			Wav.Write(wav, new float[44100].Concat(played.SelectMany(c => Strum(c, 1))).ToArray(), 44100, 1);
			Environment.SetEnvironmentVariable("UNITY_MICROPHONE", wav);
			// Stops the recording of the silent file; the run below expects the new file named
			// above to be heard.
			GameObject.Find("MicSignalProcessor").GetComponent<Drasaren.Microphone.MicSignalFeeder>().StopRecording();
			Engine.Run(2f);
			Assert.Equal("Play the chords as fast as you can", Label("Games/Root/Counter/Text"));
			UICamera.Click(ShellTests.At("Games/Root/Counter"));
			Engine.Run(1.5f);
			Assert.Equal("0", Label(Game + "UpPanel/Score"));
			for (int heard = 1; heard <= 5; heard++)
			{
				// Waits up to 90 frames for each chord's point.
				for (int frame = 0; frame < 90 && Label(Game + "UpPanel/Score") != heard.ToString(); frame++) Engine.Step();
				Assert.Equal(heard.ToString(), Label(Game + "UpPanel/Score"));
				// the labels show the chords still to play: the one played is gone, a new one has come
				var toPlay = diagrams.diagram6thGame.chordList.Select(c => c.name).OrderBy(n => n);
				// Both lists are sorted, so only which names show is compared, not where they
				// show.
				Assert.Equal(toPlay, Enumerable.Range(0, 5).Select(i => Label(Game + "Diagram6/" + i + "/Name")).OrderBy(n => n));
			}
			Engine.Run(1f);
			// The chord played first was not asked for and never scores, so the five shown give 5
			// and no more.
			Assert.Equal("5", Label(Game + "UpPanel/Score"));
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}
}
