// Part of the stand-in for the Unity engine: the base of every engine object, with Unity's "fake null"
// (a destroyed object compares equal to null and is false as a bool), Instantiate, Destroy and
// DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Engine-object base with Unity's fake null and a tree-copying Instantiate.
	/// </summary>
	public class Object {
		static int lastInstanceId;
		internal readonly int instanceId = ++lastInstanceId;
		internal bool destroyed;
		public string name = string.Empty;

		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		/// <summary>
		/// Plain reference equality, so a destroyed object's Equals(null) gives false, unlike
		/// Unity, which gives true.
		/// </summary>
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return instanceId; }
		/// <summary>
		/// Gives the bare name, unlike Unity, which adds the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		public static T Instantiate<T>(T original) where T : Object {
			return Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return Instantiate(original, (Transform t) => { t.localPosition = position; t.localRotation = rotation; });
		}

		static T Instantiate<T>(T original, Action<Transform> place) where T : Object {
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, null, map);
			copy.name = source.name + "(Clone)";
			if (place != null) {
				place(copy.transform);
			}
			foreach (var pair in map) {
				if (pair.Key is Component) {
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			EngineHost.Awaken(copy);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name);
			copy.activeSelfValue = source.activeSelfValue;
			map[source] = copy;
			foreach (Component c in source.components) {
				Component cc = c is Transform ? (c is RectTransform ? copy.AddComponent<RectTransform>() : copy.transform) : copy.AddComponentQuiet(c.GetType());
				map[c] = cc;
			}
			Transform st = source.transform, ct = copy.transform;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			if (parent != null) {
				ct.SetParent(parent, false);
			}
			for (int i = 0; i < st.childCount; i++) {
				CopyTree(st.GetChild(i).gameObject, ct, map);
			}
			return copy;
		}

		// Scripts keep their serialized fields (public or [SerializeField]); engine parts keep all of
		// theirs. References into the copied tree point at the copies.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			bool script = from is MonoBehaviour && from.GetType().Assembly != typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || (script && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) {
						continue;
					}
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object) {
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			if (value is Array) {
				var copy = (Array)((Array)value).Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList && value.GetType().IsGenericType) {
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) {
					copy.Add(Remap(item, map));
				}
				return copy;
			}
			if (value != null && value.GetType().Assembly == typeof(Object).Assembly && value.GetType().IsClass && !(value is Delegate)) {
				// Engine events and the like: a copy starts without the listeners added at run time.
				return Activator.CreateInstance(value.GetType(), true);
			}
			// Other references, such as instances of the game's own classes, stay shared by
			// original and copy, unlike Unity, whose clone does not share them.
			return value;
		}

		public static void Destroy(Object obj, float t = 0f) {
			if (obj) {
				EngineHost.ScheduleDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj) {
			if (obj) {
				EngineHost.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			// Marks a child's root too, unlike Unity, which acts only on root objects.
			go.transform.root.gameObject.keptOnLoad = true;
		}
	}
}
