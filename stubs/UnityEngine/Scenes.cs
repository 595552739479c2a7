// Stand-in for the Unity engine's resources, scene loading and immediate-mode GUI.
// Resources.Load(path) and the scenes read the text files under src/Assets/Resources (ResourceFiles);
// IMGUI draws nothing: a button returns true once after the player's "gui <text>" command, the other
// controls return their input value.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return ResourceFiles.Load(path, typeof(Object)); }
		public static Object Load(string path, Type type) { return ResourceFiles.Load(path, type); }
		public static T Load<T>(string path) where T : Object { return ResourceFiles.Load(path, typeof(T)) as T; }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		public TextAsset(byte[] bytes) { this.bytes = bytes; text = System.Text.Encoding.UTF8.GetString(bytes); }
		public string text { get; private set; }
		public byte[] bytes { get; private set; }
	}

	public static class GUI
	{
		internal static readonly HashSet<string> pressed = new HashSet<string>();
		/// <summary>The button with this text returns true the next time it is drawn.</summary>
		public static void Press(string text) { pressed.Add(text); }
		internal static bool Take(string text) { return text != null && pressed.Remove(text); }
		public static bool Button(Rect position, string text) { return Take(text); }
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text) { }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
	}

	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Take(text); }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
