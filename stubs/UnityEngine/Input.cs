// Stand-in for the Unity engine: input. The touch screen is a device: it reports the taps that the host feeds
// (EngineHost.Tap) as one touch, and as the mouse's left button; no key is ever pressed.
using System;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum IMECompositionMode { Auto, On, Off }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}


	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
		static readonly System.Collections.Generic.Queue<Vector2> s_taps = new System.Collections.Generic.Queue<Vector2>();
		static Touch[] s_touches = new Touch[0];
		static Vector2 s_position;
		internal static void Feed(Vector2 position) { s_taps.Enqueue(position); }
		// Called at the start of each frame: a touch that began last frame ends now; the next fed tap begins.
		internal static void NextFrame()
		{
			if (s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Began)
				s_touches = new[] { new Touch { position = s_position, phase = TouchPhase.Ended, tapCount = 1, deltaTime = Time.deltaTime } };
			else if (s_taps.Count > 0)
			{
				s_position = s_taps.Dequeue();
				s_touches = new[] { new Touch { position = s_position, phase = TouchPhase.Began, tapCount = 1, deltaTime = Time.deltaTime } };
			}
			else s_touches = new Touch[0];
		}
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { if (index < 0 || index >= s_touches.Length) throw new ArgumentException("Index out of bounds."); return s_touches[index]; }
		public static Vector3 mousePosition { get { return s_position; } }
		/// <summary>
		/// Always zero here; Unity reports the device's accelerometer.
		/// </summary>
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
		public static bool anyKey { get { return false; } }
		public static bool anyKeyDown { get { return false; } }
		public static string inputString { get { return ""; } }
		public static IMECompositionMode imeCompositionMode { get; set; }
		public static string compositionString { get { return ""; } }
		public static Vector2 compositionCursorPos { get; set; }
		/// <summary>
		/// Keys, buttons and axes never report input here, whereas Unity reads them from the
		/// devices.
		/// </summary>
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKey(string name) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetKeyUp(string name) { return false; }
		/// <summary>
		/// True only in the frame a fed tap begins, so it matches GetMouseButtonDown; in Unity it
		/// stays true for every frame the button is held.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Began; }
		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button); }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Ended; }
		public static bool GetButton(string name) { return false; }
		public static bool GetButtonDown(string name) { return false; }
		public static bool GetButtonUp(string name) { return false; }
		public static float GetAxis(string name) { return 0f; }
		public static float GetAxisRaw(string name) { return 0f; }
		public static void ResetInputAxes() { }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36,
		Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61,
		Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply,
		KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals, UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl,
		LeftControl, RightAlt, LeftAlt, RightCommand, RightApple = 309, LeftCommand, LeftApple = 310, LeftWindows, RightWindows, AltGr, Help = 315, Print, SysReq, Break, Menu,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

}
