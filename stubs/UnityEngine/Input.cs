// Part of the stand-in for the Unity engine: Input, fed by the host (EngineHost.SetMouse, PressKey).
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		internal static bool mouseHeld, mouseHeldLastFrame;
		internal static float axisX, axisY;
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseHeld && !mouseHeldLastFrame; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }

		/// <summary>
		/// Gives 0 with button 0 up, unlike Unity, whose mouse axes follow the pointer alone.
		/// </summary>
		public static float GetAxis(string axisName) {
			if (!mouseHeld) {
				return 0f;
			}
			return axisName == "Mouse X" ? axisX : axisName == "Mouse Y" ? axisY : 0f;
		}
	}
}
