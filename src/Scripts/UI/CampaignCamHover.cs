/*
 * Forwards pointer enter and exit to CampaignCam's zoom in and zoom out, but only while the robots
 * screen object is inactive.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor {
	public class CampaignCamHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

		[SerializeField] private CampaignCam m_CampaignCam;
		[SerializeField] private GameObject m_RobotsScreen;
		public void OnPointerEnter(PointerEventData eventData)  {
			if (!m_RobotsScreen.activeSelf) {
				m_CampaignCam.ZoomCamIn();			
			}
		}

		public void OnPointerExit(PointerEventData eventData) {
			if (!m_RobotsScreen.activeSelf) {
				m_CampaignCam.ZoomCamOut();
			}
		}
	}
}
