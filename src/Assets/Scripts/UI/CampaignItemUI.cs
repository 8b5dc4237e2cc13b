/*
 * A list entry for one campaign. It shows the campaign logo and exposes its toggle so a toggle
 * group can select it. FreeUI clears both before the item is reused.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class CampaignItemUI : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private Image m_Logo = null;
        [SerializeField] private Toggle m_SelectCampaign = null;

        #endregion // Inspector

        private Messenger m_Messenger;
        private UnityEngine.Events.UnityAction<bool> m_onClick;

        public Toggle toggle => this.m_SelectCampaign;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
        }

        public void LoadUI(Campaign inCampaign)
        {
            m_Logo.sprite = inCampaign.logo;
        }

        //Selects campaign
        public void SelectCampaign()
        {
            // Turning the toggle on raises its onValueChanged event, so a group listening to it
            // sees the selection.
            m_SelectCampaign.isOn = true;
        }

        //Cleans UI
        public void FreeUI()
        {
            m_Logo.sprite = null;
            // Drops the stored toggle handler and forgets it, so a reused item carries no listener
            // from its previous campaign.
            m_SelectCampaign.onValueChanged.RemoveListener(m_onClick);
            m_onClick = null;
        }
    }
}
