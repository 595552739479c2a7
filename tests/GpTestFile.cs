/*
 * Serialises the fields below into a MemoryStream, which Build rewinds and returns. It writes a
 * version string and song information, then one header per bar and one per track, then each bar's
 * beats once for every track. A Major of 5 chooses the v5 layout with its extra zero padding and
 * fields, and any other value writes v3. Every track gets the same beats, so Tracks only repeats
 * the beat data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

// Writes small Guitar Pro 5 and 3 files byte by byte: one six-string (or seven-string) track, measures of quarter-note beats.
class GpTestFile
{
	public class Bar
	{
		public int Numerator, Denominator;          // 0 = unchanged
		public bool RepeatOpen;
		public int RepeatClose;                     // repeats after this bar
		public string Marker;
		/// <summary>
		/// Duration 0 is a quarter, 1 an eighth and 2 a sixteenth. A tuplet or tempo of 0 means
		/// none, and an empty notes array is a rest.
		/// </summary>
		public List<(int duration, bool dotted, int tuplet, int tempo, (int str, int fret, bool hammer, int bend)[] notes)> Beats = new();
	}

	public int Major = 5;
	public int Tempo = 120;
	public int Tracks = 1;                          // each plays the same beats
	public int Strings = 6;
	public string Lyrics = "";
	public int LyricsBar = 1;                    // the bar the lyrics start on
	public List<Bar> Bars = new();

	readonly MemoryStream stream = new();
	BinaryWriter w;

	/// <summary>
	/// Writes a length byte, then a field of exactly size bytes, padded with zeros or cut short.
	/// </summary>
	void Str(string s, int size) { w.Write((byte)s.Length); w.Write(Encoding.ASCII.GetBytes(s.PadRight(size, '\0').Substring(0, size))); }
	/// <summary>
	/// Writes an int of the length plus one, then a length byte and the characters.
	/// </summary>
	void IntByteStr(string s) { w.Write(s.Length + 1); w.Write((byte)s.Length); w.Write(Encoding.ASCII.GetBytes(s)); }
	void Zero(int n) { w.Write(new byte[n]); }

	public Stream Build()
	{
		w = new BinaryWriter(stream);
		Str(Major == 5 ? "FICHIER GUITAR PRO v5.00" : "FICHIER GUITAR PRO v3.00", 30);
		// v5 has nine info strings and v3 eight; the first is the title.
		for (int i = 0; i < (Major == 5 ? 9 : 8); i++) IntByteStr(i == 0 ? "Test song" : "");
		w.Write(0); // notice lines
		if (Major == 5)
		{
			// Written before the lyric lines; the parser reports it as the lyrics track number.
			w.Write(1);
			// Five lyric lines: only the first has text and starts at LyricsBar, while the rest
			// are empty from bar 1.
			for (int i = 0; i < 5; i++) { w.Write(i == 0 ? LyricsBar : 1); w.Write(i == 0 ? Lyrics.Length : 0); w.Write(Encoding.ASCII.GetBytes(i == 0 ? Lyrics : "")); }
			Zero(30);
			for (int i = 0; i < 10; i++) IntByteStr("");
			IntByteStr("Moderate");
			w.Write(Tempo);
			w.Write((sbyte)0); w.Write(0);
		}
		else { w.Write(false); w.Write(Tempo); w.Write(0); }
		for (int i = 0; i < 64; i++) { w.Write(25); w.Write(new byte[] { 13, 8, 0, 0, 0, 0, 0, 0 }); }
		if (Major == 5) Zero(19 * 2 + 4);
		w.Write(Bars.Count);
		w.Write(Tracks);
		for (int m = 0; m < Bars.Count; m++)
		{
			var bar = Bars[m];
			// v5 puts a zero byte before every bar header except the first.
			if (Major == 5 && m > 0) Zero(1);
			// 0x03 sets both signature bits when a numerator is given, so the numerator and
			// denominator are both written.
			int flags = (bar.Numerator > 0 ? 0x03 : 0) | (bar.RepeatOpen ? 0x04 : 0) | (bar.RepeatClose > 0 ? 0x08 : 0) | (bar.Marker != null ? 0x20 : 0);
			w.Write((byte)flags);
			if (bar.Numerator > 0) { w.Write((byte)bar.Numerator); w.Write((byte)bar.Denominator); }
			// v5 stores the repeat count one higher than v3 does for the same RepeatClose.
			if (bar.RepeatClose > 0) w.Write((byte)(bar.RepeatClose + (Major == 5 ? 1 : 0)));
			if (bar.Marker != null) { IntByteStr(bar.Marker); Zero(4); }
			if (Major == 5) { if ((flags & 0x03) != 0) Zero(4); Zero(2); }
		}
		for (int t = 0; t < Tracks; t++)
		{
			if (Major == 5) Zero(1);
			w.Write((byte)0);
			Str("Guitar " + t, 40);
			w.Write(Strings);
			foreach (int note in new[] { 64, 59, 55, 50, 45, 40, 35 }) w.Write(note);
			w.Write(1); w.Write(1); w.Write(2); w.Write(24); w.Write(0); Zero(4);
			if (Major == 5) Zero(44);
		}
		if (Major == 5) Zero(2);
		foreach (var bar in Bars)
		for (int t = 0; t < Tracks; t++)
		{
			w.Write(bar.Beats.Count);
			foreach (var beat in bar.Beats)
			{
				// 0x01 marks dotted, 0x20 a tuplet and 0x10 a tempo change; 0x40 adds a status
				// byte that makes the beat a rest.
				int flags = (beat.dotted ? 0x01 : 0) | (beat.tuplet > 0 ? 0x20 : 0) | (beat.tempo > 0 ? 0x10 : 0) | (beat.notes.Length == 0 ? 0x40 : 0);
				w.Write((byte)flags);
				if (beat.notes.Length == 0) w.Write((byte)2);
				w.Write((sbyte)beat.duration);
				if (beat.tuplet > 0) w.Write(beat.tuplet);
				if (beat.tempo > 0)
				{
					// A tempo change writes -1 for each setting it leaves alone, then the tempo.
					w.Write((sbyte)-1);
					if (Major == 5) Zero(16);
					for (int i = 0; i < 6; i++) w.Write((sbyte)-1);
					if (Major == 5) IntByteStr("");
					w.Write(beat.tempo);
					w.Write((byte)0);
					if (Major == 5) Zero(2);
				}
				int strings = 0;
				// With six strings, string 0 is bit 1 and string 5 is bit 6; with seven, string 0
				// is bit 0.
				foreach (var n in beat.notes) strings |= 1 << (n.str + 7 - Strings);
				w.Write((byte)strings);
				foreach (var n in beat.notes.OrderByDescending(n => n.str))
				{
					bool effects = n.hammer || n.bend > 0;
					// 0x20 means a note type and fret follow; 0x08 adds the effect bytes for a
					// hammer-on or a bend.
					w.Write((byte)(0x20 | (effects ? 0x08 : 0)));
					w.Write((byte)1);
					w.Write((sbyte)n.fret);
					if (Major == 5) w.Write((byte)0);
					if (effects)
					{
						w.Write((byte)((n.bend > 0 ? 0x01 : 0) | (n.hammer ? 0x02 : 0)));
						if (Major == 5) w.Write((byte)0);
						// A bend is written as type 1, its value and zero points.
						if (n.bend > 0) { w.Write((sbyte)1); w.Write(n.bend); w.Write(0); }
					}
				}
				if (Major == 5) w.Write((short)0);
			}
			if (Major == 5) { w.Write(0); Zero(1); }
		}
		w.Flush();
		// Rewound so a reader starts at the version string.
		stream.Position = 0;
		return stream;
	}
}
