// Part of the stand-in for the Unity engine: Transform (a node's place in the tree, with local and world
// position, rotation and scale) and RectTransform.
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Transform tree whose world position, rotation and scale are worked out through the parent
	/// chain on each read.
	/// </summary>
	public class Transform : Component {
		Transform parentValue;
		readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		internal void TakeOver(Transform old) {
			localPosition = old.localPosition;
			localRotation = old.localRotation;
			localScale = old.localScale;
			parentValue = old.parentValue;
			if (parentValue != null) {
				parentValue.children[parentValue.children.IndexOf(old)] = this;
			}
			foreach (Transform child in old.children) {
				child.parentValue = this;
				children.Add(child);
			}
		}

		public Transform parent {
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public Transform root { get { return parentValue == null ? this : parentValue.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		/// <summary>
		/// Matches only direct children by exact name, unlike Unity, which also follows paths such
		/// as "a/b".
		/// </summary>
		public Transform Find(string childName) {
			foreach (Transform child in children) {
				if (child.gameObject.name == childName) {
					return child;
				}
			}
			return null;
		}

		internal void Detach() {
			if (parentValue != null) {
				parentValue.children.Remove(this);
				parentValue = null;
			}
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			Vector3 worldPosition = position, scale = lossyScale;
			Quaternion worldRotation = rotation;
			Detach();
			parentValue = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			}
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = newParent == null ? new Vector3(1, 1, 1) : newParent.lossyScale;
				localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
			}
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentValue == null ? local : parentValue.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 inParent = parentValue == null ? point : parentValue.InverseTransformPoint(point);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public Vector3 position {
			get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
			set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
			set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 lossyScale {
			get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
		}

		public void Rotate(Vector3 axis, float angle) {
			localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion turn = Quaternion.AngleAxis(angle, axis);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// Maps straight onto localPosition, ignoring anchors and pivot, unlike Unity, which
		/// measures from the anchor point.
		/// </summary>
		public Vector2 anchoredPosition {
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}
}
