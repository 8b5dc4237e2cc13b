/*
 * A live HUD row for one game mode. Setup fills the title and icon and then renders the value, and
 * Refresh re-renders only the value. CleanUp fires and then drops every OnCleanUp subscriber, so
 * listeners attached by the owning list run once.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.GameModes
{
	public class GameModeUIItem : MonoBehaviour
	{
		[SerializeField] private TMP_Text m_TitleText;
		[SerializeField] private TMP_Text m_CurrentText;
		[SerializeField] private Image m_Icon;

		public event Action OnCleanUp;

		public void Setup(IGameModeData currentDisplayData)
		{
			m_TitleText.text = currentDisplayData.metadata.title;
			if (m_Icon == null)
			{
				Debug.Log("null icon", this);
			}
			
			m_Icon.sprite = currentDisplayData.metadata.icon;
			Refresh(currentDisplayData);
		}

		public void Refresh(IGameModeData inCurrent)
		{
			inCurrent.RenderValue(m_CurrentText);
		}

		public void CleanUp()
		{
			OnCleanUp?.Invoke();
			// Clearing after invoking stops handlers from building up across reuses.
			OnCleanUp = null;
		}
	}
}
