/*
 * Mirrors the penalty meter and shutdown state in the title bar. Meter updates set the fill,
 * reveal the objectives UI, and show the shutdown bar once the meter reaches 1. A live mode change
 * hides the shutdown bar again.
 */
using Lorbetor.Humans;
using Lorbetor.Penalty;
using UnityEngine;

namespace Lorbetor {
	public class PenaltyTitleUI : MonoBehaviour {
		[SerializeField] FillBar m_FillBar = null;
		[SerializeField] GameObject m_ShutdownBar = null;
		[SerializeField] GameObject m_HeaderObject = null;
		[SerializeField] ObjectivesUI m_ObjectivesUI = null;

		void Awake() {
			BeauCast.Messenger.Require(this)
				.Register(Playspace.Message.LiveModeChanged, DeActivateShutdownBar)
				.Register<float>(PenaltyManager.Message.OnPenaltyMeterChanged, SetSlider)
				.Register(ShutdownManager.Message.OnEnterShutdownMode, ActivateShutdownBar);
		}

		public void SetSlider(float inAmount) {
			// A value of 0 is passed as the second flag, the only case where it is true.
			m_FillBar.SetFill(inAmount, inAmount == 0);
			if (inAmount + Mathf.Epsilon >= 1) {
				ActivateShutdownBar();
			}
			// Any nonzero penalty makes the objectives UI visible. A value of zero leaves its
			// visibility unchanged.
			if (inAmount != 0) {
				m_ObjectivesUI.SetVisible(true);
			}
		}

		public void ActivateShutdownBar() {
			// The header is activated when this object is inactive in the hierarchy, so that the
			// shutdown bar has a visible parent.
			if (!this.gameObject.activeInHierarchy) {
				m_HeaderObject.SetActive(true);
			}
			m_ShutdownBar.SetActive(true);
			m_ObjectivesUI.SetVisible(true);
		}

		public void DeActivateShutdownBar() {
			m_ShutdownBar.SetActive(false);
		}
	}
}
