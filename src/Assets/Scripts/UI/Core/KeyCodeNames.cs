/*
 * Turns keys and hot keys into labels. A key's name comes from the m_Names table if the key is
 * listed there; otherwise it comes from its KeyCode name with any "Alpha" prefix dropped.
 * Modifiers are prepended in a fixed order, each followed by the separator. FormatTextWithNames
 * uses this with a HotKeyBindings to fill a text's placeholders with the currently bound keys.
 */
using System;
using System.Text;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// The names shown to the player for keys and hot keys.
	/// </summary>
	[CreateAssetMenu(menuName = "Lorbetor/Settings/Key Code Names", fileName = "KeyCodeNames")]
	public class KeyCodeNames : ScriptableObject
	{
		[Serializable]
		public struct KeyName
		{
			public KeyCode key;
			public LocalizedString name;
		}

		/// <summary>
		/// Searched in order, so the first entry for a key wins.
		/// </summary>
		[SerializeField] private KeyName[] m_Names = new KeyName[0];
		[SerializeField] private LocalizedString m_ShiftName = "Shift";
		[SerializeField] private LocalizedString m_ControlName = "Ctrl";
		[SerializeField] private LocalizedString m_AltName = "Alt";
		[SerializeField] private LocalizedString m_CommandName = "Cmd";
		[SerializeField] private string m_Separator = "+";

		/// <summary>
		/// Name of a key.
		/// </summary>
		public string GetName(KeyCode inKey)
		{
			if (inKey == KeyCode.None)
				return string.Empty;

			for (int i = 0; i < m_Names.Length; ++i)
			{
				if (m_Names[i].key == inKey)
					return m_Names[i].name;
			}

			string name = inKey.ToString();
			// Example: Alpha7 gives "7", while Keypad7 and other keys keep their full enum name.
			// The length check leaves a bare "Alpha" unchanged.
			if (name.StartsWith("Alpha", StringComparison.Ordinal) && name.Length > 5)
				return name.Substring(5);
			return name;
		}

		/// <summary>
		/// Name of a hot key's key with its modifiers ("Ctrl+Z").
		/// </summary>
		public string GetName(HotKey inHotKey)
		{
			return GetName(inHotKey.key, inHotKey.modifiers);
		}

		/// <summary>
		/// Name of a hot key's alternate key with its modifiers; empty if it has none.
		/// </summary>
		public string GetAltName(HotKey inHotKey)
		{
			return GetName(inHotKey.altKey, inHotKey.altModifiers);
		}

		/// <summary>
		/// Name of a key with its modifiers.
		/// </summary>
		public string GetName(KeyCode inKey, ModifierMask inModifiers)
		{
			// An empty key gives an empty label even when modifiers are set, which is why
			// GetAltName is empty for a hot key with no alternate.
			if (inKey == KeyCode.None)
				return string.Empty;

			StringBuilder builder = new StringBuilder();
			// The order is fixed whatever bits are set: Shift | Control with Z gives
			// "Ctrl+Shift+Z" with the default labels and separator.
			AppendModifier(builder, inModifiers, ModifierMask.Control, m_ControlName);
			AppendModifier(builder, inModifiers, ModifierMask.Command, m_CommandName);
			AppendModifier(builder, inModifiers, ModifierMask.Alt, m_AltName);
			AppendModifier(builder, inModifiers, ModifierMask.Shift, m_ShiftName);
			builder.Append(GetName(inKey));
			return builder.ToString();
		}

		/// <summary>
		/// Fills the text's {0}, {1}... with the names of the keys bound to the given hot keys.
		/// </summary>
		public string FormatTextWithNames(LocalizedString inText, HotKeyCode[] inHotKeys, HotKeyBindings inBindings)
		{
			string text = inText;
			// Without hot keys the text is returned as it is, unformatted, so any braces in it are
			// left alone.
			if (inHotKeys == null || inHotKeys.Length == 0)
				return text;

			object[] names = new object[inHotKeys.Length];
			for (int i = 0; i < inHotKeys.Length; ++i)
			{
				HotKeyProperty property = inBindings != null ? inBindings.Get(inHotKeys[i]) : null;
				// A code with no binding, or any code when there are no bindings, shows the code's
				// enum name instead.
				names[i] = property != null ? GetName(property.Value) : inHotKeys[i].ToString();
			}
			// Every {n} in the text needs n to be below the number of hot keys, or string.Format
			// throws.
			return string.Format(text, names);
		}

		private void AppendModifier(StringBuilder ioBuilder, ModifierMask inModifiers, ModifierMask inFlag, string inName)
		{
			// This is a bitwise test, so it is true whenever the flag's bit is set.
			if ((inModifiers & inFlag) != 0)
				ioBuilder.Append(inName).Append(m_Separator);
		}
	}
}
