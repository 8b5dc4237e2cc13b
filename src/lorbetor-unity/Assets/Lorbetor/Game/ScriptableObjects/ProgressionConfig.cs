/*
 * Holds the serialized campaign and sandbox arrays and exposes them as read-only lists that are
 * built on first access and then reused. The two IterateCampaigns overloads walk every campaign in
 * array order. For each campaign they gather its leaf nodes into a pooled list and pass each
 * node's data to the caller's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BeauPools;
using BeauUtil;
using UnityEngine;

namespace Lorbetor 
{
	[CreateAssetMenu(menuName = "# Lorbetor/Progression/Progression Config")]
	public class ProgressionConfig : ScriptableObject
    {
		#region Inspector
		[SerializeField, ReadOnly, Tooltip("Please use product config to set this array.")]
		private Campaign[] m_Campaigns = null;
        private ReadOnlyCollection<Campaign> m_CampaignsRO = null;

        [SerializeField, ReadOnly, Tooltip("Please use product config to set this array.")]
        private ChallengeMetadata[] m_Sandboxes = null;
        private ReadOnlyCollection<ChallengeMetadata> m_SandboxesRO = null;
		#endregion

		/// <summary>
		/// Wrapping a null array throws ArgumentNullException on first access, so the array must be
		/// set before then.
		/// </summary>
		public IReadOnlyList<Campaign> campaigns => m_CampaignsRO ?? (m_CampaignsRO = new ReadOnlyCollection<Campaign>(m_Campaigns));
        public IReadOnlyList<ChallengeMetadata> sandboxes => m_SandboxesRO ?? (m_SandboxesRO = new ReadOnlyCollection<ChallengeMetadata>(m_Sandboxes));

        public void IterateCampaigns(Action<Campaign, ChallengeMetadata> f)
        {
            foreach (Campaign d in campaigns)
            {
                // The using block returns the list to its pool after each campaign, so each
                // campaign starts with a fresh list.
                using (var list = PooledList<ChallengeMetadataNode>.Create())
                {
                    d.GetLeaves(list, false);
                    foreach (var data in list.Select(node => node.data))
                    {
                        f(d, data);
                    }
                }
            }
        }
        
        public void IterateCampaigns(Action<Campaign> outCampaign, Action<ChallengeMetadata> outChallenge)
        {
            foreach (Campaign d in campaigns)
            {
                // Each campaign is reported before its own challenges, so callers can group
                // challenges under the last campaign they saw.
                outCampaign(d);
                using (var list = PooledList<ChallengeMetadataNode>.Create())
                {
                    d.GetLeaves(list, false);
                    foreach (var data in list.Select(node => node.data))
                    {
                        outChallenge(data);
                    }
                }
            }
        }
    }
}
