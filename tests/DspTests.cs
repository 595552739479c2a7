/*
 * Exercises the DSP blocks and the keyboard-driven synthesizers, several of them by measuring
 * pitch with Frequency. Capture records the first channel the listener hears. PlayKey builds a
 * fresh scene around one synthesizer, presses one key and returns what Capture heard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drasaren.DSPUtilities;
using UnityEngine;
using Xunit;

// The DSP calls; the speed change of the song clock
public class DspTests
{
	// Frequency of the signal: the shortest lag whose autocorrelation is near the best (lags of 1 ms to half the signal, at most 20 ms).
	internal static double Frequency(IList<float> signal, int sampleRate)
	{
		var x = signal.Select(v => (double)v).ToArray();
		// At 44100 Hz the lags run from 44 samples (1 ms) to 882 (20 ms), or to half the signal if
		// that is shorter. The signal needs more than twice minLag samples, or the lag range below
		// is empty and the call throws.
		int minLag = sampleRate / 1000, maxLag = Math.Min(sampleRate / 50, x.Length / 2);
		// There is one extra slot on each side of the searched range, so each candidate lag can be
		// compared with, and interpolated from, both of its neighbours.
		var r = new double[maxLag + 2];
		for (int lag = minLag - 1; lag <= maxLag + 1; lag++)
		{
			double sum = 0, e1 = 0, e2 = 0;
			for (int i = 0; i + lag < x.Length; i++) { sum += x[i] * x[i + lag]; e1 += x[i] * x[i]; e2 += x[i + lag] * x[i + lag]; }
			// Dividing by both windows' energy keeps r within -1 to 1 whatever the level. The
			// 1e-12 keeps silence from dividing by zero.
			r[lag] = sum / Math.Sqrt(e1 * e2 + 1e-12);
		}
		double best = Enumerable.Range(minLag, maxLag - minLag).Max(l => r[l]);
		// The first local peak within 90% of the best is taken, not the best itself. A lag of two
		// periods correlates almost as well, and taking it would halve the pitch.
		int at = Enumerable.Range(minLag, maxLag - minLag).First(l => r[l] >= 0.9 * best && r[l] >= r[l - 1] && r[l] >= r[l + 1]);
		// A parabola through the peak and its neighbours gives a fractional lag. For 440 Hz at
		// 44100 Hz the period is about 100.23 samples, so at is 100 and the shift about 0.23.
		double shift = 0.5 * (r[at - 1] - r[at + 1]) / (r[at - 1] - 2 * r[at] + r[at + 1]);
		return sampleRate / (at + shift);
	}

	[Fact]
	public void APitchShiftedSineComesOutAtTheShiftedFrequency()
	{
		const int rate = 44100, block = 1024;
		var shifter = new PitchShifter(rate, 2f);
		var output = new List<float>();
		float[] left = new float[block], right = new float[block];
		for (int b = 0; b < 120; b++)
		{
			for (int i = 0; i < block; i++) left[i] = right[i] = (float)Math.Sin(2 * Math.PI * 440 * (b * block + i) / rate);
			shifter.SliceSignalAndAddLatency(left, right, 0, block);
			shifter.Stretch(1.5f);
			// Left is cleared before Process writes the shifted signal into it, so output holds
			// only what the shifter gives.
			Array.Clear(left, 0, block);
			shifter.Process(left, right, 0);
			output.AddRange(left);
		}
		// A stretch of 1.5 on 440 Hz gives 660 Hz. The first half of the output, which holds the
		// shifter's start-up, is left out.
		Assert.InRange(Frequency(output.Skip(output.Count / 2).ToList(), rate), 650, 670);
	}

	[Fact]
	public void TheResamplerStretchesAndSqueezesLength()
	{
		var data = Enumerable.Range(0, 1000).Select(i => (float)i).ToArray();
		foreach (var (interval, expected) in new[] { (0.5f, 2000), (2f, 500) })
		{
			var output = new RingBuffer(4096);
			new Resampler(output).Process(new ArraySlice(data, 0, data.Length), interval);
			// The output length is the input length divided by the interval: 1000 / 0.5 = 2000 and
			// 1000 / 2 = 500. Two samples either way allow for the ends.
			Assert.InRange(output.ReadCapacity, expected - 2, expected + 2);
		}
	}

	[Fact]
	public void RingBuffersKeepOrderAcrossTheirWrapAround()
	{
		var ring = new RingBuffer(8);
		var target = new RingBuffer(8);
		float next = 0, expected = 0;
		// Five samples a round go into room for eight, so from the second round on the writes and
		// reads cross the end of the ring. A read may then come back as two regions, which is why
		// the loop below reads until nothing is left.
		for (int round = 0; round < 5; round++)
		{
			var source = new ReadableArrayWrapper(Enumerable.Range(0, 5).Select(i => next + i).ToArray(), 0, int.MaxValue);
			next += 5;
			Assert.Equal(5, ring.Write(source));
			Assert.Equal(5, ring.Read(target));
			var read = target.GetReadRegion(5);
			var values = new List<float>();
			while (target.ReadCapacity > 0) { var r = target.GetReadRegion(target.ReadCapacity); values.AddRange(r.Data.Skip(r.Offset).Take(r.Count)); target.CommitRead(r.Count); }
			Assert.Equal(Enumerable.Range(0, 5).Select(i => expected + i), values);
			expected += 5;
		}

		// the stereo buffer's mono sum is the mean of both channels, also where its ring wraps
		var stereo = new StereoBuffer(8);
		var mono = new RingBuffer(8);
		for (int round = 0; round < 3; round++)
		{
			var left = new RawRingBufferWrapper();
			var right = new RawRingBufferWrapper();
			left.SetData(Enumerable.Repeat(1f, 5).ToArray(), 0, 5);
			right.SetData(Enumerable.Repeat(3f, 5).ToArray(), 0, 5);
			stereo.Write(left, right);
			stereo.ReadMono(mono);
			while (mono.ReadCapacity > 0) { var r = mono.GetReadRegion(mono.ReadCapacity); Assert.All(r.Data.Skip(r.Offset).Take(r.Count), v => Assert.Equal(2f, v)); mono.CommitRead(r.Count); }
		}
	}

	[Fact]
	public void TheResonatorBankPeaksAtItsResonance()
	{
		const int rate = 44100;
		// combs tuned to 441, 300 and 220.5 Hz; a 300 Hz sine
		var resonators = new Resonators(new[] { 100, 147, 200 }, new[] { 0.9f, 0.9f, 0.9f }, 0.5f);
		var input = Enumerable.Range(0, 8192).Select(i => (float)Math.Sin(2 * Math.PI * 300 * i / rate)).ToArray();
		var outputs = new float[3];
		var powers = new float[3];
		resonators.Process(input, input.Length, out float full, outputs, powers);
		Assert.Equal(1, Array.IndexOf(outputs, outputs.Max()));
		Assert.Equal(1, Array.IndexOf(powers, powers.Max()));
	}

	// The mix the listener hears.
	internal class Capture : MonoBehaviour
	{
		public readonly List<float> left = new List<float>();
		/// <summary>
		/// The data is interleaved by channel; stepping by channels keeps only the first channel.
		/// </summary>
		void OnAudioFilterRead(float[] data, int channels) { for (int i = 0; i < data.Length; i += channels) left.Add(data[i]); }
	}

	// The synthesizer alone, one key pressed; what sounds while the key is down (one frame). setUp: before it wakes.
	static List<float> PlayKey<T>(KeyCode key, Action<T> setUp = null) where T : MonoBehaviour
	{
		TestEngine.Fresh();
		var capture = new GameObject("Listener").AddComponent<Capture>();
		capture.gameObject.AddComponent<AudioListener>();
		new GameObject("Keyboard").AddComponent<KeyboardController>();
		var synth = new GameObject("String");
		// Keeping the object inactive holds back the component's start until setUp has run. It
		// starts when the object is activated.
		synth.SetActive(false);
		T component = synth.AddComponent<T>();
		setUp?.Invoke(component);
		synth.SetActive(true);
		Engine.Step();
		Input.PressKey(key);
		Engine.Run(0.5f);
		TestEngine.Assert.NoErrors();
		// Leading zeros are dropped, so the callers' Skip and Take count from the first sound.
		return capture.left.SkipWhile(v => v == 0).ToList();
	}

	[Fact]
	public void AKeyPlaysEachStringSynthesizerAtItsPitch()
	{
		// I is the keyboard's 25th key: MIDI 24 + 24 = 48, C3 (130.8 Hz)
		Assert.InRange(Frequency(PlayKey<KarplusStrong>(KeyCode.I).Take(700).ToList(), AudioSettings.outputSampleRate), 128, 134);
		// the plucked string rings on after the key; its delay line settles on the note's length after the first pass
		Assert.InRange(Frequency(PlayKey<PluckedStringSynthesizer>(KeyCode.I).Skip(1400).Take(1400).ToList(), AudioSettings.outputSampleRate), 128, 134);
		// Karplus-Strong plucked by a recorded excitation, a short burst of noise (which it also plays once as it starts)
		var random = new System.Random(1);
		var pick = AudioClip.Create("Pick", 100, 1, AudioSettings.outputSampleRate, false);
		pick.SetData(Enumerable.Range(0, 100).Select(i => (float)random.NextDouble() - 0.5f).ToArray(), 0);
		Assert.InRange(Frequency(PlayKey<KarplusStrong>(KeyCode.I, s => s.excitationAudioClip = pick).Skip(1470).Take(1400).ToList(), AudioSettings.outputSampleRate), 128, 134);
	}

	[Fact]
	public void AFractionalDelayLiesBetweenItsSampleAndTheOlderOne()
	{
		var line = new DelayLine();
		line.SetMaxDelayLineLength(8);
		line.SetDelay(2.25f);
		var output = new List<float>();
		for (int n = 0; n < 6; n++)
		{
			output.Add(line.GetCurrentSample());
			line.delayLineData[line.writeIndex] = n == 0 ? 1f : 0f;
			line.AdvanceWritePosition();
		}
		// With a delay of 2.25, the impulse written at step 0 is read as 0.75 at step 2 and as
		// 0.25 at step 3. The fraction 0.25 moves a quarter of the weight to the sample one older.
		Assert.Equal(new[] { 0f, 0f, 0.75f, 0.25f, 0f, 0f }, output);
	}

	[Fact]
	public void TheSlidingSortedListGivesTheQuantileOfTheValuesInItsWindow()
	{
		var random = new System.Random(3);
		var list = new Drasaren.WelEvaluator.SlidingSortedList(8);
		var values = new List<float>();
		for (int t = 10; t < 70; t++)
		{
			values.Add((float)random.NextDouble());
			// the last eight values kept, those of the last six timestamps counted
			list.AddValueAndRemoveOldest(values[values.Count - 1], t, t - 5);
			if (values.Count < 6) continue;
			var window = values.Skip(values.Count - 6).OrderBy(v => v).ToList();
			Assert.Equal(6, list.GetCurrentBufferSize());
			Assert.Equal(window[4], list.GetAggregateFromWindowAtTimestamp(0.8f));
		}
	}

	[Fact]
	public void OverlapAddCommitsWhatFitsWhenItsBufferIsNearlyFull()
	{
		// frames of 8 a hop of 4 apart into room for 12: the third frame fits only its first half
		var ola = new OverlapAdd(12, Enumerable.Repeat(1f, 8).ToArray(), 4);
		for (int frame = 0; frame < 3; frame++) Assert.Equal(4, ola.Write(Enumerable.Repeat(1f, 8).ToArray()));
		Assert.Equal(12, ola.ReadCapacity);
		var region = ola.GetReadRegion(12);
		// Frame 1 covers 0–7, frame 2 covers 4–11 and frame 3 starts at 8. With a window of ones
		// the overlaps sum to 2, while the first hop stays at 1.
		Assert.Equal(new[] { 1f, 1f, 1f, 1f, 2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f }, region.Data.Skip(region.Offset).Take(region.Count));
	}

	[Fact]
	public void AKeyIsUpForOneFrameOnly()
	{
		TestEngine.Fresh();
		new GameObject("Keyboard").AddComponent<KeyboardController>();
		var on = new List<int>();
		var off = new List<int>();
		KeyboardController.Action<int> noteOn = on.Add, noteOff = off.Add;
		KeyboardController.NoteOn += noteOn;
		KeyboardController.NoteOff += noteOff;
		try
		{
			// an octave up once, then Y, the 22nd key: MIDI 24 + 12 + 21
			Input.PressKey(KeyCode.Period);
			Engine.Run(0.3f);
			Input.PressKey(KeyCode.Y);
			Engine.Run(0.3f);
		}
		finally
		{
			KeyboardController.NoteOn -= noteOn;
			// The events are static, so the handlers are removed even when the run throws, which
			// keeps these lists out of later tests.
			KeyboardController.NoteOff -= noteOff;
		}
		Assert.Equal(new[] { 57 }, on);
		Assert.Equal(new[] { 57 }, off);
	}

	[Fact]
	public void PlayedAtHalfSpeedATonekeepsItsPitch()
	{
		TestEngine.Fresh();
		var capture = new GameObject("Listener").AddComponent<Capture>();
		capture.gameObject.AddComponent<AudioListener>();
		var clip = AudioClip.Create("A4", 44100 * 4, 1, 44100, false);
		clip.SetData(Enumerable.Range(0, 44100 * 4).Select(i => (float)(0.5 * Math.Sin(2 * Math.PI * 440 * i / 44100))).ToArray(), 0);
		var source = new GameObject("Song").AddComponent<AudioSource>();
		source.clip = clip;
		var filter = source.gameObject.AddComponent<PitchShiftFilter>();
		// Halving the source's pitch alone would play the tone an octave lower, at 220 Hz. The
		// filter, set to the same speed, brings it back, so 440 Hz is expected.
		source.pitch = 0.5f;
		filter.SetPlaybackSpeed(0.5f);
		source.Play();
		Engine.Run(2f);
		Assert.InRange(Frequency(capture.left.Skip(capture.left.Count / 2).ToList(), 44100), 430, 450);
		filter.ManualUpdate();
		Assert.True(filter.DelayInSeconds > 0);
		TestEngine.Assert.NoErrors();
	}
}
