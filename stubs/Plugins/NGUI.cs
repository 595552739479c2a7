// Stand-in for NGUI (Tasharen Entertainment's UI library): the widgets hold their values, nothing is drawn.
// A click is NGUI's "OnClick" message to the clicked object (the player's click command sends it);
// UIButtonMessage forwards it, UIButton runs its onClick list, UISlider fires onChange when its value
// changes, UIGrid lays out its active children by cell size, UICenterOnChild centres a child.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();
	readonly Callback callback;
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate() { }
	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public void Execute()
	{
		if (callback != null) callback();
		else if (target != null) target.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (var d in list.ToArray()) d.Execute();
	}
	public static EventDelegate Add(List<EventDelegate> list, Callback call) { var d = new EventDelegate(call); list.Add(d); return d; }
	public static void Set(List<EventDelegate> list, Callback call) { list.Clear(); Add(list, call); }
}

public class UIRect : MonoBehaviour
{
	public float alpha { get; set; } = 1f;
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;
	public Pivot pivot = Pivot.Center;
}

public class UILabel : UIWidget
{
	string mText = "";
	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize = 16;
	public Font trueTypeFont;
}

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public Flip flip = Flip.Nothing;
	public Type type;
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public string spriteName = "";
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Material material;
	public Rect uvRect = new Rect(0, 0, 1, 1);
}

public class UIPanel : UIRect
{
	public int depth;
	public Vector4 baseClipRegion;
	public void Refresh() { }
}

public class UISlider : UIWidget
{
	public static UISlider current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public int numberOfSteps;
	float mValue = 1f;

	/// <summary>Setting the value fires onChange when it changes, as NGUI does.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (v == mValue) return;
			mValue = v;
			var before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}

public class UIPopupList : UIWidget
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mSelected;
	public string value
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			var before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}

/// <summary>Lays out its active children in rows of maxPerLine cells (0 = one line).</summary>
public class UIGrid : UIWidget
{
	public enum Arrangement { Horizontal, Vertical }
	public Arrangement arrangement;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool hideInactive = true;
	public bool sorted;
	public bool repositionNow;

	public void Reposition()
	{
		int x = 0, y = 0;
		var children = transform.Cast<Transform>().Where(t => !hideInactive || t.gameObject.activeSelf).ToList();
		if (sorted) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		foreach (var t in children)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
		repositionNow = false;
	}
}

public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

/// <summary>Moves a panel to a target position (at once: the spring's motion is art).</summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();
	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		go.transform.localPosition = pos;
		if (sp.onFinished != null) sp.onFinished();
		return sp;
	}
}

/// <summary>Centres the scroll list on one of its children; the centred child is centeredObject.</summary>
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public GameObject centeredObject { get; private set; }

	/// <summary>As NGUI's Recenter at start: the list starts on its first child.</summary>
	void Start() { if (centeredObject == null && transform.childCount > 0) CenterOn(transform.GetChild(0)); }

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		centeredObject = target.gameObject;
		// the panel (this object's parent list) moves so that the child sits at the centre
		var panel = transform.parent != null ? transform.parent : transform;
		var offset = transform.localPosition + target.localPosition;
		SpringPanel.Begin(panel.gameObject, panel.localPosition - offset, springStrength);
		if (onFinished != null) onFinished();
	}
	public void Recenter()
	{
		Transform nearest = null;
		float best = float.MaxValue;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			float d = (transform.parent != null ? transform.parent.localPosition + transform.localPosition + t.localPosition : t.localPosition).sqrMagnitude;
			if (d < best) { best = d; nearest = t; }
		}
		CenterOn(nearest);
	}
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
	public Side side = Side.Center;
	public Vector2 relativeOffset;
	public bool runOnlyOnce = true;
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
	public int activeHeight { get { return manualHeight; } }

	/// <summary>As NGUI does: the UI's pixels are scaled so that the active height fills the screen's two units.</summary>
	void Awake() { transform.localScale = Vector3.one * (2f / activeHeight); }
}

public class UIButton : UIWidget
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public bool isEnabled = true;

	void OnClick()
	{
		if (!isEnabled) return;
		var before = current;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = before; }
	}
}

/// <summary>On OnClick sends functionName (with the clicked object) to target, or to itself.</summary>
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }
	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnClick()
	{
		if (!enabled || trigger != Trigger.OnClick || string.IsNullOrEmpty(functionName)) return;
		var go = target != null ? target : gameObject;
		if (includeChildren) go.BroadcastMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;
	public string value { set { var label = GetComponent<UILabel>(); if (label != null) label.text = value; } }
	void OnEnable() { if (!string.IsNullOrEmpty(key)) value = Localization.Get(key); }
}

public class UICamera : MonoBehaviour
{
	public delegate void OnScreenResize();
	public static OnScreenResize onScreenResize;
	public static GameObject hoveredObject;

	/// <summary>What NGUI does on a tap: the OnClick message to the object.</summary>
	public static void Click(GameObject go)
	{
		hoveredObject = go;
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}
}

public static class NGUITools
{
	/// <summary>Instantiates the prefab under the parent, keeping its local placement and layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.name = prefab.name;
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = prefab.transform.localPosition;
			go.transform.localRotation = prefab.transform.localRotation;
			go.transform.localScale = prefab.transform.localScale;
			go.layer = parent.layer;
		}
		return go;
	}
	public static GameObject AddChild(GameObject parent) { var go = new GameObject("GameObject"); if (parent != null) go.transform.SetParent(parent.transform, false); return go; }
	public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
	public static void Destroy(UnityEngine.Object obj) { UnityEngine.Object.Destroy(obj); }
}

/// <summary>
/// NGUI's localization: Get reads the CSV resource "Localization" (KEY,English,…) when there is one,
/// and answers the key itself otherwise.
/// </summary>
public static class Localization
{
	static Dictionary<string, string[]> table;
	static string[] languages = { "English" };
	public static string language { get; set; } = "English";

	static void Load()
	{
		if (table != null) return;
		table = new Dictionary<string, string[]>();
		var asset = Resources.Load<TextAsset>("Localization");
		if (asset == null) return;
		var lines = asset.text.Replace("\r", "").Split('\n');
		languages = SplitCsv(lines[0]).Skip(1).ToArray();
		foreach (var line in lines.Skip(1))
		{
			var cells = SplitCsv(line);
			if (cells.Count > 1) table[cells[0]] = cells.Skip(1).ToArray();
		}
	}

	static List<string> SplitCsv(string line)
	{
		var cells = new List<string>();
		var cell = new System.Text.StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
				else if (c == '"') quoted = false;
				else cell.Append(c);
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { cells.Add(cell.ToString()); cell.Clear(); }
			else cell.Append(c);
		}
		cells.Add(cell.ToString());
		return cells;
	}

	public static string Get(string key)
	{
		if (key == null) return null;
		Load();
		int index = Array.IndexOf(languages, language);
		if (table.TryGetValue(key, out var values) && index >= 0 && index < values.Length && values[index].Length > 0)
			return values[index].Replace("\\n", "\n");
		return key;
	}
	public static bool Exists(string key) { Load(); return table.ContainsKey(key); }
}
