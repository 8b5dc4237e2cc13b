/*
 * Shows one objective on the results screen together with the score it earned. The score comes
 * from the campaign data according to the objective's type, and only when the objective is
 * complete.
 */
using Lorbetor.Scripting;
using TMPro;
using UnityEngine;

namespace Lorbetor {
	public class ResultsObjectiveUIItem : MonoBehaviour {
		[SerializeField] ObjectiveItem m_ObjectiveItem = null;
		[SerializeField] TMP_Text m_ScoreText = null;

		public int score { get; private set; }
		public ObjectiveItem item { get { return m_ObjectiveItem; } }

		public void Init(RSObjective inObjective, Color descriptionColor, CampaignScoreData campaignScoreData) {
			m_ObjectiveItem.Init(inObjective, descriptionColor);
			// Complete Required and Optional objectives take the main or sub score. Complete
			// Penalty and Unknown objectives get -1. Incomplete objectives get 0.
			if (inObjective.IsComplete()) {
				switch (inObjective.Info.Type) {
					case RSObjectiveType.Required:
						score = campaignScoreData.MainObjectiveScoreValue;
						break;
					case RSObjectiveType.Optional:
						score = campaignScoreData.SubObjectiveScoreValue;
						break;
					case RSObjectiveType.Penalty:
					case RSObjectiveType.Unknown:
						score = -1;
						break;
				}
			} else {
				score = 0;
			}

			// Only positive scores are printed, so 0 and -1 both leave the text empty.
			if (score > 0) {
				m_ScoreText.SetText("{0}", score);
			} else {
				m_ScoreText.text = "";
			}
		}

		public void Clear() {
			m_ObjectiveItem.Clear();
			m_ScoreText.text = "";
		}
	}
}
