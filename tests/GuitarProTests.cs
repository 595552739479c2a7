/*
 * Parses files written by GpTestFile and checks what the reader and its tools derive from them.
 * That covers rolled-out repeats and measure start times in seconds, sync points after a mid-bar
 * tempo change, beat lengths in quarter notes, note effects, sections from markers and lyrics. It
 * also covers errors on bad input and the count-in and backing notes a GuitarProFilePlayer sounds.
 * Song builds the three-bar file most tests use, in either format version.
 */
using System;
using System.IO;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using Xunit;

// Guitar Pro files, their timing grid and sections
public class GuitarProTests
{
	/// <summary>
	/// A quarter note, fret 2 on string 2, with no tuplet, tempo change or effects.
	/// </summary>
	static readonly (int, bool, int, int, (int, int, bool, int)[]) Quarter = (0, false, 0, 0, new[] { (2, 2, false, 0) });

	// 4/4 at 120: [Intro |: bar 0 | bar 1 (tempo 60) :| played twice ] 3/4 Verse: dotted eighth, sixteenth, a triplet, a rest
	static GpTestFile Song(int major)
	{
		var song = new GpTestFile { Major = major, Lyrics = "la la" };
		var bar0 = new GpTestFile.Bar { Numerator = 4, Denominator = 4, RepeatOpen = true, Marker = "Intro" };
		for (int i = 0; i < 4; i++) bar0.Beats.Add(Quarter);
		var bar1 = new GpTestFile.Bar { RepeatClose = 1 };
		// Frets 3 and 2 on strings 0 and 1, the second a hammer-on, with tempo 60 from this beat
		// on.
		bar1.Beats.Add((0, false, 0, 60, new[] { (0, 3, false, 0), (1, 2, true, 0) }));
		for (int i = 0; i < 3; i++) bar1.Beats.Add(Quarter);
		var bar2 = new GpTestFile.Bar { Numerator = 3, Denominator = 4, Marker = "Verse" };
		// A dotted eighth with a bend of 100, a sixteenth, three triplet eighths and a quarter
		// rest: 0.75 + 0.25 + 1 + 1 = 3 beats, a full 3/4 bar.
		bar2.Beats.Add((1, true, 0, 0, new[] { (3, 7, false, 100) }));
		bar2.Beats.Add((2, false, 0, 0, new[] { (3, 9, false, 0) }));
		for (int i = 0; i < 3; i++) bar2.Beats.Add((1, false, 3, 0, new[] { (4, 5, false, 0) }));
		bar2.Beats.Add((0, false, 0, 0, new (int, int, bool, int)[0]));
		song.Bars.AddRange(new[] { bar0, bar1, bar2 });
		return song;
	}

	[Theory]
	[InlineData(5)]
	[InlineData(3)]
	public void TheTimeGridFollowsTempoSignatureAndTheRolledOutRepeat(int major)
	{
		var file = GpFactory.CreateFile(Song(major).Build());
		var grid = new GuitarProTimeGrid();
		grid.CreateTimeGridFromGuitarProFile(file);
		// The repeat plays bars 0 and 1 twice before bar 2.
		Assert.Equal(new[] { 0, 1, 0, 1, 2 }, grid.RolledOutMeasureIds);
		// Bar 0 lasts 4 beats at 120 BPM, which is 2 s. From bar 1 the tempo is 60, so bar 1 and
		// the repeated bars 0 and 1 last 4 s each: 2, 6, 10, 14.
		Assert.Equal(new[] { 0f, 2f, 6f, 10f, 14f }, grid.MeasureStartTimes);
		// The tuning comes back from low to high, the reverse of the order written.
		Assert.Equal(new sbyte[] { 40, 45, 50, 55, 59, 64 }, GuitarProFileTool.GetTuningNotes(file.Body.Tracks[0]));

		var beats = file.Body.MeasureTrackPairs[2].Beats;
		Assert.Equal(new[] { 0.75f, 0.25f, 1 / 3f, 1 / 3f, 1 / 3f, 1f }, beats.Select(GuitarProFileTool.BeatDurationTo4thNotes));
		Assert.True(beats[5].RestBit);
		Assert.Equal(100, beats[0].Notes[0].Effects.Bend.Value);
		var chord = file.Body.MeasureTrackPairs[1].Beats[0].Notes;
		Assert.Equal(new[] { (0, 3), (1, 2) }, chord.Select(n => (n.StringIndex, n.FretNumber)).OrderBy(n => n.Item1));
		Assert.True(chord.Single(n => n.StringIndex == 1).Effects.HammerOnPullOff);
	}

	[Fact]
	public void AfterATempoChangeMidBarLaterTimesFallInTheirOwnBarAndBeat()
	{
		// 4/4 at 120, 60 from the third beat: that beat is a sync point at 1 s; 3.5 s is half a beat into the second bar
		var song = new GpTestFile();
		var bar = new GpTestFile.Bar { Numerator = 4, Denominator = 4, Beats = { Quarter, Quarter, (0, false, 0, 60, new[] { (2, 2, false, 0) }), Quarter } };
		song.Bars.AddRange(new[] { bar, new GpTestFile.Bar { Beats = { Quarter, Quarter, Quarter, Quarter } } });
		var grid = new GuitarProTimeGrid();
		grid.CreateTimeGridFromGuitarProFile(GpFactory.CreateFile(song.Build()));
		var syncPoint = grid.GetCurrentSyncPointAtAudioTime(3.5f);
		// Beat 2 of the first bar starts at 1 s, after two half-second beats. 3.5 s is 2.5 s
		// later, which is 2.5 beats at 60 BPM, so beat 4.5 of the song, half a beat into bar 1.
		Assert.Equal((0, 2f, 1f), (syncPoint.rolledOutMeasureIndex, syncPoint.beat, syncPoint.audioTimeSeconds));
		float beatTime = GuitarProTimeGrid.Get4thNoteBeatPositionAtTime(3.5f, syncPoint);
		Assert.Equal(1, GuitarProTimeGrid.GetRolledOutMeasureIndexAtBeatTime(beatTime, syncPoint));
		Assert.Equal(0.5f, GuitarProTimeGrid.GetBeatsFromMeasureStart(beatTime, syncPoint), 3);
	}

	[Fact]
	public void SectionsFollowTheMarkersAndLyricsAreRead()
	{
		var file = GpFactory.CreateFile(Song(5).Build());
		var sections = GuitarProTimeSection.GetSections(file);
		// Each pass of the repeat gets its own Intro section, over rolled-out bars 0-1 and 2-3;
		// Verse is bar 4.
		Assert.Equal(new[] { ("Intro", 0, 1), ("Intro", 2, 3), ("Verse", 4, 4) }, sections.Select(s => (s.SectionId, s.FirstMeasureIndex, s.LastMeasureIndex)));
		Assert.Equal("la la", file.Header.Lyrics.Lines[0]);
		Assert.Equal(1, file.Header.Lyrics.TrackNumber);

		// a song without markers is one section
		var plain = Song(5);
		plain.Bars.ForEach(b => b.Marker = null);
		// Without markers the one section covers all five rolled-out bars.
		Assert.Equal(("Full song", 0, 4), GuitarProTimeSection.GetSections(GpFactory.CreateFile(plain.Build())).Select(s => (s.SectionId, s.FirstMeasureIndex, s.LastMeasureIndex)).Single());
	}

	[Fact]
	public void AFileThatIsNotGuitarProIsRefused()
	{
		// The first byte is a length of 5, followed by text that is no version header.
		var error = Assert.Throws<InvalidDataException>(() => GpFactory.CreateFile(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("\x05hello, this is not a tab file at all"))));
		Assert.Contains("not a Guitar Pro file", error.Message);
		// The first 200 bytes of a valid file: a readable start that is cut off partway.
		var cut = new MemoryStream(((MemoryStream)Song(5).Build()).ToArray().Take(200).ToArray());
		Assert.Contains("ends too early", Assert.Throws<InvalidDataException>(() => GpFactory.CreateFile(cut)).Message);
	}

	/// <summary>
	/// Maps each sample clip's name to the MIDI note it plays at pitch 1. A source at pitch p
	/// sounds 12 * log2(p) semitones off, so 43 from the E2 clip is a pitch of 2^(3/12), about
	/// 1.19.
	/// </summary>
	static readonly System.Collections.Generic.Dictionary<string, int> SampleNotes = new() { ["E2"] = 40, ["A2"] = 45, ["D3"] = 50, ["G3"] = 55, ["B3"] = 59, ["E4"] = 64, ["Accent"] = 76, ["Click"] = 77 };

	[Fact]
	public void BackingNotesAndTheCountInPlayAtTheirTimes()
	{
		TestEngine.Fresh();
		new UnityEngine.GameObject("Runner").AddComponent<CoroutineRunner>();
		var player = new UnityEngine.GameObject("Song").AddComponent<GuitarProFilePlayer>();
		UnityEngine.Engine.Run(0.1f);
		var song = Song(5);
		// Two tracks with the same beats.
		song.Tracks = 2;
		player.LoadGuitarProFile(GpFactory.CreateFile(song.Build()), 0);
		var synth = BackgroundTrackSynthesizer.GetInstance();
		synth.GetMetronomeTrackSynthesizer().SetDoPlay(true);

		// the song clock from the count-in bar to the second bar's first beat (G2 and B2 at 2 s)
		var played = new System.Collections.Generic.List<(double at, float midi)>();
		var sounding = new System.Collections.Generic.HashSet<UnityEngine.AudioSource>();
		// A 4/4 bar at 120 BPM is 2 s, so this 60 fps clock starts just over a bar before the song
		// and runs to just past 2 s.
		for (double t = -2.05; t < 2.1; t += 1 / 60.0)
		{
			player.SetPlaybackTimeSeconds((float)t);
			UnityEngine.Engine.Step();
			foreach (var source in synth.GetComponentsInChildren<UnityEngine.AudioSource>())
				if (source.isPlaying && sounding.Add(source))
					played.Add((t, (float)Math.Round(SampleNotes[source.clip.name] + 12 * Math.Log(source.pitch, 2))));
				else if (!source.isPlaying) sounding.Remove(source);
		}
		// a sound counts from when it is scheduled, a little ahead of its time
		Assert.Equal(new float[] { 76, 77, 77, 77 }, played.Where(p => p.at < -0.25).Select(p => p.midi));
		// At 2 s bar 1 begins with fret 3 on the low E (40 + 3 = 43) and fret 2 on the A string
		// (45 + 2 = 47), along with the metronome's accent for the bar.
		Assert.Equal(new float[] { 43, 47, 76 }, played.Where(p => p.at > 1.75).Select(p => p.midi).OrderBy(m => m));
		TestEngine.Assert.NoErrors();
	}
}
