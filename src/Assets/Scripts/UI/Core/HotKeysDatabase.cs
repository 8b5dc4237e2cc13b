/*
 * Holds an asset-edited list of categories, each an array of hot key entries with a localized name
 * and a default HotKey. HotKeyBindings reads every entry through FindLeafData to seed its
 * bindings, and calls Find to restore a default on reset. Lookups are linear scans over the
 * categories in order, then over each category's entries in order.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// The game's hot keys, by category, each with its name and default keys.
	/// </summary>
	[CreateAssetMenu(menuName = "Lorbetor/Settings/Hot Keys Database", fileName = "HotKeysDatabase")]
	public class HotKeysDatabase : ScriptableObject
	{
		/// <summary>
		/// Starts empty so the loops also work on a new asset.
		/// </summary>
		[SerializeField] private DatabaseCategoryNode[] m_Categories = new DatabaseCategoryNode[0];

		/// <summary>
		/// Adds the categories to the list. The database has one level of categories, so inbRecursive adds the same ones.
		/// </summary>
		public void GetChildBranches(List<DatabaseCategoryNode> outBranches, bool inbRecursive = false)
		{
			outBranches.AddRange(m_Categories);
		}

		/// <summary>
		/// Adds the hot keys of the given category (of every category if null) to the list.
		/// </summary>
		public void FindLeafData(List<HotKeyMetadata> outData, bool inbRecursive, DatabaseCategoryNode inNode = null)
		{
			// inbRecursive is unused. A node adds only its own entries, and null adds every
			// category's entries in order.
			if (inNode != null)
			{
				outData.AddRange(inNode.hotKeys);
				return;
			}

			for (int i = 0; i < m_Categories.Length; ++i)
				outData.AddRange(m_Categories[i].hotKeys);
		}

		/// <summary>
		/// Finds the metadata of a hot key code.
		/// </summary>
		public HotKeyMetadata Find(HotKeyCode inCode)
		{
			for (int i = 0; i < m_Categories.Length; ++i)
			{
				HotKeyMetadata[] hotKeys = m_Categories[i].hotKeys;
				for (int j = 0; j < hotKeys.Length; ++j)
				{
					// When a code appears twice, the first entry wins.
					if (hotKeys[j].hotKey.code == inCode)
						return hotKeys[j];
				}
			}
			// Returns null when no entry has the code, so callers must check the result.
			return null;
		}
	}

	/// <summary>
	/// A category of hot keys (menus, building, the hand...).
	/// </summary>
	[Serializable]
	public class DatabaseCategoryNode
	{
		[SerializeField] private DatabaseCategory m_Data = new DatabaseCategory();
		/// <summary>
		/// Never null on a new instance, so callers can read Length directly.
		/// </summary>
		[SerializeField] private HotKeyMetadata[] m_HotKeys = new HotKeyMetadata[0];

		public DatabaseCategory data { get { return m_Data; } }
		public HotKeyMetadata[] hotKeys { get { return m_HotKeys; } }
	}

	/// <summary>
	/// What a category shows.
	/// </summary>
	[Serializable]
	public class DatabaseCategory
	{
		[SerializeField] private LocalizedString m_DisplayName;

		/// <summary>
		/// Converted on every read through LocalizedString's implicit conversion to string.
		/// </summary>
		public string displayName { get { return m_DisplayName; } }
	}

	/// <summary>
	/// A hot key: its name and default keys.
	/// </summary>
	[Serializable]
	public class HotKeyMetadata
	{
		[SerializeField] private LocalizedString m_DisplayName;
		[SerializeField] private HotKey m_HotKey;

		public string displayName { get { return m_DisplayName; } }
		/// <summary>
		/// HotKey is a struct, so callers get a copy and can't change the asset through it.
		/// </summary>
		public HotKey hotKey { get { return m_HotKey; } }
	}
}
