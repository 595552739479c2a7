// Stand-in for the Unity engine (UnityEngine.Object): names, destruction at the end of the frame,
// a destroyed object compares equal to null, Instantiate as a deep copy of the hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates UnityEngine.Object: an object counts as null once it is flagged destroyed, through
	/// ==, the bool conversion and Equals. Destroy hands the object to Engine. Instantiate goes
	/// through Cloner, which copies a GameObject, or the whole GameObject of a component. Cloner
	/// then points fields that refer inside the copied hierarchy at the copies before it activates
	/// the root.
	/// </summary>
	public class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		/// <summary>
		/// Gives the short type name, as "Cube (GameObject)"; Unity gives the full one, as "Cube
		/// (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override int GetHashCode() { return instanceId; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null)) return;
			Engine.ScheduleDestroy(obj, delay);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!ReferenceEquals(obj, null)) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj) { Engine.KeepOnLoad(obj); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in Engine.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
			}
			return found.ToArray();
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var copy = Cloner.Clone(original, null);
			var t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
	}

	/// <summary>Deep copy of a hierarchy; fields that point inside the copied hierarchy are pointed at the copy's own objects.</summary>
	static class Cloner
	{
		public static Object Clone(Object original, Transform parent)
		{
			if (original is GameObject go) return CloneHierarchy(go, parent);
			if (original is Component c)
			{
				var copy = CloneHierarchy(c.gameObject, parent);
				int index = c.gameObject.components.IndexOf(c);
				return copy.components[index];
			}
			if (original is ICloneableAsset asset) return asset.CloneAsset();
			var other = (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			other.destroyed = false;
			other.name = original.name + "(Clone)";
			return other;
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent)
		{
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var root = CopyObjects(source, map);
			root.name = source.name + "(Clone)";
			// fields are remapped once all copies exist
			foreach (var pair in map.ToList())
				if (pair.Key is Component src && !(src is Transform))
					CopyFields(src, (Component)pair.Value, map);
			root.transform.localPosition = source.transform.localPosition;
			root.transform.SetParent(parent, false);
			if (parent == null) Engine.RegisterRoot(root);
			Engine.Activate(root);
			return root;
		}

		static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name, false);
			map[source] = copy;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.selfActive = source.activeSelf;
			var t = copy.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			map[source.transform] = t;
			foreach (var comp in source.components)
			{
				if (comp is Transform) continue;
				var clone = (Component)Activator.CreateInstance(comp.GetType(), true);
				clone.gameObject = copy;
				copy.components.Add(clone);
				map[comp] = clone;
			}
			foreach (Transform child in source.transform)
			{
				var childCopy = CopyObjects(child.gameObject, map);
				childCopy.transform.SetParentRaw(t);
			}
			return copy;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (var type = src.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Copies every instance field, including private ones without SerializeField.
					// Unity's Instantiate copies serialized fields only, so the other fields keep
					// their defaults there.
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			if (src is Behaviour b) ((Behaviour)dst).SetEnabledRaw(b.enabled);
			if (dst is IAfterClone after) after.AfterClone(src);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			if (value is Array array && !array.GetType().GetElementType().IsPrimitive)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			if (value is Array primitives) return primitives.Clone();
			var type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) list.Add(Remap(item, map));
				return list;
			}
			if (type.IsClass && type.IsSerializable && !(value is string) && !(value is Delegate))
			{
				// a [Serializable] class is held by value, as Unity serializes it
				var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly) f.SetValue(copy, Remap(f.GetValue(value), map));
				return copy;
			}
			return value;
		}
	}

	interface ICloneableAsset { Object CloneAsset(); }
	interface IAfterClone { void AfterClone(Component source); }
}
