/*
 * Toggle that opens a texture picker and shows the chosen pattern in a preview item. While the
 * toggle is on, picks update the preview and reach the caller's callback. Closing the picker turns
 * the toggle off, which removes those subscriptions. Init must be called before use.
 */
using AppUI.UI;
using BeauPools;
using BeauUtil;
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;

namespace Lorbetor
{
	public class TexturePickerButton : MonoBehaviour
	{
		[SerializeField, ReadOnly]
		private Toggle m_Toggle = null;
		[SerializeField]
		private ThemeTextureItem m_PreviewItem = null;

		public Toggle Toggle { get { return m_Toggle; } }

		private PaintThemeManager m_PaintThemeManager;

		#region Unity Callbacks

		void Awake()
		{

		}
		#endregion //Unity Callbacks

		public void Init(ThemeTexturePickerUI texPickerUI, Action<string> OnTexPicked, Action OnToggleOn = null)
		{
			m_PaintThemeManager = BeauUtil.Singleton<RobotManager>.I.paintThemeManager;

			// Clears earlier listeners so calling Init again does not stack handlers.
			m_Toggle.onValueChanged.RemoveAllListeners();
			m_Toggle.onValueChanged.AddListener(isOn =>
			{
				if (isOn)
				{
					texPickerUI.Open(m_PreviewItem.PatternId);
					texPickerUI.OnTexPicked += UpdateDisplay;
					texPickerUI.OnTexPicked += OnTexPicked;
					// Deselect turns the toggle off, which runs the else branch and removes these
					// subscriptions.
					texPickerUI.OnClose += Deselect;
					OnToggleOn?.Invoke();
				}
				else
				{
					texPickerUI.OnTexPicked -= UpdateDisplay;
					texPickerUI.OnTexPicked -= OnTexPicked;
					texPickerUI.OnClose -= Deselect;
				}
			});
		}
		public void UpdateDisplay(string inTexId)
		{
			m_PreviewItem.SetContent(m_PaintThemeManager.GetThemeTextureData(inTexId));
		}

		public void UpdateDisplayModify(ThemeTextureData inTex)
		{
			// Refreshes only when the modified texture is the one currently previewed.
			if(inTex.PatternID == m_PreviewItem.PatternId)
			{
				UpdateDisplay(inTex.PatternID);
			}
		}

		private void Deselect()
		{
			m_Toggle.isOn = false;
		}

	}

}
