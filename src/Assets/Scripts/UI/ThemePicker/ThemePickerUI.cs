/*
 * Runs a theme picker popup with three sources: built-in themes, robot themes and a saved-theme
 * library. Open wires the lists to the picker on first use, shows the popup, fills the built-in
 * and robot lists according to the display flags, and then either clears every selection or
 * selects the theme for the given id. Picks from any list are sent to OnThemePicked, and disabling
 * the object raises OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Lorbetor
{
	public class ThemePickerUI : MonoBehaviour
	{
		[ReadOnly][SerializeField] private PopUp m_Popup = null;
		[SerializeField] private ThemeListUI m_BuiltInColorThemesUI = null;
		[SerializeField] private ThemeListUI m_RobotThemesUI = null;
		[SerializeField] private PaintSavedThemeLibraryUI m_LibraryUI = null;

		[Header("Display Options")]
		[SerializeField][FormerlySerializedAs("m_ShowRobotBuiltInThemes")] 
		private bool m_ShowRobotBuiltInThemesInYourThemeList;
		[SerializeField] private bool m_ShowLibraryPresetsInBuiltInThemes = false;
		[SerializeField] private bool m_SortLibraryThemesToTop = false;
		
		[SerializeField] private bool m_CloseOnThemeSelect;
		[SerializeField] private bool m_PreventToggleSelectedState;
		
		public Action<PaintTheme> OnThemePicked;
		public Action OnClose;

		private PaintThemeManager m_PaintMgr;

		#region Unity Events
		private void OnValidate() {
			m_Popup = GetComponent<PopUp>();
		}

		/// <summary>
		/// Hiding the picker by any route, popup close or SetActive(false), raises OnClose, which
		/// callers use to reset their own state.
		/// </summary>
		void OnDisable()
		{
			OnClose?.Invoke();
		}
		#endregion // Unity Events
		
		private bool m_IsInitialized = false;
		
		/// <summary>
		/// Runs once, from the first Open. The manager and the library are only set up if
		/// RobotManager exists at that moment; without that, OnManagerThemeItemSelected does
		/// nothing.
		/// </summary>
		private void Init()
		{
			m_BuiltInColorThemesUI.OnThemeItemSelected += OnManagerThemeItemSelected;
			m_RobotThemesUI.OnThemeItemSelected += OnManagerThemeItemSelected;
			m_LibraryUI.OnThemeSelected += OnLoadedThemeSelected;
			
			if (RobotManager.Exists) {
				m_PaintMgr = RobotManager.I.paintThemeManager;
				m_LibraryUI.Init(m_PaintMgr);
			}
			
		}

		public void Open(string inThemeId)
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

			PaintThemeManager mgr = RobotManager.I.paintThemeManager;
			// OrderByDescending on a bool puts true first and keeps the original order within each
			// group. For example, [A, P1, B, P2], where P marks library presets, becomes [P1, P2,
			// A, B].
			IEnumerable<PaintTheme> list = m_ShowLibraryPresetsInBuiltInThemes? mgr.AllBuiltInThemes : mgr.BuiltInSolidColorThemes;
			if (m_SortLibraryThemesToTop) {
				list = list.OrderByDescending(x => x.IsBuiltInLibraryPreset);
			}
			m_BuiltInColorThemesUI.Populate(list);
			
			var robotTs = m_ShowRobotBuiltInThemesInYourThemeList? mgr.RobotPaintThemes : mgr.RobotPaintThemesIgnoreBuiltIn; 
			m_RobotThemesUI.Populate(robotTs);

			// With this flag set, every item in all three lists is deselected, so the picker opens
			// with nothing chosen, whatever inThemeId is.
			if (m_PreventToggleSelectedState)
			{
				foreach (PaintThemeItem builtIn in m_BuiltInColorThemesUI.items)
				{
					builtIn.Deselect();
				}
				foreach (PaintThemeItem robot in m_RobotThemesUI.items)
				{
					robot.Deselect();
				}
				foreach (PaintThemeItem loaded in m_LibraryUI.ThemeListUI.items)
				{
					loaded.Deselect();
				}
			}
			else
			{
				FindSelectedTheme(inThemeId);
			}
		}
		
		#region Events
		
		private void OnManagerThemeItemSelected(PaintThemeItem inThemeItem) {
			if (m_PaintMgr != null) {
				// Resolves the id through the manager, so an unknown id yields the default theme
				// instead of null.
				PaintTheme pt = m_PaintMgr.GetPaintThemeOrDefaultTheme(inThemeItem.ThemeId);
				OnThemePicked?.Invoke(pt);
				
				if (m_CloseOnThemeSelect)
				{
					this.gameObject.SetActive(false);
				}
			}
		}

		private void OnLoadedThemeSelected(PaintTheme inTheme) {
			OnThemePicked?.Invoke(inTheme);
			
			if (m_CloseOnThemeSelect)
			{
				this.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Searches both lists separately, so an id present in both selects a match in each.
		/// </summary>
		private void FindSelectedTheme(string inThemeId) {
			
			PaintThemeItem found = m_BuiltInColorThemesUI.FindItem(item => item.ThemeId == inThemeId);
			if (found != null) {
				found.SelectAndNotify();
			}

			found = m_RobotThemesUI.FindItem(item => item.ThemeId == inThemeId);
			if (found != null) {
				found.SelectAndNotify();
			}
		}
		#endregion // Events
	}
}
