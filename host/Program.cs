// The player: does the engine's part for the app. It loads a scene, runs frames in virtual time, at most as fast
// as real time passes (as a device does: the song clock reads the system clock), and reads commands from a
// script or standard input, one a line:
//   wait <seconds> · click <object path> · slide <object path> <value> · type <object path> <text> · key <KeyCode> · touch <x> <y>
//   gui <button text> · show [object path] · quit
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

static class Player
{
	static int Main(string[] args)
	{
		string scene = "Main", script = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
			else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
			else { Console.Error.WriteLine("usage: player [--scene Main] [--script file]"); return 2; }
		}
		Application.LoadLevel(scene);
		Frame();
		var input = script != null ? new StreamReader(script) : Console.In;
		string line;
		while (!Application.QuitRequested && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			try { if (!Run(line)) break; }
			catch (Exception e) { Console.WriteLine("! " + line + ": " + e.Message); }
		}
		PlayerPrefs.Save();
		return 0;
	}

	static bool Run(string line)
	{
		var parts = line.Split(new[] { ' ' }, 2);
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0])
		{
			case "wait":
				for (int frames = Mathf.Max(1, Mathf.RoundToInt(float.Parse(arg, CultureInfo.InvariantCulture) / Engine.FrameDelta)); frames > 0; frames--) Frame();
				return true;
			case "click": UICamera.Click(Find(arg)); break;
			case "slide":
			{
				int space = arg.LastIndexOf(' ');
				var slider = Find(arg.Substring(0, space)).GetComponent<UISlider>();
				slider.value = float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture);
				break;
			}
			case "type":
			{
				// the path is the longest part before a space that names an active object; the rest is typed into its label
				int space = arg.LastIndexOf(' ');
				while (space > 0 && GameObject.Find(arg.Substring(0, space)) == null) space = arg.LastIndexOf(' ', space - 1);
				Find(arg.Substring(0, space)).GetComponent<UILabel>().text = arg.Substring(space + 1);
				break;
			}
			case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); break;
			case "touch":
			{
				var xy = arg.Split(' ');
				Input.PressTouch(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
				break;
			}
			case "gui": GUI.Press(arg); break;
			case "show": Console.Write(Show(arg)); return true;
			case "quit": return false;
			default: Console.WriteLine("! unknown command: " + line); return true;
		}
		Frame();
		return true;
	}

	static DateTime started = DateTime.Now;

	// One frame, once real time has caught up with it.
	static void Frame()
	{
		Engine.Step();
		TimeSpan ahead = started.AddSeconds(Time.realtimeSinceStartup) - DateTime.Now;
		if (ahead > TimeSpan.Zero) System.Threading.Thread.Sleep(ahead);
	}

	static GameObject Find(string path)
	{
		var go = GameObject.Find(path);
		if (go == null) throw new ArgumentException("no active object " + path);
		return go;
	}

	/// <summary>The stand-in's screen: the active objects under the path, with their labels, sprites and sliders.</summary>
	public static string Show(string path)
	{
		var text = new StringBuilder();
		var roots = path.Length == 0 ? Engine.RootObjects() : new[] { Find(path) };
		foreach (var root in roots) Show(root.transform, 0, text);
		return text.ToString();
	}

	static void Show(Transform t, int depth, StringBuilder text)
	{
		if (!t.gameObject.activeSelf) return;
		text.Append(new string(' ', depth * 2)).Append(t.name);
		var label = t.GetComponent<UILabel>();
		if (label != null && label.enabled) text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		var sprite = t.GetComponent<UISprite>();
		if (sprite != null && sprite.enabled) text.Append(" [").Append(sprite.spriteName).Append(']');
		var slider = t.GetComponent<UISlider>();
		if (slider != null) text.Append(" <").Append(slider.value.ToString("0.###", CultureInfo.InvariantCulture)).Append('>');
		var mesh = t.GetComponent<TextMesh>();
		if (mesh != null) text.Append(" '").Append(mesh.text).Append('\'');
		text.Append('\n');
		foreach (Transform child in t) Show(child, depth + 1, text);
	}
}
