/*
 * Picks the text shown in the loading screen's hint label. Each hint is a LoadingHintItem asset
 * holding a LoadingHintData, and LoadingHintConfig collects those items and formats one through
 * KeyCodeNames with the player's hotkey bindings. LoadingHintUI runs once per spawned label: the
 * first time in a session it shows the first-load warning instead of a hint. After that it picks a
 * random hint from those whose bit threshold the player's current bit total meets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

namespace Lorbetor
{
	/// <summary>
	/// One hint: localized text, the hotkeys whose names are put into that text, and the bit total
	/// the player needs before the hint can be picked.
	/// </summary>
	[Serializable]
	public struct LoadingHintData
	{
		[SerializeField] LocalizedString m_LocHint;
		[SerializeField] HotKeyCode[] m_DescriptionHotKeys;
		[SerializeField, Tooltip("The minimum number of bits required (as earned by player) to include this hint in the shuffle")] int m_BitThreshold;

		public LocalizedString LocHint => m_LocHint;
		public HotKeyCode[] DescriptionHotKeys => m_DescriptionHotKeys;
		public int BitThreshold => m_BitThreshold;
	}

	[CreateAssetMenu(menuName = "Lorbetor/Loading/Loading Hint Config", fileName = "LoadingHintConfig")]	
	public class LoadingHintConfig : ScriptableObject
	{
		[SerializeField] KeyCodeNames m_keyCodeNames;
		[SerializeField] string m_hintsRootFolderPath;
		[SerializeField, ReadOnly] LoadingHintItem[] m_hintItems;
		[SerializeField] LoadingHintItem m_FirstLoadWarning;

		/// <summary>
		/// Lazy projection, so it is enumerated again each time the caller iterates it.
		/// </summary>
		public IEnumerable<LoadingHintData> LoadingHintData => m_hintItems.Select(x => x.LoadingHintData);
		public LoadingHintItem FirstLoadWarning => m_FirstLoadWarning;

		public string FormatHint(LoadingHintData hintData, HotKeyBindings hotKeyBindings)
		{
			// Passes the localized text, hotkey list and bindings to KeyCodeNames, which builds
			// the displayed string.
			return m_keyCodeNames.FormatTextWithNames(hintData.LocHint, hintData.DescriptionHotKeys, hotKeyBindings);
		}
	}

	[CreateAssetMenu(menuName = "Lorbetor/Loading/Loading Hint Item", fileName = "LoadingHintItem")]
	public class LoadingHintItem : ScriptableObject
	{
		[SerializeField] LoadingHintData m_loadingHintData;

		public LoadingHintData LoadingHintData => m_loadingHintData;
	}

	public class LoadingHintUI : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI m_hintText;
		[SerializeField] LoadingHintConfig m_hintConfig;

		/// <summary>
		/// Static, so it outlives scene loads and only the first LoadingHintUI.Start in the session
		/// takes the warning branch.
		/// </summary>
		static bool hasShownFirstLoadWarning = false;

		void Start()
		{
			int currentBitTotal = BitManager.BitTotal();
			// The bit total is read once, so every later enumeration of this deferred query uses
			// the same cutoff. For example, with a total of 30, hints with thresholds 0 and 30
			// pass and a threshold of 31 is left out.
			IEnumerable<LoadingHintData> applicableHintData = m_hintConfig.LoadingHintData.Where(hc => hc.BitThreshold <= currentBitTotal);
			
			if (!hasShownFirstLoadWarning)
			{
				if (m_hintConfig.FirstLoadWarning != null)
				{ 
					m_hintText.text = m_hintConfig.FormatHint(m_hintConfig.FirstLoadWarning.LoadingHintData, GameSettings.hotKeyBindings); 
				}
				// The flag is set even when no warning asset is assigned; in that case the label
				// keeps whatever text it already had for this first load.
				hasShownFirstLoadWarning = true;
				return;
			}

			if(applicableHintData.Any())
			{
				// The integer overload of Random.Range excludes its upper bound, so with 4
				// applicable hints the index is 0 to 3.
				m_hintText.text = m_hintConfig.FormatHint(applicableHintData.ElementAt(UnityEngine.Random.Range(0, applicableHintData.Count())), GameSettings.hotKeyBindings);
			}
			else
			{
				// No hint meets the threshold, so the label is blanked.
				m_hintText.text = "";
			}
		}
	}
}
