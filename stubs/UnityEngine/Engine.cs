// Stand-in for the Unity engine's player loop: the objects of the running scene, the messages of the
// frame (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI), coroutines, Invoke,
// Destroy at the end of the frame, and virtual time that steps by a fixed frame.
// Engine.Step() runs one frame; the tests and the player (host/) drive the app with it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>The length of one frame in virtual seconds.</summary>
		public const float FrameDelta = 1f / 60f;

		internal enum Phase { Start, Fixed, Update, EndOfFrame }

		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<GameObject> all = new List<GameObject>();
		static readonly List<Component> live = new List<Component>();
		static readonly HashSet<Object> kept = new HashSet<Object>();
		static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

		class InvokeEntry { public MonoBehaviour target; public string method; public double time; public float repeat; }

		internal static double time, unscaledTime, levelLoadTime;
		internal static int frameCount;
		internal static float timeScale = 1f;

		/// <summary>Exceptions thrown by the app's messages and coroutines (logged, as Unity does, and kept here).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>Called once a frame after LateUpdate and OnGUI (devices hook in here).</summary>
		public static event Action FrameEnd;
		/// <summary>Called at the start of each frame, before any message.</summary>
		public static event Action FrameStart;
		/// <summary>Called by Reset, so that devices and caches start anew.</summary>
		public static event Action Resetting;

		/// <summary>Forgets every object, the time and the pending work: a fresh start of the player.</summary>
		public static void Reset()
		{
			Resetting?.Invoke();
			// as when the player quits: the woken scripts get OnDestroy, then every object is gone
			foreach (var go in all.ToList()) foreach (var c in go.components.ToList()) if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
			foreach (var go in all.ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			roots.Clear(); all.Clear(); live.Clear(); kept.Clear(); pendingDestroy.Clear(); invokes.Clear(); Exceptions.Clear();
			time = unscaledTime = 0; frameCount = 0; timeScale = 1f;
			PlayerPrefs.Reload();
		}

		/// <summary>Runs frames until the given virtual seconds have passed.</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameDelta));
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			frameCount++;
			time += FrameDelta * timeScale;
			unscaledTime += FrameDelta;
			FrameStart?.Invoke();
			RunStarts();
			ForEachBehaviour("FixedUpdate");
			StepCoroutines(Phase.Fixed);
			RunStarts();
			ForEachBehaviour("Update");
			StepCoroutines(Phase.Update);
			RunInvokes();
			ForEachBehaviour("LateUpdate");
			ForEachBehaviour("OnGUI");
			try { FrameEnd?.Invoke(); } catch (Exception e) { Report(e); }
			StepCoroutines(Phase.EndOfFrame);
			RunDestroys();
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		/// <summary>Calls a message on a component, logging what it throws.</summary>
		internal static void Call(Component c, string message, object value = null)
		{
			try { Messages.Invoke(c, message, value, value != null); }
			catch (Exception e) { Report(e); }
		}

		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy; }

		static void RunStarts()
		{
			foreach (var c in live.ToArray())
				if (c is MonoBehaviour mb && !mb.started && Runs(mb))
				{
					mb.started = true;
					Call(mb, "Start");
				}
		}

		static void ForEachBehaviour(string message)
		{
			foreach (var c in live.ToArray())
				if (c is MonoBehaviour mb && mb.started && Runs(mb) && Messages.Has(mb, message)) Call(mb, message);
		}

		static void StepCoroutines(Phase phase)
		{
			foreach (var c in live.ToArray())
				if (c is MonoBehaviour mb && mb.coroutines.Count > 0 && !mb.destroyed && mb.gameObject.activeInHierarchy)
					foreach (var co in mb.coroutines.ToArray()) co.Step(phase);
		}

		static void RunInvokes()
		{
			foreach (var entry in invokes.ToArray())
			{
				if (entry.target.destroyed) { invokes.Remove(entry); continue; }
				if (entry.time > time + 1e-6 || !entry.target.gameObject.activeInHierarchy) continue;
				if (entry.repeat > 0) entry.time += entry.repeat; else invokes.Remove(entry);
				Call(entry.target, entry.method);
			}
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, time = time + delay, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(e => e.target == target && (method == null || e.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return invokes.Any(e => e.target == target && (method == null || e.method == method));
		}

		// ---- objects ----

		internal static void RegisterGameObject(GameObject go) { all.Add(go); }
		internal static void ForgetGameObject(GameObject go) { all.Remove(go); }
		internal static void RegisterRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
		internal static void UnregisterRoot(GameObject go) { roots.Remove(go); }
		internal static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed).ToArray(); }
		internal static IEnumerable<GameObject> AllGameObjects() { return all.Where(g => !g.destroyed).ToArray(); }
		/// <summary>The root objects of the running scene.</summary>
		public static GameObject[] RootObjects() { return Roots().ToArray(); }

		internal static void KeepOnLoad(Object obj)
		{
			var go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) kept.Add(go.transform.root.gameObject);
		}

		/// <summary>Destroys every root object that was not kept with DontDestroyOnLoad (loading a scene).</summary>
		internal static void UnloadScene()
		{
			foreach (var root in Roots())
				if (!kept.Contains(root)) DestroyNow(root);
		}

		/// <summary>Awake and OnEnable for a component whose object is active.</summary>
		internal static void Awaken(Component c)
		{
			if (c.destroyed || !c.gameObject.activeInHierarchy) return;
			if (!c.awoken)
			{
				c.awoken = true;
				live.Add(c);
				if (c is MonoBehaviour) Call(c, "Awake");
			}
			if (c is Behaviour b && b.enabled && !c.enableSent && !c.destroyed && c.gameObject.activeInHierarchy)
			{
				c.enableSent = true;
				if (c is MonoBehaviour) Call(c, "OnEnable");
				else if (c is IEngineAware aware) aware.OnEngineEnable();
			}
		}

		/// <summary>The object has become active: wake its components and its active children.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.destroyed || !go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) Awaken(c);
			foreach (Transform child in go.transform.Children())
				if (child.gameObject.selfActive) Activate(child.gameObject);
		}

		/// <summary>The object is about to become inactive: OnDisable, and its coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			DeactivateTree(go);
		}

		internal static void DeactivateTree(GameObject go)
		{
			foreach (var c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				Disable(c);
			}
			foreach (Transform child in go.transform.Children())
				if (child.gameObject.selfActive) DeactivateTree(child.gameObject);
		}

		static void Disable(Component c)
		{
			if (!c.enableSent) return;
			c.enableSent = false;
			if (c is MonoBehaviour) Call(c, "OnDisable");
			else if (c is IEngineAware aware) aware.OnEngineDisable();
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.destroyed || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
			if (b.enabled) Awaken(b); else Disable(b);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroy.Add((obj, time + delay));
		}

		static void RunDestroys()
		{
			foreach (var entry in pendingDestroy.ToArray())
			{
				if (entry.time > time + 1e-6) continue;
				pendingDestroy.Remove(entry);
				DestroyNow(entry.obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) DeactivateTree(go);
				DestroyTree(go);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				Disable(c);
				if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				live.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.Children()) DestroyTree(child.gameObject);
			foreach (var c in go.components.ToArray())
			{
				if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
				c.destroyed = true;
				live.Remove(c);
			}
			go.destroyed = true;
			roots.Remove(go);
			all.Remove(go);
			kept.Remove(go);
		}
	}

	/// <summary>An engine component (not a script) that wants to know when it is enabled or disabled.</summary>
	interface IEngineAware
	{
		void OnEngineEnable();
		void OnEngineDisable();
	}
}
