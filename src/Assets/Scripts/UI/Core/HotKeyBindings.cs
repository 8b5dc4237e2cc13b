/*
 * Builds one HotKeyProperty per hot key code from the database defaults. Each default is replaced
 * by the keys saved in PlayerPrefs under "hotkey." plus the code's name, when such an entry
 * exists. Every later change to a property fires its handler, which writes the four fields back as
 * "key;modifiers;altKey;altModifiers" and saves at once. Reset deletes the saved entries and
 * reassigns the defaults, while m_Resetting stops those assignments from being saved again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// The keys the player has bound to each hot key: the database's defaults, changed in the key bindings menu.
	/// Each change is saved to PlayerPrefs.
	/// </summary>
	public class HotKeyBindings
	{
		private const string PrefsPrefix = "hotkey.";

		private readonly HotKeysDatabase m_Defaults;
		private readonly Dictionary<HotKeyCode, HotKeyProperty> m_Properties = new Dictionary<HotKeyCode, HotKeyProperty>();
		/// <summary>
		/// True only inside Reset, so Save skips the writes that restoring the defaults triggers.
		/// </summary>
		private bool m_Resetting;

		public HotKeyBindings(HotKeysDatabase inDefaults)
		{
			m_Defaults = inDefaults;

			// Without a database no properties are made, and Get returns null for every code.
			if (inDefaults == null)
				return;

			List<HotKeyMetadata> hotKeys = new List<HotKeyMetadata>();
			inDefaults.FindLeafData(hotKeys, true, null);
			for (int i = 0; i < hotKeys.Count; ++i)
			{
				HotKey hotKey = hotKeys[i].hotKey;
				// Null codes are skipped. For a duplicated code the first entry wins, which is the
				// same entry HotKeysDatabase.Find returns.
				if (hotKey.code == HotKeyCode.Null || m_Properties.ContainsKey(hotKey.code))
					continue;

				HotKeyProperty property = new HotKeyProperty(Load(hotKey));
				// Copied into a per-iteration local so that each handler saves under its own code.
				HotKeyCode code = hotKey.code;
				property.OnValueChanged += (value) => Save(code, value);
				m_Properties.Add(code, property);
			}
		}

		/// <summary>
		/// The keys bound to the hot key code, or null if the code has no binding.
		/// </summary>
		public HotKeyProperty Get(HotKeyCode inCode)
		{
			HotKeyProperty property;
			m_Properties.TryGetValue(inCode, out property);
			return property;
		}

		/// <summary>
		/// Every hot key code with a binding.
		/// </summary>
		public IEnumerable<HotKeyCode> codes
		{
			get { return m_Properties.Keys; }
		}

		/// <summary>
		/// Binds every hot key back to its default keys.
		/// </summary>
		public void Reset()
		{
			m_Resetting = true;
			try
			{
				foreach (KeyValuePair<HotKeyCode, HotKeyProperty> kv in m_Properties)
				{
					// The saved entry is removed even when the value is already the default, so
					// the default is what loads next time.
					PlayerPrefs.DeleteKey(PrefsPrefix + kv.Key.ToString());
					HotKeyMetadata metadata = m_Defaults.Find(kv.Key);
					if (metadata != null)
						kv.Value.Value = metadata.hotKey;
				}
			}
			finally
			{
				m_Resetting = false;
			}
			PlayerPrefs.Save();
		}

		private HotKey Load(HotKey inDefault)
		{
			string saved = PlayerPrefs.GetString(PrefsPrefix + inDefault.code.ToString(), null);
			if (string.IsNullOrEmpty(saved))
				return inDefault;

			// A combined flags value prints as "Shift, Control", with commas, so splitting on ';'
			// still gives exactly four parts. Enum.TryParse reads that comma form back.
			string[] parts = saved.Split(';');
			HotKey hotKey = inDefault;
			// If any part fails to parse, the whole saved entry is ignored and the default is
			// returned, so a partly parsed hotKey is never used. The code field always comes from
			// the default.
			if (parts.Length != 4
				|| !Enum.TryParse(parts[0], out hotKey.key)
				|| !Enum.TryParse(parts[1], out hotKey.modifiers)
				|| !Enum.TryParse(parts[2], out hotKey.altKey)
				|| !Enum.TryParse(parts[3], out hotKey.altModifiers))
			{
				Debug.LogWarningFormat("[HotKeyBindings] Unreadable saved keys for {0}: '{1}'", inDefault.code, saved);
				return inDefault;
			}
			return hotKey;
		}

		private void Save(HotKeyCode inCode, HotKey inHotKey)
		{
			if (m_Resetting)
				return;
			// Example: Z with Control and no alternate is stored as "Z;Control;None;None".
			PlayerPrefs.SetString(PrefsPrefix + inCode.ToString(), string.Format("{0};{1};{2};{3}", inHotKey.key, inHotKey.modifiers, inHotKey.altKey, inHotKey.altModifiers));
			PlayerPrefs.Save();
		}
	}
}
