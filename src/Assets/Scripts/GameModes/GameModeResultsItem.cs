/*
 * Fills one results row from a game mode's data: icon, title, the current value rendered by the
 * data itself, the previous best text and the score. The owning list calls Init when it binds a
 * row and Clear when it releases it. Clear puts the texts and best colors back to the non-record
 * state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.GameModes
{
	public class GameModeResultsItem : MonoBehaviour
	{
		[SerializeField] private Image icon;
		[SerializeField] private TMP_Text m_TitleText;
		[SerializeField] private TMP_Text m_CurrentText;
		[SerializeField] private GameObject m_NewBestAnimation;
		[SerializeField] private TMP_Text m_BestTitle;
		[SerializeField] private TMP_Text m_BestValue;
		[SerializeField] private Color m_OldBestColor;
		[SerializeField] private Color m_NewBestColor;
		[SerializeField] private TMP_Text m_ScoreText;

		public void Init(IGameModeData displayData, string oldBest, bool newRecord)
		{
			icon.sprite = displayData.metadata.icon;
			m_TitleText.text = displayData.metadata.title;
			displayData.RenderValue(m_CurrentText);

			m_BestValue.text = oldBest;
			m_NewBestAnimation.SetActive(newRecord);
			// Both best labels share one color: the new-best color when newRecord is true,
			// otherwise the old-best color.
			Color bestColor = newRecord ? m_NewBestColor : m_OldBestColor;
			m_BestTitle.color = bestColor;
			m_BestValue.color = bestColor;
			// The value is passed through TextMeshPro's SetText format overload rather than as a
			// prebuilt string.
			m_ScoreText.SetText("{0}", displayData.Score());
		}

		public void Clear()
		{
			icon.sprite = null;
			m_TitleText.text = "";
			m_CurrentText.text = "";
			m_BestValue.text = "";
			m_BestValue.color = m_OldBestColor;
			m_BestTitle.color = m_OldBestColor;
			m_ScoreText.text = "";

		}
	}
}
