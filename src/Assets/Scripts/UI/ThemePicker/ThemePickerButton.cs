/*
 * Opens a shared ThemePickerUI when its toggle turns on and shows the chosen theme in its preview
 * item. Init links the toggle's on and off states to subscribing and unsubscribing from the
 * picker's events. The two-argument Init also forwards picks to a caller's callback and turns the
 * toggle off when the picker closes. A messenger registration in Awake refreshes the preview when
 * the theme it shows is modified.
 */
using System;
using BeauCast;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using BeauUtil;

namespace Lorbetor
{
	public class ThemePickerButton : MonoBehaviour
	{
		[ReadOnly][SerializeField] private Toggle m_Toggle = null;
		[SerializeField] private PaintThemeItem m_PreviewItem = null;
		
		private PaintThemeManager m_PaintThemeManager;

		public Toggle Toggle
		{
			get { return m_Toggle;}
		}

		#region Unity Events
		/// <summary>
		/// Runs in the editor, so the serialized toggle reference comes from the same GameObject.
		/// </summary>
		private void OnValidate() {
			m_Toggle = GetComponent<Toggle>();
		}

		private void Awake() {
			// Theme-modified messages go through UpdateDisplayModify, which ignores themes other
			// than the one being previewed.
			Messenger.Require(this).Register<PaintTheme>(PaintThemeManager.Message.OnPaintThemeModified, UpdateDisplayModify);
		}
		#endregion // Unity Events

		public void Init(ThemePickerUI themePickerUI)
		{
			m_PaintThemeManager = RobotManager.I.paintThemeManager;
			
			// Clears earlier listeners so that calling Init again does not stack open/close
			// handlers.
			m_Toggle.onValueChanged.RemoveAllListeners();
			m_Toggle.onValueChanged.AddListener( (bool isOn)=> {
				if (isOn) {
					themePickerUI.Open(m_PreviewItem.ThemeId);
					themePickerUI.OnThemePicked += UpdateDisplay;
				} else {
					themePickerUI.OnThemePicked -= UpdateDisplay;
				}
			});
		}

		/// <summary>
		/// While the toggle is on, the picker's picks go both to the preview and to the given
		/// callback. When the picker closes it calls Deselect, which turns the toggle off, and the
		/// off branch then removes all three subscriptions.
		/// </summary>
		public void Init(ThemePickerUI themePickerUI, Action<PaintTheme> OnThemePicked)
		{
			m_PaintThemeManager = RobotManager.I.paintThemeManager;

			m_Toggle.onValueChanged.RemoveAllListeners();
			m_Toggle.onValueChanged.AddListener( (bool isOn)=> {
				if (isOn) {
					themePickerUI.Open(m_PreviewItem.ThemeId);
					themePickerUI.OnThemePicked += UpdateDisplay;
					themePickerUI.OnThemePicked += OnThemePicked;
					themePickerUI.OnClose += Deselect;
				} else {
					themePickerUI.OnThemePicked -= UpdateDisplay;
					themePickerUI.OnThemePicked -= OnThemePicked;
					themePickerUI.OnClose -= Deselect;
				}
			});
		}

		void Deselect()
		{
			m_Toggle.isOn = false;
		}

		/// <summary>
		/// Looks the id up in the manager, falling back to the default theme for unknown ids.
		/// </summary>
		public void UpdateDisplay(string inThemeId)
		{
			m_PreviewItem.SetContent(m_PaintThemeManager.GetPaintThemeOrDefaultTheme(inThemeId));
		}

		public void UpdateDisplay(PaintTheme inTheme)
		{
			m_PreviewItem.SetContent(inTheme);
		}

		public void UpdateDisplayModify(PaintTheme inTheme)
		{
			if (inTheme.themeGuid == m_PreviewItem.ThemeId)
			{
				UpdateDisplay(inTheme);
			}
		}
	}
}
