// Stand-in for the Unity engine's audio: clips hold samples; the speakers and the microphone are devices.
// Speakers: every frame the playing AudioSources are mixed (clip samples at pitch and volume, through the
// source's OnAudioFilterRead and AudioLowPassFilter) and the mix goes through OnAudioFilterRead on the
// AudioListener's object; with UNITY_AUDIO_OUT=file.wav the mix is written there.
// Microphone: with UNITY_MICROPHONE=file.wav (16-bit PCM) Microphone.Start returns a looping clip that
// fills from the file as virtual time passes; without it there is no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }

	public sealed class AudioClip : Object
	{
		internal float[] data;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return Create(name, lengthSamples, channels, frequency, false, stream);
		}

		/// <summary>Reads interleaved samples from offsetSamples on, wrapping round the clip's end.</summary>
		public bool GetData(float[] output, int offsetSamples)
		{
			if (data.Length == 0) return false;
			int start = ((offsetSamples * channels) % data.Length + data.Length) % data.Length;
			for (int i = 0; i < output.Length; i++) output[i] = data[(start + i) % data.Length];
			return true;
		}
		public bool SetData(float[] input, int offsetSamples)
		{
			if (data.Length == 0) return false;
			int start = ((offsetSamples * channels) % data.Length + data.Length) % data.Length;
			for (int i = 0; i < input.Length; i++) data[(start + i) % data.Length] = input[i];
			return true;
		}
		/// <summary>A one-second silent clip: the placeholder for a sound that is art.</summary>
		public static AudioClip Silent(string name) { return Create(name, 44100, 1, 44100, false, false); }
	}

	/// <summary>Where there is a listener, the speaker stand-in mixes every frame (generator scripts too).</summary>
	public class AudioListener : Behaviour, IEngineAware
	{
		public static float volume { get; set; } = 1f;
		/// <summary>
		/// pause is stored but never read by the mixer, so setting it silences nothing here, unlike
		/// Unity, where it pauses all audio playback.
		/// </summary>
		public static bool pause { get; set; }
		void IEngineAware.OnEngineEnable() { AudioMixer.Hook(); }
		void IEngineAware.OnEngineDisable() { }
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
		public float lowpassResonanceQ { get; set; } = 1f;
		float[] state = new float[4];

		/// <summary>A two-pole resonant low pass, per channel.</summary>
		internal void Filter(float[] data, int channels)
		{
			int sr = AudioSettings.outputSampleRate;
			float w0 = 2f * Mathf.PI * Mathf.Clamp(cutoffFrequency, 10f, sr * 0.45f) / sr;
			float alpha = Mathf.Sin(w0) / (2f * Mathf.Max(lowpassResonanceQ, 0.1f)), cos = Mathf.Cos(w0);
			float a0 = 1f + alpha, b0 = (1f - cos) / 2f / a0, b1 = (1f - cos) / a0, a1 = -2f * cos / a0, a2 = (1f - alpha) / a0;
			if (state.Length < channels * 4) state = new float[channels * 4];
			for (int c = 0; c < channels; c++)
			{
				int s = c * 4;
				for (int i = c; i < data.Length; i += channels)
				{
					float x = data[i], y = b0 * x + b1 * state[s] + b0 * state[s + 1] - a1 * state[s + 2] - a2 * state[s + 3];
					state[s + 1] = state[s]; state[s] = x; state[s + 3] = state[s + 2]; state[s + 2] = y;
					data[i] = y;
				}
			}
		}
	}

	public class AudioSource : Behaviour, IEngineAware, IAfterClone
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool bypassEffects { get; set; }
		/// <summary>
		/// priority is stored but never read: every playing source is mixed, whereas Unity drops
		/// low-priority voices when too many play at once.
		/// </summary>
		public int priority { get; set; } = 128;
		/// <summary>
		/// panStereo is stored but the mixer never applies it, so both output channels get the same
		/// level, unlike Unity, which pans the source left or right.
		/// </summary>
		public float panStereo { get; set; }
		public float pan { get { return panStereo; } set { panStereo = value; } }
		public float maxDistance { get; set; } = 500f;

		internal double position;          // in clip samples
		internal bool playing, paused;
		internal double scheduledStart;
		internal readonly List<(AudioClip clip, float volume, double position)> oneShots = new List<(AudioClip, float, double)>();

		public bool isPlaying { get { return (playing && !paused) || oneShots.Count > 0; } }
		public float time
		{
			get { return clip != null && clip.frequency > 0 ? (float)(position / clip.frequency) : 0f; }
			set { if (clip != null) position = value * clip.frequency; }
		}
		public int timeSamples { get { return (int)position; } set { position = value; } }

		public void Play() { PlayScheduled(AudioSettings.dspTime); }
		public void Play(ulong delaySamples) { PlayScheduled(AudioSettings.dspTime + (double)delaySamples / AudioSettings.outputSampleRate); }
		public void PlayDelayed(float delay) { PlayScheduled(AudioSettings.dspTime + delay); }
		public void PlayScheduled(double dspTime)
		{
			AudioMixer.Hook();
			if (playing && !paused) position = 0;
			playing = true; paused = false;
			scheduledStart = dspTime;
		}
		public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
			if (oneShot == null) return;
			AudioMixer.Hook();
			oneShots.Add((oneShot, volumeScale, 0));
		}
		public void Stop() { playing = false; paused = false; position = 0; oneShots.Clear(); }
		public void Pause() { if (playing) paused = true; }

		void IAfterClone.AfterClone(Component source) { playing = paused = false; position = 0; oneShots.Clear(); }
		void IEngineAware.OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
		void IEngineAware.OnEngineDisable() { playing = false; oneShots.Clear(); }
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get; set; } = 44100;
		/// <summary>The audio clock follows virtual time.</summary>
		public static double dspTime { get { return Engine.time; } }
		public static int BufferLength { get; set; } = 512;
		public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = BufferLength; numBuffers = 4; }
	}

	/// <summary>The speaker stand-in: mixes one frame of audio after each frame's scripts.</summary>
	static class AudioMixer
	{
		static bool hooked;
		static double renderedUntil;
		static BinaryWriter wav;
		static long wavFrames;
		const int Channels = 2;

		internal static void Hook()
		{
			if (hooked) return;
			hooked = true;
			renderedUntil = Engine.time;
			Engine.FrameEnd += Mix;
			Engine.Resetting += () => { renderedUntil = 0; };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => CloseWav();
		}

		static void Mix()
		{
			int sr = AudioSettings.outputSampleRate;
			double start = renderedUntil < Engine.time - 1.0 ? Engine.time : renderedUntil;
			int n = (int)Math.Round((Engine.time + Engine.FrameDelta - start) * sr);
			if (n <= 0) return;
			renderedUntil = start + (double)n / sr;
			var mix = new float[n * Channels];
			var sources = Object.FindObjectsOfType<AudioSource>();
			var filters = new HashSet<GameObject>();
			foreach (var src in sources)
			{
				if (!src.isPlaying && !HasFilter(src.gameObject)) continue;
				var block = new float[n * Channels];
				Render(src, block, start, sr);
				if (!src.bypassEffects) RunFilters(src.gameObject, block);
				if (src.mute) continue;
				for (int i = 0; i < mix.Length; i++) mix[i] += block[i];
				filters.Add(src.gameObject);
			}
			// a script with OnAudioFilterRead and no source is a generator
			var listener = Object.FindObjectOfType<AudioListener>();
			foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
			{
				var go = mb.gameObject;
				if (filters.Contains(go) || (listener != null && listener.gameObject == go) || go.GetComponent<AudioSource>() != null) continue;
				if (!Messages.Has(mb, "OnAudioFilterRead")) continue;
				filters.Add(go);
				var block = new float[n * Channels];
				RunFilters(go, block);
				for (int i = 0; i < mix.Length; i++) mix[i] += block[i];
			}
			for (int i = 0; i < mix.Length; i++) mix[i] *= AudioListener.volume;
			if (listener != null) RunFilters(listener.gameObject, mix);
			Write(mix, sr);
		}

		static bool HasFilter(GameObject go) { return go.GetComponents<MonoBehaviour>().Any(m => m.enabled && Messages.Has(m, "OnAudioFilterRead")); }

		static void RunFilters(GameObject go, float[] block)
		{
			foreach (var c in go.components.ToArray())
			{
				if (c is AudioLowPassFilter lp && lp.enabled) lp.Filter(block, Channels);
				else if (c is MonoBehaviour mb && mb.enabled && Messages.Has(mb, "OnAudioFilterRead"))
				{
					var m = mb.GetType().GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
					try { m.Invoke(mb, new object[] { block, Channels }); }
					catch (System.Reflection.TargetInvocationException e) { Engine.Report(e.InnerException); }
				}
			}
		}

		static void Render(AudioSource src, float[] block, double start, int sr)
		{
			int n = block.Length / Channels;
			if (src.playing && !src.paused && src.clip != null && src.clip.samples > 0)
			{
				var clip = src.clip;
				double step = src.pitch * clip.frequency / sr;
				for (int i = 0; i < n; i++)
				{
					double t = start + (double)i / sr;
					if (t < src.scheduledStart - 1e-9) continue;
					if (src.position >= clip.samples)
					{
						if (!src.loop) { src.playing = false; src.position = 0; break; }
						src.position -= clip.samples;
					}
					Sample(clip, src.position, src.volume, block, i);
					src.position += step;
				}
			}
			for (int k = src.oneShots.Count - 1; k >= 0; k--)
			{
				var shot = src.oneShots[k];
				double step = src.pitch * shot.clip.frequency / sr;
				double pos = shot.position;
				for (int i = 0; i < n && pos < shot.clip.samples; i++, pos += step)
					Sample(shot.clip, pos, src.volume * shot.volume, block, i);
				if (pos >= shot.clip.samples) src.oneShots.RemoveAt(k);
				else src.oneShots[k] = (shot.clip, shot.volume, pos);
			}
		}

		static void Sample(AudioClip clip, double pos, float volume, float[] block, int frame)
		{
			int i0 = (int)pos, i1 = Math.Min(i0 + 1, clip.samples - 1);
			float f = (float)(pos - i0);
			for (int c = 0; c < Channels; c++)
			{
				int cc = Math.Min(c, clip.channels - 1);
				float a = clip.data[i0 * clip.channels + cc], b = clip.data[i1 * clip.channels + cc];
				block[frame * Channels + c] += (a + (b - a) * f) * volume;
			}
		}

		static void Write(float[] mix, int sr)
		{
			var path = Environment.GetEnvironmentVariable("UNITY_AUDIO_OUT");
			if (string.IsNullOrEmpty(path)) return;
			if (wav == null)
			{
				wav = new BinaryWriter(File.Create(path));
				Wav.WriteHeader(wav, sr, Channels, 0);
			}
			foreach (var s in mix) wav.Write((short)Mathf.Clamp(Mathf.Round(s * 32768f), -32768f, 32767f));
			wavFrames += mix.Length / Channels;
			wav.Flush();
			long pos = wav.BaseStream.Position;
			wav.Seek(0, SeekOrigin.Begin);
			Wav.WriteHeader(wav, sr, Channels, wavFrames);
			wav.Seek((int)pos, SeekOrigin.Begin);
		}

		static void CloseWav() { wav?.Flush(); wav?.Dispose(); wav = null; }
	}

	/// <summary>16-bit PCM WAV files.</summary>
	public static class Wav
	{
		public static void WriteHeader(BinaryWriter w, int sampleRate, int channels, long frames)
		{
			int dataBytes = (int)(frames * channels * 2);
			w.Write("RIFF".ToCharArray()); w.Write(36 + dataBytes); w.Write("WAVE".ToCharArray());
			w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)channels); w.Write(sampleRate);
			w.Write(sampleRate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
			w.Write("data".ToCharArray()); w.Write(dataBytes);
		}

		/// <summary>Reads a 16-bit PCM WAV: interleaved samples in -1..1; null when the bytes are not such a file.</summary>
		public static float[] Read(byte[] bytes, out int sampleRate, out int channels)
		{
			sampleRate = 0; channels = 0;
			if (bytes.Length < 12 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return null;
			int pos = 12, bits = 0;
			while (pos + 8 <= bytes.Length)
			{
				string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
				int size = BitConverter.ToInt32(bytes, pos + 4);
				pos += 8;
				if (id == "fmt ")
				{
					channels = BitConverter.ToInt16(bytes, pos + 2);
					sampleRate = BitConverter.ToInt32(bytes, pos + 4);
					bits = BitConverter.ToInt16(bytes, pos + 14);
				}
				else if (id == "data")
				{
					if (bits != 16 || channels == 0) return null;
					size = Math.Min(size, bytes.Length - pos);
					var data = new float[size / 2];
					for (int i = 0; i < data.Length; i++) data[i] = BitConverter.ToInt16(bytes, pos + i * 2) / 32768f;
					return data;
				}
				pos += size + (size & 1);
			}
			return null;
		}

		public static void Write(string path, float[] interleaved, int sampleRate, int channels)
		{
			using (var w = new BinaryWriter(File.Create(path)))
			{
				WriteHeader(w, sampleRate, channels, interleaved.Length / channels);
				foreach (var s in interleaved) w.Write((short)Mathf.Clamp(Mathf.Round(s * 32768f), -32768f, 32767f));
			}
		}
	}

	/// <summary>The microphone stand-in (UNITY_MICROPHONE = a 16-bit PCM WAV file).</summary>
	public static class Microphone
	{
		class Recording { public AudioClip clip; public double startTime; public int written; public bool loop; }
		static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();
		static float[] source;
		static int sourceRate;
		static string sourcePath;
		static bool hooked;

		const string DeviceName = "Built-in Microphone";

		static string FilePath { get { var p = Environment.GetEnvironmentVariable("UNITY_MICROPHONE"); return string.IsNullOrEmpty(p) ? null : p; } }

		public static string[] devices { get { return FilePath != null ? new[] { DeviceName } : new string[0]; } }

		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			if (FilePath == null) { Debug.LogError("Microphone: no device"); return null; }
			Load();
			if (!hooked)
			{
				hooked = true;
				Engine.FrameEnd += Fill;
				Engine.Resetting += () => recordings.Clear();
			}
			if (frequency <= 0) frequency = 44100;
			var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
			recordings[deviceName ?? ""] = new Recording { clip = clip, startTime = Engine.time, loop = loop };
			return clip;
		}

		public static void End(string deviceName) { recordings.Remove(deviceName ?? ""); }
		public static bool IsRecording(string deviceName) { return recordings.ContainsKey(deviceName ?? ""); }
		public static int GetPosition(string deviceName)
		{
			return recordings.TryGetValue(deviceName ?? "", out var r) ? r.written % Math.Max(1, r.clip.samples) : 0;
		}

		static void Load()
		{
			if (sourcePath == FilePath) return;
			sourcePath = FilePath;
			var data = Wav.Read(File.ReadAllBytes(sourcePath), out sourceRate, out int channels);
			if (data == null) throw new InvalidDataException(sourcePath + " is not a 16-bit PCM WAV file");
			source = new float[data.Length / channels];
			for (int i = 0; i < source.Length; i++) source[i] = data[i * channels];
		}

		/// <summary>Writes into each recording what the device heard up to now (silence after the file's end).</summary>
		static void Fill()
		{
			foreach (var pair in recordings.ToList())
			{
				var r = pair.Value;
				int total = (int)Math.Round((Engine.time + Engine.FrameDelta - r.startTime) * r.clip.frequency);
				if (!r.loop) total = Math.Min(total, r.clip.samples);
				for (; r.written < total; r.written++)
				{
					double srcPos = (double)r.written * sourceRate / r.clip.frequency;
					int i0 = (int)srcPos;
					float v = 0f;
					if (i0 + 1 < source.Length) { float f = (float)(srcPos - i0); v = source[i0] + (source[i0 + 1] - source[i0]) * f; }
					else if (i0 < source.Length) v = source[i0];
					r.clip.data[r.written % r.clip.samples] = v;
				}
				if (!r.loop && r.written >= r.clip.samples) recordings.Remove(pair.Key);
			}
		}
	}
}
