// Stands in for the Unity engine: Input, fed by the host (EngineHost.SetMouse, PressKey) once a frame.
// Mouse position in Unity's screen convention (origin bottom-left); as on Android, the held mouse is also one touch.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
		PageUp = 280, PageDown = 281, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Input
	{
		static float nextX, nextY, x, y, prevX, prevY;
		static bool nextDown, down, wasDown;
		static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();

		internal static void Set(float guiX, float guiY, bool isDown) { nextX = guiX; nextY = guiY; nextDown = isDown; }
		internal static void Press(KeyCode key) { nextKeys.Add(key); }

		internal static void NextFrame()
		{
			prevX = x; prevY = y; wasDown = down;
			x = nextX; y = nextY; down = nextDown;
			keys.Clear();
			keys.UnionWith(nextKeys);
			nextKeys.Clear();
		}

		internal static void Reset()
		{
			nextX = nextY = x = y = prevX = prevY = 0f;
			nextDown = down = wasDown = false;
			keys.Clear();
			nextKeys.Clear();
		}

		internal static bool mouseUpThisFrame { get { return wasDown && !down; } }
		internal static Vector2 guiMouse { get { return new Vector2(x, y); } }

		public static Vector3 mousePosition { get { return new Vector3(x, Screen.height - y, 0f); } }
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down && !wasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && wasDown && !down; }

		// This frame's mouse movement in pixels times 0.1 (Unity's default sensitivity); Mouse Y is positive upward.
		public static float GetAxis(string axisName)
		{
			if (axisName == "Mouse X") return (x - prevX) * 0.1f;
			if (axisName == "Mouse Y") return (prevY - y) * 0.1f;
			return 0f;
		}

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

		// One touch from the press frame to the release frame: Began, then Moved or Stationary, then Ended.
		public static int touchCount { get { return down || wasDown ? 1 : 0; } }
		public static Touch GetTouch(int index)
		{
			TouchPhase phase = !wasDown ? TouchPhase.Began : !down ? TouchPhase.Ended
				: x != prevX || y != prevY ? TouchPhase.Moved : TouchPhase.Stationary;
			return new Touch { position = mousePosition, deltaPosition = new Vector2(x - prevX, prevY - y), phase = phase };
		}
	}
}
