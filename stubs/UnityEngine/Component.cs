// Stand-in for the Unity engine (Component, Behaviour, MonoBehaviour): lookups through the owner,
// enabling, coroutines, Invoke and the legacy shortcuts (.audio, .animation, .renderer, …).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		internal bool awoken, enableSent;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string t) { return gameObject.CompareTag(t); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName) { gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value) { gameObject.BroadcastMessage(methodName, value); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, value, options); }

		// the legacy shortcuts of Unity 4
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Light light { get { return GetComponent<Light>(); } }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				Engine.EnabledChanged(this);
			}
		}
		internal void SetEnabledRaw(bool value) { isEnabled = value; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal bool started;

		/// <summary>Unity's serializer gives a script's serialized arrays and lists an empty value, never null.</summary>
		protected MonoBehaviour()
		{
			foreach (var f in SerializedCollections(GetType()))
			{
				if (f.GetValue(this) != null) continue;
				if (f.FieldType.IsArray) f.SetValue(this, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else f.SetValue(this, Activator.CreateInstance(f.FieldType));
			}
		}

		static readonly Dictionary<Type, System.Reflection.FieldInfo[]> serializedCollections = new Dictionary<Type, System.Reflection.FieldInfo[]>();

		// A script type's serialized array and list fields, looked up once a type.
		static System.Reflection.FieldInfo[] SerializedCollections(Type type)
		{
			lock (serializedCollections)
			{
				if (!serializedCollections.TryGetValue(type, out var fields))
				{
					fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
						.Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
							&& (f.FieldType.IsArray || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))))
						.ToArray();
					serializedCollections[type] = fields;
				}
				return fields;
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// This stub does not check whether the object is active, so a coroutine starts on an
			// inactive object here, whereas Unity logs an error and does not start it.
			if (routine == null) throw new NullReferenceException("routine is null");
			var co = new Coroutine(this, routine);
			coroutines.Add(co);
			co.Step(Engine.Phase.Start);
			return co;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (method == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
			var co = StartCoroutine(routine);
			co.methodName = methodName;
			return co;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var co in coroutines.Where(c => c.routine == routine).ToList()) co.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (var co in coroutines.Where(c => c.methodName == methodName).ToList()) co.Stop(); }
		public void StopAllCoroutines() { foreach (var co in coroutines.ToList()) co.Stop(); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
		public bool IsInvoking() { return Engine.IsInvoking(this, null); }

	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; } = true;
		/// <summary>
		/// progress is only ever 0 or 1 here, unlike Unity, where it rises gradually while the
		/// operation loads.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested ones run inside) and what it waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		Func<bool> waitUntil;
		Engine.Phase resumeIn;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		/// <summary>Runs the coroutine in the given phase if what it waits for is over.</summary>
		internal void Step(Engine.Phase phase)
		{
			if (done) return;
			if (phase != Engine.Phase.Start)
			{
				if (resumeIn != phase) return;
				if (waitUntil != null && !waitUntil()) return;
			}
			waitUntil = null;
			while (stack.Count > 0)
			{
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Stop(); Engine.Report(e); return; }
				if (done) return;
				if (!more) { stack.Pop(); continue; }
				var current = top.Current;
				resumeIn = Engine.Phase.Update;
				switch (current)
				{
					case null: return;
					case WaitForSeconds w:
						float until = Time.time + w.seconds;
						waitUntil = () => Time.time >= until - 1e-5f;
						return;
					case WaitForEndOfFrame _: resumeIn = Engine.Phase.EndOfFrame; return;
					case WaitForFixedUpdate _: resumeIn = Engine.Phase.Fixed; return;
					case Coroutine other: waitUntil = () => other.done; return;
					case AsyncOperation op: waitUntil = () => op.isDone; return;
					case CustomYieldInstruction custom: waitUntil = () => !custom.keepWaiting; return;
					case IEnumerator nested: stack.Push(nested); continue;
					default: return;
				}
			}
			done = true;
			owner.coroutines.Remove(this);
		}
	}
}
