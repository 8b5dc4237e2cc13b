/*
 * Defines the actions a player can trigger, the modifier flags, and the HotKey struct that ties an
 * action code to a main key and an alternate key, each with its own modifiers. Every query polls
 * Unity's Input directly, so its result reflects the current frame's key state. The two sides are
 * checked independently. A side counts only when its key is not KeyCode.None and all of its
 * modifiers are held, so extra held modifiers never block it. The static modifier helpers rebuild
 * the held mask from the left and right modifier keys on every call.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// An action that the player triggers with a key. Each code is bound to keys in the hot key bindings.
	/// </summary>
	public enum HotKeyCode
	{
		Null = 0,
		/// <summary>
		/// Alias of Null; both are zero, which is the value of an unset code.
		/// </summary>
		None = Null,

		// Menus
		Enter,
		Return,
		Submit,
		Confirm,
		Back,
		Escape,
		Cancel,
		BackQuote,
		AltGr,
		SaveGame,
		MainMenu,
		EXIT_SAVE_SLOT,
		/// <summary>
		/// These aliases reuse existing values and add no new codes.
		/// </summary>
		ESCAPE = Escape,
		RETURN = Return,
		CANCEL = Cancel,

		// Build tools
		BuildToolGrab = EXIT_SAVE_SLOT + 1,
		BuildToolTrans,
		BuildToolRotate,
		BuildToolResize,
		BuildToolJoint,
		BuildToolErase,
		BuildToolPaint,

		// Build editing
		SelectAll,
		Delete,
		C,
		D,
		H,
		I,
		J,
		K,
		L,
		V,
		X,
		Y,
		Z,

		// Joints
		PenUp,
		PenDown,
		Leave,

		// Player hand on the keyboard
		Player_Move_Forward,
		Player_Move_Backward,
		Player_Move_Left,
		Player_Move_Right,
		Player_Throttle,
		Hand_Trigger,
		Hand_Button_1,
		Hand_Button_2
	}

	/// <summary>
	/// Modifier keys held with a key.
	/// </summary>
	[Flags]
	public enum ModifierMask
	{
		None = 0,
		Null = None,

		/// <summary>
		/// Each modifier is its own bit so several can be combined; for example, Shift | Control is
		/// 0x03.
		/// </summary>
		Shift = 0x01,
		Control = 0x02,
		Alt = 0x04,
		Command = 0x08,

		Ctrl = Control,
		Cmd = Command
	}

	/// <summary>
	/// The keys bound to a hot key code: a key with its modifiers, and an alternate key with its modifiers.
	/// </summary>
	[Serializable]
	public struct HotKey
	{
		public HotKeyCode code;
		public KeyCode key;
		public ModifierMask modifiers;
		public KeyCode altKey;
		public ModifierMask altModifiers;

		/// <summary>
		/// Only the main key is required. An alternate left as KeyCode.None never fires, because
		/// Held rejects it.
		/// </summary>
		public HotKey(HotKeyCode inCode, KeyCode inKey, ModifierMask inModifiers = ModifierMask.None, KeyCode inAltKey = KeyCode.None, ModifierMask inAltModifiers = ModifierMask.None)
		{
			code = inCode;
			key = inKey;
			modifiers = inModifiers;
			altKey = inAltKey;
			altModifiers = inAltModifiers;
		}

		/// <summary>
		/// If the key or the alternate key is held with its modifiers.
		/// </summary>
		public bool Get()
		{
			// Example: with key Z, modifier Control and no alternate, holding Ctrl+Z or
			// Ctrl+Shift+Z returns true and Z alone returns false; the empty alternate side is
			// skipped.
			return (Held(key, modifiers) && Input.GetKey(key)) || (Held(altKey, altModifiers) && Input.GetKey(altKey));
		}

		/// <summary>
		/// If the key or the alternate key went down this frame with its modifiers held.
		/// </summary>
		public bool GetDown()
		{
			return (Held(key, modifiers) && Input.GetKeyDown(key)) || (Held(altKey, altModifiers) && Input.GetKeyDown(altKey));
		}

		/// <summary>
		/// If the key or the alternate key went up this frame with its modifiers held.
		/// </summary>
		public bool GetUp()
		{
			return (Held(key, modifiers) && Input.GetKeyUp(key)) || (Held(altKey, altModifiers) && Input.GetKeyUp(altKey));
		}

		/// <summary>
		/// If the given key and modifiers are bound as the key (or the alternate key, if inbAlt).
		/// </summary>
		public bool Matches(KeyCode inKey, ModifierMask inModifiers, bool inbAlt)
		{
			// An empty key never matches, so two hot keys that both lack an alternate are not
			// reported as sharing a key.
			if (inKey == KeyCode.None)
				return false;
			// Unlike Held, this needs the modifiers to be equal, so Ctrl+Z and Ctrl+Shift+Z count
			// as different bindings.
			return inbAlt ? (altKey == inKey && altModifiers == inModifiers) : (key == inKey && modifiers == inModifiers);
		}

		static private bool Held(KeyCode inKey, ModifierMask inModifiers)
		{
			return inKey != KeyCode.None && GetModifiers(inModifiers);
		}

		#region Modifiers

		/// <summary>
		/// The modifier that the given key is, if it is one.
		/// </summary>
		static public ModifierMask GetModifierFlag(KeyCode inKey)
		{
			switch (inKey)
			{
				case KeyCode.LeftShift:
				case KeyCode.RightShift:
					return ModifierMask.Shift;
				case KeyCode.LeftControl:
				case KeyCode.RightControl:
					return ModifierMask.Control;
				case KeyCode.LeftAlt:
				case KeyCode.RightAlt:
				// AltGr is folded into Alt, the same way GetModifierMask reads it.
				case KeyCode.AltGr:
					return ModifierMask.Alt;
				case KeyCode.LeftCommand:
				case KeyCode.RightCommand:
					return ModifierMask.Command;
				default:
					return ModifierMask.None;
			}
		}

		/// <summary>
		/// The modifier that the given key is, if it is also among the given modifiers
		/// (a key bound with itself as a modifier).
		/// </summary>
		static public ModifierMask GetModifierFlag(KeyCode inKey, ModifierMask inModifiers)
		{
			// Example: LeftShift with Shift | Control gives Shift, and LeftShift with Control
			// gives None. A key that is not a modifier always gives None.
			return GetModifierFlag(inKey) & inModifiers;
		}

		/// <summary>
		/// The modifiers held now.
		/// </summary>
		static public ModifierMask GetModifierMask()
		{
			ModifierMask mask = ModifierMask.None;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				mask |= ModifierMask.Shift;
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
				mask |= ModifierMask.Control;
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.AltGr))
				mask |= ModifierMask.Alt;
			if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
				mask |= ModifierMask.Command;
			return mask;
		}

		/// <summary>
		/// If shift is held.
		/// </summary>
		static public bool GetShift()
		{
			return GetModifiers(ModifierMask.Shift);
		}

		/// <summary>
		/// If every one of the given modifiers is held.
		/// </summary>
		static public bool GetModifiers(ModifierMask inModifiers)
		{
			// Extra held modifiers don't matter. Holding Ctrl+Shift and asking for Control gives
			// (Control | Shift) & Control == Control, which is true. Asking for None is always
			// true.
			return (GetModifierMask() & inModifiers) == inModifiers;
		}

		#endregion // Modifiers
	}

	/// <summary>
	/// The keys bound to one hot key code.
	/// </summary>
	[Serializable]
	public class HotKeyProperty : Property<HotKey>
	{
		public HotKeyProperty() { }
		public HotKeyProperty(HotKey inValue) : base(inValue) { }
	}

	/// <summary>
	/// Something that takes the hot keys while it is the current context (a menu, a picker, a tool...).
	/// Listeners added for a context are called only while it is current and active.
	/// </summary>
	public interface IHotKeyContext { }

	/// <summary>
	/// Hot keys of a category already bound to a key.
	/// </summary>
	public struct KeyConflictInfo
	{
		/// <summary>
		/// Number of other hot keys bound to the key.
		/// </summary>
		public int numberOfConflicts;

		/// <summary>
		/// If the (first) conflict is on the hot key's alternate key.
		/// </summary>
		public bool isAlt;

		/// <summary>
		/// Index in the category of the (first) conflicting hot key, or -1.
		/// </summary>
		public int singleConflictIndex;
	}

	/// <summary>
	/// Hot key codes shared by the player's input.
	/// </summary>
	static public class PlayerInputConstants
	{
		/// <summary>
		/// The keyboard's menu key: leaves the current menu.
		/// </summary>
		public const HotKeyCode MENU_KEYBOARD = HotKeyCode.Back;
	}
}
