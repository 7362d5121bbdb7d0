// Part of the stand-in for the Unity engine: GameObject, a named node holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isAsset;
		internal bool keptOnLoad;
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			Attach(transform);
			EngineHost.Register(this);
		}

		void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
		}

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy {
			get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (activeSelfValue == value) {
				return;
			}
			activeSelfValue = value;
			if (value) {
				EngineHost.Awaken(this);
			} else {
				EngineHost.StopCoroutinesUnder(this);
			}
		}

		public T AddComponent<T>() where T : Component {
			if (typeof(T) == typeof(RectTransform)) {
				if (!(transform is RectTransform)) {
					var rect = new RectTransform();
					rect.gameObject = this;
					components[components.IndexOf(transform)] = rect;
					rect.TakeOver(transform);
					transform = rect;
				}
				return (T)(Component)transform;
			}
			var c = AddComponentQuiet(typeof(T));
			EngineHost.Awaken(c);
			return (T)c;
		}

		internal Component AddComponentQuiet(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		internal void RemoveComponent(Component c) {
			components.Remove(c);
		}

		public T GetComponent<T>() where T : class {
			foreach (Component c in components) {
				if (c is T && !c.destroyed) {
					return c as T;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : class {
			// The stub only checks this object's own active flag, so a child under an inactive
			// parent is still searched, unlike Unity, which returns components only from objects
			// active in the hierarchy.
			if (!activeSelfValue) {
				return null;
			}
			T found = GetComponent<T>();
			for (int i = 0; found == null && i < transform.childCount; i++) {
				found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
			}
			return found;
		}
	}
}
