// Stand-in of Unity's Input: key and mouse state that the host or a test sets through StandIn. For running Lorbetor off the engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static private readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static private readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static private readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static private readonly HashSet<KeyCode> s_PressQueue = new HashSet<KeyCode>();
		static private readonly HashSet<KeyCode> s_ReleaseQueue = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		/// <summary>
		/// Always true in this stub, whereas Unity reports whether a mouse is actually connected.
		/// </summary>
		public static bool mousePresent { get { return true; } }
		/// <summary>The characters typed this frame: those of the keys that went down (Shift held: capitals; Control or Command held: none, the keys make a shortcut), '\b' for Backspace, '\n' for Return.</summary>
		public static string inputString { get; private set; } = string.Empty;
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }
		/// <summary>
		/// Always 0 here, so code that reads touches never sees one; Unity counts the fingers on
		/// the screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static bool multiTouchEnabled { get; set; }
		public static Vector2 compositionCursorPos { get; set; }

		// the mouse's move since the last frame, in pixels; the mouse axes are this times their sensitivity (0.1), as in Unity's default input settings
		private const float k_MouseSensitivity = 0.1f;
		static private Vector3 s_LastMousePosition;
		static private Vector3 s_MouseDelta;

		internal static void Press(KeyCode key) { s_PressQueue.Add(key); }
		internal static void Release(KeyCode key) { s_ReleaseQueue.Add(key); }

		internal static void BeginFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyCode key in s_PressQueue)
				if (s_Held.Add(key))
					s_Down.Add(key);
			foreach (KeyCode key in s_ReleaseQueue)
				if (s_Held.Remove(key))
					s_Up.Add(key);
			s_PressQueue.Clear();
			s_ReleaseQueue.Clear();
			inputString = Typed();
			s_MouseDelta = mousePosition - s_LastMousePosition;
			s_LastMousePosition = mousePosition;
		}

		/// <summary>Whether Control or Command is held, which makes the keys pressed with it a shortcut.</summary>
		internal static bool shortcutHeld { get { return GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl) || GetKey(KeyCode.LeftCommand) || GetKey(KeyCode.RightCommand); } }

		static private string Typed()
		{
			bool shift = GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift);
			string typed = string.Empty;
			if (shortcutHeld)
				return typed;
			foreach (KeyCode key in s_Down)
			{
				if (key == KeyCode.Backspace)
					typed += '\b';
				else if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
					typed += '\n';
				else if (key >= KeyCode.Space && key <= KeyCode.Tilde)
					typed += shift ? char.ToUpperInvariant((char) key) : (char) key;
			}
			return typed;
		}

		internal static void Clear()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_PressQueue.Clear();
			s_ReleaseQueue.Clear();
			inputString = string.Empty;
			mousePosition = Vector3.zero;
			mouseScrollDelta = Vector2.zero;
			s_LastMousePosition = Vector3.zero;
			s_MouseDelta = Vector3.zero;
		}

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Parse(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		/// <summary>
		/// All three button queries give false for any name in this stub, while Unity reads the
		/// virtual buttons defined in the Input Manager settings.
		/// </summary>
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }

		/// <summary>
		/// The raw value is returned unchanged, so keyboard axes jump straight between -1, 0 and 1;
		/// Unity's GetAxis smooths them in and out over a few frames by the axis gravity and
		/// sensitivity.
		/// </summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
				case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
				case "Mouse ScrollWheel": return mouseScrollDelta.y;
				case "Mouse X": return s_MouseDelta.x * k_MouseSensitivity;
				case "Mouse Y": return s_MouseDelta.y * k_MouseSensitivity;
				// An unknown axis name gives 0 here, whereas Unity throws an ArgumentException for
				// an axis that is not set up.
				default: return 0;
			}
		}

		static private KeyCode Parse(string name)
		{
			KeyCode key;
			if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
				name = char.IsDigit(name[0]) ? "Alpha" + name : name.ToUpperInvariant();
			// An unknown key name becomes KeyCode.None here, so the string queries just report
			// false; Unity throws an ArgumentException for a key name it does not know.
			return System.Enum.TryParse(name.Replace(" ", string.Empty), true, out key) ? key : KeyCode.None;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42,
		Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112,
		Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
		Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
		JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335,
		JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339
	}
}
