/*
 * Runs the songs screen and the play-along on the songs folder named by UNITY_WWW_ROOT, with a WAV
 * file named by UNITY_MICROPHONE as the microphone. OpenSongs gives each test a fresh engine and
 * opens the songs tab. FirstSongPlayed writes a recording of the first song's notes, or of
 * silence, and StartFirstSong opens slot 0. Gameplay is then advanced with
 * PlayAlongTests.RunInRealTime. The microphone variable, network reachability and device model are
 * static and outlive a fresh engine, so each test that changes one puts it back in a finally
 * block, and later tests do not inherit it.
 */
using System;
using System.IO;
using System.Linq;
using LanleTor;
using UnityEngine;
using Xunit;

// The songs screen from the song server; a song played along to its end screen; the device's latencies
public class SongsTests
{
	/// <summary>
	/// Prefix for paths under the gameplay object, passed to ShellTests.At and Label.
	/// </summary>
	const string Song = "GamePlay/";

	static string Label(string path) { return ShellTests.At(path).GetComponent<UILabel>().text; }

	// The app on its first run, the songs tab opened over the intro: the tuner has not started the microphone,
	// so the microphone starts with the song. micWav: the microphone's recording, or none.
	internal static void OpenSongs(string micWav = null)
	{
		TestEngine.Fresh();
		// Clears microphone processing left by an earlier test, so the song starts it again with
		// this test's recording.
		ExerciseAPI.uninitializeMicAudioProcessing();
		PlayAlongTests.pacedFrames = 0;
		// A null value removes the variable, and the app then has no recording to hear.
		Environment.SetEnvironmentVariable("UNITY_MICROPHONE", micWav);
		ShellTests.StartApp();
		UICamera.Click(ShellTests.At("MainMenu/SkillTest"));
		// The SkillTest entry opens the songs screen; one second lets the song list arrive.
		Engine.Run(1f);
	}

	// A microphone recording that plays the first song's notes on its beats (the open strings, from its second bar).
	static string FirstSongPlayed(bool played)
	{
		// MIDI numbers of the six open strings, low E up to high E and back down: 40 is E2, 64 is
		// E4.
		int[] notes = { 40, 45, 50, 55, 59, 64, 59, 55, 50, 45, 40, 45 };
		// Ten seconds of mono samples at 44100 Hz, all zero, so the unplayed recording is silence.
		var samples = new float[44100 * 10];
		if (played)
		{
			// Note k is plucked 2.07 + 0.5·k seconds in. The first falls at 2.07 s and the twelfth
			// at 2.07 + 5.5 = 7.57 s.
			for (int k = 0; k < notes.Length; k++) PlayAlongTests.Pluck(samples, 44100, notes[k], 2.07 + 0.5 * k);
		}
		// A new GUID for each file keeps tests from overwriting each other's recordings.
		string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		Wav.Write(wav, samples, 44100, 1);
		return wav;
	}

	internal static void StartFirstSong()
	{
		UICamera.Click(ShellTests.At("Songs/Song0"));
		// Gameplay needs real time, not only engine steps, to load and start the song.
		PlayAlongTests.RunInRealTime(0.5f);
		Assert.True(ShellTests.At(Song + "Main").activeSelf);
	}

	[Fact]
	public void TheSongListFromTheServerFillsTheSlotsWithTitlesLevelsAndTheStarsKept()
	{
		OpenSongs();
		// Switching the screen off and on makes it fill the slots again, reading these stored
		// values. For example, song_first-frets = 2 lights stars 0 and 1 of Song1 and leaves star
		// 2 dark.
		PlayerPrefs.SetInt("song_first-frets", 2);
		PlayerPrefs.SetInt("skill_skill-test", 2);
		ShellTests.At("Songs").SetActive(false);
		ShellTests.At("Songs").SetActive(true);
		Assert.Equal(new[] { "Open Strings", "First Frets", "Two Chords" }, Enumerable.Range(0, 3).Select(i => Label("Songs/Song" + i + "/Title")));
		Assert.Equal(new[] { "1", "3", "6" }, Enumerable.Range(0, 3).Select(i => Label("Songs/Song" + i + "/Level")));
		Assert.Equal(new[] { "Beginner", "Beginner", "Intermediate" }, Enumerable.Range(0, 3).Select(i => Label("Songs/Song" + i + "/LevelText")));
		Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(k => ShellTests.At("Songs/Song1/Stars/" + k).activeSelf));
		// Song0 has no stored score, so none of its stars show.
		Assert.False(ShellTests.At("Songs/Song0/Stars/0").activeSelf);
		Assert.Equal("2", Label("Songs/SkillTest/LevelText"));
		Assert.False(ShellTests.At("Songs/Song0/Loading").activeSelf);
		TestEngine.Assert.NoErrors();

		// no song list on the server: the slots keep loading and a song cannot be opened; off line, the warning
		string empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(empty);
		OpenSongs();
		// The empty folder is set after OpenSongs, because Fresh points the variable back at the
		// songs folder.
		Environment.SetEnvironmentVariable("UNITY_WWW_ROOT", empty);
		SongDataManager.Instance.RefreshSongListFromServer();
		ShellTests.At("Songs").SetActive(false);
		UICamera.Click(ShellTests.At("MainMenu/SkillTest"));
		Engine.Run(1f);
		UICamera.Click(ShellTests.At("Songs/Song0"));
		Engine.Run(1f);
		Assert.Empty(SongDataManager.Instance.SyllabusSongs);
		// With no list, clicking Song0 leaves the songs screen open.
		Assert.True(ShellTests.At("Songs").activeSelf);
		TestEngine.Assert.NoErrors();
		// an answer that is not a list: the refresh ends, so a later one can run
		Directory.CreateDirectory(Path.Combine(empty, "songs.example", "GuitarTunaTestSongs"));
		// An object with an empty songs array, not a bare list. The refresh flag must still clear,
		// or no later refresh could begin.
		File.WriteAllText(Path.Combine(empty, "songs.example", "GuitarTunaTestSongs", "SongList.json"), "{\"songs\": []}");
		SongDataManager.Instance.RefreshSongListFromServer();
		Engine.Run(1f);
		Assert.False(SongDataManager.Instance.RefreshingSongsFromServer);
		TestEngine.Assert.NoErrors();
		Application.internetReachability = NetworkReachability.NotReachable;
		try
		{
			OpenSongs();
			Assert.Contains("You are offline", GameObject.Find("Warning(Clone)").transform.Find("Title").GetComponent<UILabel>().text);
			UICamera.Click(GameObject.Find("Warning(Clone)").transform.Find("Button").gameObject);
			Assert.False(WarningPopUp.warningActive);
		}
		finally { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
	}

	[Fact]
	public void ASongPlayedRightReachesTheEndScreenWithItsStarsAndTheBestIsSaved()
	{
		OpenSongs(FirstSongPlayed(true));
		try
		{
			StartFirstSong();
			Assert.Equal("Open Strings", Label(Song + "Loading/Title"));
			// 8.5 seconds cover the last pluck at 7.57 s, so the song reaches its end screen.
			PlayAlongTests.RunInRealTime(8.5f);
			Assert.True(ShellTests.At(Song + "EndScreen").activeSelf);
			// The end screen's figures take time to fill in before they are read.
			Engine.Run(1.5f);
			Assert.Equal("100%", Label(Song + "EndScreen/Songs/Percent"));
			Assert.All(Enumerable.Range(0, 3), k => Assert.True(ShellTests.At(Song + "EndScreen/Songs/Stars/" + k).activeSelf));
			Assert.Equal(150, ShellTests.At(Song + "EndScreen/Songs/Timing/2").GetComponent<UISprite>().height);
			// A fully right play stores 4 for the song, though the end screen has three star
			// objects.
			Assert.Equal(4, PlayerPrefs.GetInt("song_open-strings"));
			Assert.Equal(ScoreCalculator.MaxLives, ScoringHandler.Instance.scoreCalculator.Lives);

			var controller = MainGameplayController.Instance;
			SongData openStrings = controller.LoadedSongData;
			UICamera.Click(ShellTests.At(Song + "EndScreen/Back"));
			Engine.Step();
			Assert.True(ShellTests.At("Songs").activeSelf);
			// Back to the list, Song0's third star is lit from the score just saved.
			Assert.True(ShellTests.At("Songs/Song0/Stars/2").activeSelf);
			TestEngine.Assert.NoErrors();

			// the chorus alone loaded and played right: every event of it, every star
			controller.SetSongData(openStrings, new[] { 1 });
			int chorus = controller.LoadedSongData.TimeSections[1].GetExerciseEventsCount();
			// The record counts every chorus event in the middle of its five slots, and none in
			// the others.
			ScoringHandler.Instance.CurrentSongRecords.Add(new SongPartRecord("open-strings", 1, 100, chorus, DateTime.UtcNow, true, new[] { 0, 0, chorus, 0, 0 }));
			Assert.Equal(1f, ScoringHandler.Instance.GetAccuracyPercentOnFinishedSong());
			Assert.Equal(4, ScoringHandler.Instance.GetStarCountOnFinishedSong());
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void TheEndScreensVoiceStoppedWhileItWaitsStaysSilent()
	{
		TestEngine.Fresh();
		VoicePlayer.index = 0;
		// The voice player's static fields are set before its scene loads, so it starts waiting
		// half a second.
		VoicePlayer.wait = 0.5f;
		Application.LoadLevelAdditiveAsync("VoiceStuff");
		Engine.Step();
		// Turned off after the first frame, during the wait. After 0.8 s the player must have
		// removed itself without speaking.
		VoicePlayer.isVoice = false;
		Engine.Run(0.8f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<VoicePlayer>());
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void SilenceLosesTheLivesAndEndsTheSongEarly()
	{
		OpenSongs(FirstSongPlayed(false));
		try
		{
			StartFirstSong();
			int lives = ScoringHandler.Instance.scoreCalculator.Lives;
			PlayAlongTests.RunInRealTime(3f);
			Assert.True(ScoringHandler.Instance.scoreCalculator.Lives < lives);
			// Heart 9 fades as the first life goes.
			Assert.True(ShellTests.At(Song + "Main/Hearts/9").GetComponent<UIWidget>().alpha < 0.1f);
			PlayAlongTests.RunInRealTime(3f);
			Assert.Equal(0, ScoringHandler.Instance.scoreCalculator.Lives);
			Assert.True(ShellTests.At(Song + "EndScreen").activeSelf);
			// The next event index is still valid, so the song ended with events left to play.
			Assert.True(ExerciseAPI.getSong().getNextExerciseEventIndex() >= 0);
			Assert.False(ShellTests.At(Song + "EndScreen/Songs/Stars/0").activeSelf);
			// A failed song stores 0 and lights no star.
			Assert.Equal(0, PlayerPrefs.GetInt("song_open-strings"));
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void PauseRestartAndQuitDoWhatTheirButtonsSayAndTheNextSongShowsItsNotesOnly()
	{
		OpenSongs(FirstSongPlayed(true));
		try
		{
			StartFirstSong();
			PlayAlongTests.RunInRealTime(1.5f);
			UICamera.Click(ShellTests.At(Song + "Main/Pause"));
			// Gameplay is advanced in real time here as well. The position read next is the frozen
			// one.
			PlayAlongTests.RunInRealTime(0.5f);
			Assert.True(ShellTests.At(Song + "PauseMenu").activeSelf);
			Assert.False(MainGameplayController.Instance.IsPlaying());
			float pausedAt = ExerciseAPI.getExerciseAudioTrack().CurrentSongPositionSec();

			UICamera.Click(ShellTests.At(Song + "PauseMenu/Continue"));
			PlayAlongTests.RunInRealTime(0.5f);
			Assert.False(ShellTests.At(Song + "PauseMenu").activeSelf);
			// Half a second after Continue, the track must have moved past 0.3 s beyond the paused
			// position, which shows its clock runs again.
			Assert.True(ExerciseAPI.getExerciseAudioTrack().CurrentSongPositionSec() > pausedAt + 0.3f);

			UICamera.Click(ShellTests.At(Song + "Main/Pause"));
			UICamera.Click(ShellTests.At(Song + "PauseMenu/Restart"));
			PlayAlongTests.RunInRealTime(0.5f);
			Assert.True(MainGameplayController.Instance.IsPlaying());
			// Half a second after Restart, the position must fall between 0.2 and 0.6 s, so the
			// track started again from zero.
			Assert.InRange(ExerciseAPI.getExerciseAudioTrack().CurrentSongPositionSec(), 0.2f, 0.6f);

			UICamera.Click(ShellTests.At(Song + "Main/Pause"));
			UICamera.Click(ShellTests.At(Song + "PauseMenu/Quit"));
			Engine.Step();
			Assert.Equal(GUIChooser.ToolType.Songs, GUIChooser.Instance.GetPressedTool());
			Assert.True(ShellTests.At("Songs").activeSelf);
			Assert.False(ShellTests.At("GamePlay").activeSelf);
			Assert.False(MainGameplayController.Instance.InMainGamePlay);

			// the next song's highway holds its own notes only
			UICamera.Click(ShellTests.At("Songs/Song1"));
			PlayAlongTests.RunInRealTime(1f);
			Assert.Equal("First Frets", Label(Song + "Loading/Title"));
			// First Frets has 12 track events, the same number as the first song's twelve notes.
			Assert.Equal(12, ExerciseAPI.getSong().getNumberOfTrackEvents());
			var frets = GameObject.Find("World/TabBlocks/Blocks").transform.Cast<Transform>().Select(b => b.Find("Note(Clone)/FretLabel").GetComponent<TextMesh>().text);
			// First Frets fingers frets 2 and 3; Open Strings' blocks (fret 0) are gone
			Assert.NotEmpty(frets);
			// Open Strings' blocks all carry fret 0, so a "0" here would mean the earlier song's
			// blocks stayed on the highway.
			Assert.DoesNotContain("0", frets);
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void TheDevicesLatenciesFromTheServerReachTheSongClockAndTheEvaluator()
	{
		// A model the server lists gets its own input latency and playback-to-mic delay. An
		// unknown model gets 0.05 s and 0 s. Values are compared to three decimal places.
		foreach (var (device, inputLatency, playbackToMicDelay) in new[] { ("iPhone8,1", 0.08, 0.12f), ("an unknown device", 0.05, 0f) })
		{
			SystemInfo.deviceModel = device;
			try
			{
				OpenSongs();
				StartFirstSong();
				Assert.Equal(inputLatency, ExerciseAPI.getExerciseAudioTrack().audioInputLatencySeconds, 3);
				Assert.Equal(playbackToMicDelay, ExerciseAPI.getSong().getMainEvaluator().defaultPlaybackToMicDelaySec, 3);
				TestEngine.Assert.NoErrors();
			}
			finally { SystemInfo.deviceModel = "iPhone7,2"; }
		}
	}
}
