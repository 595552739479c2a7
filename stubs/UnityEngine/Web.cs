// Stand-in for the Unity engine's WWW: "scheme://host/path?query" is the file <UNITY_WWW_ROOT>/host/path
// (default root: stubs/www under the working folder). GET and POST both answer that file's bytes; a missing
// file answers error "404 Not Found". Every request is kept in WWW.Requests, so that a test can read what
// the app sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>A request the app made: its URL and, for a POST, its body.</summary>
		public sealed class Request { public string url; public byte[] body; public Dictionary<string, string> headers; }
		public static readonly List<Request> Requests = new List<Request>();

		readonly byte[] data;
		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public byte[] bytes { get { return data ?? new byte[0]; } }
		public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
		public override bool keepWaiting { get { return false; } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Requests.Add(new Request { url = url, body = postData, headers = headers });
			var path = MapToFile(url);
			if (path != null && File.Exists(path)) data = File.ReadAllBytes(path);
			else error = "404 Not Found";
		}

		/// <summary>The file that answers the URL, or null for a URL with no host.</summary>
		public static string MapToFile(string url)
		{
			if (url == null) return null;
			int scheme = url.IndexOf("://", StringComparison.Ordinal);
			if (scheme < 0) return null;
			string rest = url.Substring(scheme + 3);
			int q = rest.IndexOfAny(new[] { '?', '#' });
			if (q >= 0) rest = rest.Substring(0, q);
			rest = Uri.UnescapeDataString(rest).TrimEnd('/');
			if (rest.Contains("..")) return null;
			string root = Environment.GetEnvironmentVariable("UNITY_WWW_ROOT");
			if (string.IsNullOrEmpty(root)) root = Path.Combine("stubs", "www");
			return Path.Combine(root, rest.Replace('/', Path.DirectorySeparatorChar));
		}

		public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false, AudioType.WAV); }
		public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, AudioType.WAV); }
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			if (data == null) return null;
			var samples = Wav.Read(data, out int rate, out int channels);
			if (samples == null) { error = "Not a WAV file: " + url; return null; }
			var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(url), samples.Length / channels, channels, rate, false, false);
			clip.SetData(samples, 0);
			return clip;
		}
		public Texture2D texture { get { return new Texture2D(1, 1); } }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string fieldName, string value) { fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value)); }
		public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}
}
