/*
 * Lists the results screen's objectives using ResultsObjectiveUIItem rows. Init must supply the
 * campaign score data before Populate. Each row is activated when created and filled with that
 * data plus the configured description color.
 */
using System.Collections.Generic;
using Lorbetor.Scripting;
using TMPro;
using UnityEngine;

namespace Lorbetor {
	public class ResultsObjectiveUIList : ListUI<ResultsObjectiveUIItem, RSObjective> {
		[SerializeField] Color m_DescriptionColor = Color.white;

		CampaignScoreData m_CampaignData;
		bool m_Initialized;

		/// <summary>
		/// Must be called before Populate, because the stored data is what each row uses to compute
		/// its score.
		/// </summary>
		public void Init(CampaignScoreData inCampaignData) {
			m_Initialized = true;
			m_CampaignData = inCampaignData;
		}

		public override void Populate(IEnumerable<RSObjective> inDataList) {
			// Populating before Init only logs a warning and leaves the list unchanged.
			if (!m_Initialized) {
				Debug.LogWarningFormat(this, "[{0}] Attempting to populate result objectives without initializing them.", GetType());
				return;
			}

			base.Populate(inDataList);
		}

		protected override void InitItem(ResultsObjectiveUIItem inItem) {
			inItem.gameObject.SetActive(true);
		}

		protected override void UpdateItem(ResultsObjectiveUIItem inItem, RSObjective inData) {
			inItem.Init(inData, m_DescriptionColor, m_CampaignData);
		}

		protected override void ClearItem(ResultsObjectiveUIItem inItem) {
			inItem.Clear();
		}
	}
}
