/*
 * Builds exercise songs as .ini text from a header string and numbered event sections, loads them
 * into EditorSong through IniHandler, and checks the loaded track. It also checks the beat and bar
 * times fed to a TempoTrack, event round trips, the refusal of malformed values, LilyPond export
 * and merging. Times in the text are ticks, and beatLength 192 makes a beat 192 ticks. Tempo
 * events turn those ticks into the seconds the assertions compare.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

// Exercise definitions in .ini form, the tempo track, LilyPond
public class ExerciseModelTests
{
	/// <summary>
	/// Each event is its own section named by its index, with one key=value pair per line of the
	/// body.
	/// </summary>
	static string Event(int n, string body) { return "[event" + n + "]\n" + body + "\n"; }

	/// <summary>
	/// The tuning lists the open strings from low to high, so LH index 0 is the low E and index 5
	/// the high E. An LH value is that string's fret, and -1 leaves the string unplayed.
	/// </summary>
	const string Song = "[format]\nversionMajor=2\n[song]\nbeatLength=192\nstartTime=0\nendTime=4\ntuning=40,45,50,55,59,64\n";

	// a bar of 3/4 at 120 BPM with a C major chord, then 60 BPM and a G chord; a part marker and a meta event
	static readonly string Exercise = Song
		+ Event(0, "type=4\ntime=0\nnomin=3\ndenomin=4")
		+ Event(1, "type=3\ntime=0\ntempo=120")
		+ Event(2, "type=6\ntime=0\ntext=Verse\ntext_type=0")
		+ Event(3, "type=1\ntime=0\nduration=384\nLH=-1,3,2,0,1,0\nRH=3,3,3,3,3,3\nF=-1,3,2,-1,1,-1")
		+ Event(4, "type=3\ntime=576\ntempo=60")
		+ Event(5, "type=1\ntime=576\nduration=192\nLH=3,2,0,0,0,3\nRH=3,3,3,3,3,3\nF=2,1,-1,-1,-1,3")
		+ Event(6, "type=5\ntime=768\nmessage=7");

	/// <summary>
	/// Fails the calling test at once if loadExisting reports failure, so callers only get songs
	/// that loaded.
	/// </summary>
	static EditorSong Load(string text)
	{
		var ini = new IniHandler();
		ini.loadString(text);
		var song = new EditorSong();
		Assert.True(song.loadExisting(ini));
		return song;
	}

	[Fact]
	public void AnIniExerciseLoadsEventsBeatsAndBarsAndItsEventsSerialiseBack()
	{
		var song = Load(Exercise);
		var track = song.Track();
		Assert.Equal(7, track.Count);
		var chords = track.OfType<ChordEvent>().ToArray();
		Assert.Equal(new sbyte[] { -1, 3, 2, 0, 1, 0 }, chords[0].frets);
		// 384 ticks are two beats at 120 BPM, half a second each, so 1 s. The second chord starts
		// at 576 ticks, three beats or 1.5 s, and lasts one beat at 60 BPM, which is 1 s.
		Assert.Equal(1.0f, chords[0].fduration, 3);
		Assert.Equal(1.5f, chords[1].ftime, 3);
		Assert.Equal(1.0f, chords[1].fduration, 3);
		Assert.Equal(TextEventType.partChange, track.OfType<TextEvent>().Single().type);
		Assert.Equal(7, track.OfType<MetaEvent>().Single().message);

		song.getBeatTimes(out float[] beats, out int[] bars);
		// Three beats half a second apart at 120 BPM, then a second apart at 60 BPM; in 3/4 the
		// second bar starts at beat index 3.
		Assert.Equal(new[] { 0f, 0.5f, 1f, 1.5f, 2.5f, 3.5f }, beats);
		Assert.Equal(new[] { 0, 3 }, bars);
		var tempo = new TempoTrack();
		tempo.SetBeatPositions(beats);
		tempo.SetBarStartIndices(bars);
		// 2 s lies after the second bar's start at 1.5 s. From 1.2 s the bar starts at 0 and 1.5 s
		// are 1.2 and 0.3 away, so 1.5 is nearest.
		Assert.Equal(1, tempo.GetMeasureIndex(2f));
		Assert.Equal(1.5f, tempo.FindNearestAtMeasureStartTime(1.2f));

		// Each event is written to a new section and read back through its own tryParse; the copy
		// must hold the same data and time.
		foreach (var e in track)
		{
			var section = new IniHandler.Section("event");
			e.serialize(section);
			var back = e.tryParse(section);
			Assert.True(back.DoesHaveSameData(e), e.ToString());
			Assert.Equal(e.time, back.time);
		}
	}

	[Fact]
	public void AMalformedValueIsRefused()
	{
		// Trailing characters give a FormatException, and 200 lies past the sbyte maximum of 127.
		Assert.Throws<FormatException>(() => ValueParser.ParseInt("12a"));
		Assert.Throws<OverflowException>(() => ValueParser.ParseSbyte("200"));
		var ini = new IniHandler();
		// A non-numeric time makes loading return false instead of throwing.
		ini.loadString(Song + Event(0, "type=1\ntime=x\nduration=192\nLH=0,0,0,0,0,0\nRH=3,3,3,3,3,3\nF=-1,-1,-1,-1,-1,-1"));
		UnityEngine.Debug.Verbose = false;
		Assert.False(new EditorSong().loadExisting(ini));
	}

	[Fact]
	public void LilypondOfACMajorScaleInQuarters()
	{
		// C4 D4 E4 F4 G4 A4 B4 C5 on the B and high E strings
		int[][] notes = { new[] { 4, 1 }, new[] { 4, 3 }, new[] { 5, 0 }, new[] { 5, 1 }, new[] { 5, 3 }, new[] { 5, 5 }, new[] { 5, 7 }, new[] { 5, 8 } };
		var text = new StringBuilder(Song + Event(0, "type=4\ntime=0\nnomin=4\ndenomin=4"));
		for (int i = 0; i < notes.Length; i++)
		{
			// Every string is muted except the one the note is on. String 4 is the B string (open
			// 59) and string 5 the high E (open 64), so fret 1 on string 4 is C4 (60).
			var lh = Enumerable.Repeat("-1", 6).ToArray();
			lh[notes[i][0]] = notes[i][1].ToString();
			// Each note starts one beat after the last and lasts one beat, a quarter in 4/4.
			text.Append(Event(i + 1, "type=1\ntime=" + i * 192 + "\nduration=192\nLH=" + string.Join(",", lh) + "\nRH=3,3,3,3,3,3\nF=-1,-1,-1,-1,-1,-1"));
		}
		string lily = EditorSongToLilypondConverter.ConvertEditorSongToLilypondSource(Load(text.ToString()));
		// guitar is written an octave above its sound
		Assert.Contains("c''4 d''4 e''4 f''4 \ng''4 a''4 b''4 c'''4", lily);
		Assert.Contains("\\key c \\major", lily);
		Assert.Contains("\\time 4/4", lily);
		Assert.Contains("\\version", lily);
	}

	[Fact]
	public void ATripletEndingTheSongClosesItsTupletAndTheNextExportStartsWithoutIt()
	{
		var text = new StringBuilder(Song);
		// Three quarters fill 576 ticks, then three notes of 64 ticks, a third of a beat each,
		// make the triplet.
		int[] durations = { 192, 192, 192, 64, 64, 64 };
		for (int i = 0, time = 0; i < durations.Length; time += durations[i++])
			text.Append(Event(i + 1, "type=1\ntime=" + time + "\nduration=" + durations[i] + "\nLH=-1,-1,-1,-1,1,-1\nRH=3,3,3,3,3,3\nF=-1,-1,-1,-1,-1,-1"));
		string first = EditorSongToLilypondConverter.ConvertEditorSongToLilypondSource(Load(text.ToString()));
		Assert.Contains("c''4 c''4 c''4 \\tuplet 3/2 {c''8 c''8 c''8 }\n}", first);
		// A second export of the same text must match the first exactly, so no tuplet state is
		// left over from the first export.
		Assert.Equal(first, EditorSongToLilypondConverter.ConvertEditorSongToLilypondSource(Load(text.ToString())));

		// a note 8 ticks longer than a quarter: the leftover is the shortest known duration, not a whole note
		string longer = EditorSongToLilypondConverter.ConvertEditorSongToLilypondSource(Load(Song + Event(1, "type=1\ntime=0\nduration=200\nLH=-1,-1,-1,-1,1,-1\nRH=3,3,3,3,3,3\nF=-1,-1,-1,-1,-1,-1")));
		Assert.Contains("c''4 ~", longer);
		Assert.DoesNotContain("c''1", longer);
	}

	[Fact]
	public void AMergedSongsEventsComeAtTheirOffsetInSeconds()
	{
		var song = Load(Exercise);
		var other = Load(Song + Event(0, "type=1\ntime=0\nduration=192\nLH=3,2,0,0,0,3\nRH=3,3,3,3,3,3\nF=2,1,-1,-1,-1,3"));
		// The other song's chord lands at tick 192 of this song, before this song's 60 BPM change
		// at tick 576.
		song.merge(other, 192);
		// 192 ticks at the other song's 120 BPM are half a second
		Assert.Equal(0.5f, song.Track().OfType<ChordEvent>().Single(c => c.time == 192).ftime, 3);
	}
}
