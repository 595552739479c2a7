using System;
using System.Linq;
using Drasaren.WelEvaluator;
using Xunit;

// Chroma and salience
public class ChromaTests
{
	static float[] Tone(double hz, int rate, int length)
	{
		// a string-like tone: the fundamental and falling harmonics
		return Enumerable.Range(0, length).Select(i => (float)Enumerable.Range(1, 5).Sum(h => Math.Sin(2 * Math.PI * hz * h * i / rate) / h) * 0.3f).ToArray();
	}

	static int Peak(float[,] chroma, int frame)
	{
		int best = 0;
		// The comparison is strict, so a tie keeps the lower pitch class.
		for (int c = 1; c < 12; c++) if (chroma[c, frame] > chroma[best, frame]) best = c;
		return best;
	}

	[Fact]
	public void ChromaOfAStringTonePeaksAtItsPitchClass()
	{
		var chroma = new Chroma(22050, 2048);
		var a = chroma.Extract(Tone(220, 22050, 8192), 22050, 2048, 1024);
		// 8192 samples with a window of 2048 and a hop of 1024 give (8192 - 2048) / 1024 + 1 = 7
		// frames.
		Assert.Equal(7, a.GetLength(1));
		Assert.Equal(9, Peak(a, 3));   // A
		// 4096 samples give (4096 - 2048) / 1024 + 1 = 3 frames, and frame 1 is the middle one.
		var e = chroma.Extract(Tone(164.81, 22050, 4096), 22050, 2048, 1024);
		Assert.Equal(4, Peak(e, 1));   // E
		// a longer window afterwards gives what a chroma made for it gives
		var longer = chroma.Extract(Tone(220, 22050, 8192), 22050, 4096, 1024);
		var expected = new Chroma(22050, 4096).Extract(Tone(220, 22050, 8192), 22050, 4096, 1024);
		// The tolerance is relative, so large bins may differ more than small ones.
		Assert.Equal(expected.Cast<float>(), longer.Cast<float>(), (x, y) => Math.Abs(x - y) <= 1e-3f * (1 + Math.Abs(y)));
	}

	[Fact]
	public void OnAGridOfWholeSemitonesAToneIsMostSalientAtItsPitch()
	{
		// candidate pitches MIDI 40 to 76, one a semitone: the top filters reach past the analysed spectrum
		var pitches = Enumerable.Range(40, 37).Select(m => (float)(440 * Math.Pow(2, (m - 69) / 12.0))).ToArray();
		var salience = new Salience(22050, 2048);
		salience.muutaPaivityksenRajaTaajuustasoa(0f);
		var sfc = new float[pitches.Length];
		foreach (int midi in new[] { 50, 55 })
		{
			salience.KaynnistaAnalyysi(sfc, Tone(pitches[midi - 40], 22050, 2048), 2048, null, pitches);
			// The index in the grid plus 40 gives back the MIDI note.
			Assert.Equal(midi, 40 + Array.IndexOf(sfc, sfc.Max()));
		}
		// as many other pitches, an octave up: what a salience made for them gives
		var octaveUp = pitches.Select(p => 2 * p).ToArray();
		var expected = new float[pitches.Length];
		var fresh = new Salience(22050, 2048);
		// The fresh salience gets the same setting as the reused one, so the two differ only in
		// what they analysed before.
		fresh.muutaPaivityksenRajaTaajuustasoa(0f);
		fresh.KaynnistaAnalyysi(expected, Tone(pitches[55 - 40], 22050, 2048), 2048, null, octaveUp);
		salience.KaynnistaAnalyysi(sfc, Tone(pitches[55 - 40], 22050, 2048), 2048, null, octaveUp);
		Assert.Equal(expected, sfc, (x, y) => Math.Abs(x - y) <= 1e-3f * (1 + Math.Abs(y)));
	}
}
