// Stand-in for the Unity engine's services: Time (virtual, from Engine), Debug (one line to standard
// output), PlayerPrefs (a file in UNITY_DATA_PATH), Application, Screen, SystemInfo, Input (driven by
// the player's commands) and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Puts the engine services on static state. Time reads the virtual clock kept by Engine.
	/// PlayerPrefs holds its values in memory and writes a tab-separated file only on Save or Quit.
	/// Input queues the player's presses, applies them at the next Engine.FrameStart and clears
	/// them one frame later.
	/// </summary>
	public static class Time
	{
		public static float time { get { return (float)Engine.time; } }
		public static float timeSinceLevelLoad { get { return (float)(Engine.time - Engine.levelLoadTime); } }
		public static float deltaTime { get { return Engine.FrameDelta * Engine.timeScale; } }
		/// <summary>
		/// Returns the plain deltaTime; Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float unscaledTime { get { return (float)Engine.unscaledTime; } }
		/// <summary>
		/// Uses the same virtual clock as unscaledTime; in Unity this is real time since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)Engine.unscaledTime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
	}

	public static class Debug
	{
		/// <summary>Set to false to keep the log quiet (tests); errors are printed anyway.</summary>
		public static bool Verbose = Environment.GetEnvironmentVariable("UNITY_QUIET") == null;
		/// <summary>
		/// Fixed false here; in the Unity editor this is true.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { if (Verbose) Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { if (Verbose) Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}

	/// <summary>Kept in the folder UNITY_DATA_PATH (default: a folder under the system's temp folder); Save writes the file.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				foreach (var line in File.ReadAllLines(FilePath))
				{
					var parts = line.Split(new[] { '\t' }, 3);
					if (parts.Length < 3) continue;
					string key = Uri.UnescapeDataString(parts[1]), text = Uri.UnescapeDataString(parts[2]);
					values[key] = parts[0] == "i" ? int.Parse(text, CultureInfo.InvariantCulture)
						: parts[0] == "f" ? (object)float.Parse(text, CultureInfo.InvariantCulture) : text;
				}
				return values;
			}
		}

		/// <summary>Drops what is in memory, so that the next read comes from the file.</summary>
		internal static void Reload() { values = null; }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, Values.Select(p =>
				(p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t" +
				Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
		}
	}

	public static class Application
	{
		/// <summary>The URLs the app asked to open (the stand-in opens nothing).</summary>
		public static readonly List<string> OpenedURLs = new List<string>();
		static string dataPath;

		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
					if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Path.GetTempPath(), "unity-stand-in-data");
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}
		/// <summary>Points persistentDataPath (and PlayerPrefs) at another folder.</summary>
		public static void SetDataPath(string path) { dataPath = path; Directory.CreateDirectory(path); PlayerPrefs.Reload(); }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.IPhonePlayer;
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// A fixed string here; Unity returns the project's version setting.
		/// </summary>
		public static string version { get { return "1.0"; } }
		/// <summary>The stand-in is on line unless a test says otherwise.</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL " + url); }
		public static void Quit() { PlayerPrefs.Save(); QuitRequested = true; }
		public static bool QuitRequested { get; set; }
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>Unloads the running scene (but what DontDestroyOnLoad kept) and loads the scene file.</summary>
		public static void LoadLevel(string name)
		{
			Engine.UnloadScene();
			loadedLevelName = name;
			Engine.levelLoadTime = Engine.time;
			ResourceFiles.LoadScene(name);
		}
		/// <summary>
		/// Loads the scene at once, before returning; Unity loads it over later frames and reports
		/// progress on the AsyncOperation.
		/// </summary>
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { ResourceFiles.LoadScene(name); return new AsyncOperation(); }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
		/// <summary>
		/// The fullscreen argument is ignored here; Unity also switches full screen mode.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "iPhone7,2";
		public static string deviceName { get; set; } = "Stand-in iPhone";
		public static string operatingSystem { get; set; } = "iPhone OS 8.1";
	}

	public enum iPhoneGeneration
	{
		Unknown, iPhone, iPhone3G, iPhone3GS, iPodTouch1Gen, iPodTouch2Gen, iPodTouch3Gen, iPad1Gen, iPhone4, iPodTouch4Gen, iPad2Gen,
		iPhone4S, iPad3Gen, iPhone5, iPodTouch5Gen, iPadMini1Gen, iPad4Gen, iPhone5C, iPhone5S, iPadAir1, iPadMini2Gen, iPhone6, iPhone6Plus,
		iPadMini3Gen, iPadAir2, iPhoneUnknown = 10001, iPadUnknown = 10002, iPodTouchUnknown = 10003, iPad5Gen = iPadAir1
	}
	public static class iPhone
	{
		public static iPhoneGeneration generation { get; set; } = iPhoneGeneration.iPhone6;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
		public int tapCount;
	}

	/// <summary>Input for one frame, set by the player's key and touch commands.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<Touch> touches = new List<Touch>();
		static bool mouseDown;
		static readonly Queue<Action> next = new Queue<Action>();

		static Input()
		{
			Engine.FrameStart += () =>
			{
				// what was pressed for one frame is released in the next, and up for that frame only
				up.Clear();
				foreach (var k in down) up.Add(k);
				down.Clear();
				mouseDown = false;
				touches.Clear();
				while (next.Count > 0) next.Dequeue()();
			};
			Engine.Resetting += () => { down.Clear(); up.Clear(); touches.Clear(); next.Clear(); mouseDown = false; };
		}

		/// <summary>The key is down during the next frame, and up in the one after.</summary>
		public static void PressKey(KeyCode key) { next.Enqueue(() => down.Add(key)); }
		/// <summary>A touch (and mouse press) at the screen point during the next frame.</summary>
		public static void PressTouch(Vector2 point)
		{
			next.Enqueue(() =>
			{
				mousePosition = point;
				mouseDown = true;
				// Each touch lasts one frame with phase Began and is gone in the next; in Unity a
				// touch passes through Moved or Stationary to Ended.
				touches.Add(new Touch { fingerId = 0, position = point, phase = TouchPhase.Began, tapCount = 1 });
			});
		}

		public static Vector3 mousePosition { get; private set; }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key) && !down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}

namespace UnityEngine.Profiling
{
	// what `using UnityEngine.Profiling;` names; nothing in it is called
	public static class Profiler
	{
	}
}

namespace UnityEngine
{
	/// <summary>Reaches no address: it is done at once when Application.internetReachability says the device is on line.</summary>
	public sealed class Ping
	{
		public Ping(string address) { ip = address; }
		public string ip { get; private set; }
		public bool isDone { get { return Application.internetReachability != NetworkReachability.NotReachable; } }
		public int time { get { return isDone ? 1 : -1; } }
	}

	/// <summary>iOS local notifications (Unity 4): kept in a list, nothing is shown.</summary>
	public sealed class LocalNotification
	{
		public DateTime fireDate { get; set; }
		public string alertBody { get; set; }
	}

	public static class NotificationServices
	{
		static readonly List<LocalNotification> scheduled = new List<LocalNotification>();
		public static LocalNotification[] scheduledLocalNotifications { get { return scheduled.ToArray(); } }
		public static void ScheduleLocalNotification(LocalNotification notification) { scheduled.Add(notification); }
		public static void CancelAllLocalNotifications() { scheduled.Clear(); }
		/// <summary>
		/// Does nothing here; Unity empties the list of received notifications.
		/// </summary>
		public static void ClearLocalNotifications() { }
	}
}
