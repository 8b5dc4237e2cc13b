/*
 * Runs a popup for choosing a pattern texture from the paint theme manager's texture list. Open
 * wires the list once, shows the popup, refills the list and quietly marks the current pattern.
 * When an item is picked, its pattern id is sent through OnTexPicked and the popup can close.
 * Disabling the object raises OnClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
	public class ThemeTexturePickerUI : MonoBehaviour
	{
		[ReadOnly][SerializeField] private PopUp m_Popup = null;
		[SerializeField] private ThemeTextureListUI m_ThemeTexListUI = null;
		
		[Header("Display Options")]
		[SerializeField] private bool m_CloseOnSelect = true;
		
		public Action<string> OnTexPicked;
		public Action OnClose;

		private PaintThemeManager m_PaintMgr;

		/// <summary>
		/// Reused between openings; it is cleared before each fill so entries from earlier openings
		/// do not pile up.
		/// </summary>
		private List<ThemeTextureData> showTexList = new List<ThemeTextureData>();

		#region Unity Events

		void OnValidate() {
			m_Popup = GetComponent<PopUp>();
		}

		void OnDisable()
		{
			OnClose?.Invoke();
		}
		#endregion // Unity Events
		
		private bool m_IsInitialized = false;

		private void Init()
		{
			m_ThemeTexListUI.OnThemeTexItemSelected += OnManagerTexItemSelected;
			
			if (RobotManager.Exists) {
				m_PaintMgr = RobotManager.I.paintThemeManager;
			}
		}

		/// <summary>
		/// Needs m_PaintMgr, which Init only sets when RobotManager exists at the first call.
		/// </summary>
		public void Open(string inPatternId)
		{
			if (!m_IsInitialized) {
				Init();
				m_IsInitialized = true;
			}
			
			if (m_Popup != null) {
				m_Popup.Open();
			} else {
				this.gameObject.SetActive(true);
			}

			showTexList.Clear();
			showTexList.AddRange(m_PaintMgr.ThemeTextureDataList);

			m_ThemeTexListUI.Populate(showTexList);
			
			FindSelectedTex(inPatternId);
		}
		
		
		#region Events
		
		private void OnManagerTexItemSelected(ThemeTextureItem inTexItem) {
			// Sends the item's pattern id, not the item, to listeners.
			OnTexPicked?.Invoke(inTexItem.PatternId);
			
			if (m_CloseOnSelect)
			{
				if (m_Popup != null) {
					m_Popup.Close();
				} else {
					this.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// The selection is set without notification, so opening the picker does not raise
		/// OnTexPicked or close the popup.
		/// </summary>
		void FindSelectedTex(string inTexId) {
			
			ThemeTextureItem found = m_ThemeTexListUI.FindItem(item => item.PatternId == inTexId);
			if (found != null) {
				found.SetIsOnWithoutNotify(true);
			}
		}
		#endregion // Events
	}
}
