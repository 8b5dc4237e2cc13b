/*
 * Rebuilds the campaign list and selects the campaign to show. The index comes from the given
 * campaign, or else from the first item if auto-load is on. If neither applies, it stops. Only
 * when that index was already the sole selection does it broadcast Cmd_LoadCampaign itself.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public partial class CampaignSourceUI
    {
        /// <summary>
        /// Lists the campaigns and loads the challenges of the given one (the one the player comes back from),
        /// or of the first campaign if none is given and m_AutoLoadFirstCampaign is set.
        /// </summary>
        private void Load(Campaign inCampaign, ChallengeMetadata inChallenge)
        {
            m_ActiveItems.Clear();
            m_ItemView.Reload();

            // A campaign no longer in the reloaded list gives -1, the same as passing null.
            int index = inCampaign != null ? m_ActiveItems.FindIndex((i) => i.campaign == inCampaign) : -1;
            if (index < 0 && m_AutoLoadFirstCampaign && m_ActiveItems.Count > 0)
                index = 0;
            if (index < 0)
                return;

            Campaign campaign = m_ActiveItems[index].campaign;
            bool alreadySelected = m_ToggleGroup.selectedIndexes.Count == 1 && m_ToggleGroup.selectedIndexes[0] == index;
            m_ToggleGroup.SetSelectedIndex(index);
            if (alreadySelected)
                m_Messenger.Broadcast(ChallengeSelectSource.Message.Cmd_LoadCampaign, campaign);
        }
    }
}
