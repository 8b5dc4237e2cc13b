/*
 * List of penalty entries shown to the player, filled from the penalty manager and keyed by
 * penalty id. Awake requests the manager and builds the entries from its penalties. After that,
 * trigger messages flash the matching entry. A non-static list hides everything whenever live mode
 * ends; a static one instead shows only the penalties still active when results are displayed.
 */
using System.Collections.Generic;
using System.Linq;
using BeauCast;
using UnityEngine;

namespace Lorbetor.Penalty
{
	public class PenaltyListUI : ListUI<PenaltyItem, PenaltyDisplayData>
	{
		#region UI hooks

		[SerializeField] private GameObject m_HeaderObject;
		[SerializeField] private bool       m_IsStatic;

		#endregion

		Dictionary<System.Guid, PenaltyItem> m_LookupItem   = new Dictionary<System.Guid, PenaltyItem>();
		Messenger                            m_Messenger;

		protected override void ClearItem(PenaltyItem inItem)
		{
			inItem.description.text      = "";
			inItem.suppressAudioNotification = false;
		}

		protected override void InitItem(PenaltyItem inItem)
		{
			// Unlike ClearItem, a newly created item also starts hidden.
			inItem.description.text = "";
			inItem.suppressAudioNotification = false;
			inItem.Hide();
		}

		protected override void UpdateItem(PenaltyItem item, PenaltyDisplayData displayData)
		{
			item.description.text = displayData.description;
			item.suppressAudioNotification = displayData.dontMakePenaltySound;
		}


		#region Unity Events

		private void Awake()
		{
			m_Messenger = Messenger.Require(this)
				                 .Broadcast<System.Action<IPenaltyManager>>(PenaltyManager.Message.UseManager,
					                 a => { Init(a); })
				                 .Register<System.Guid>(PenaltyManager.Message.OnPenaltyTrigger, InvokePenalty);
			if (!m_IsStatic)
			{
				m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged,   ResetPenalties);
				ResetPenalties(false);
			}
			else
			{
				m_Messenger.Register(ChallengeManager.Message.Cmd_ShowResults,  SetResults);
			}
		}

		private void SetResults()
		{
			m_Messenger.Broadcast<System.Action<IPenaltyManager>>(PenaltyManager.Message.UseManager, manager =>
			{
				foreach (var lookupItem in m_LookupItem)
				{
					bool isActive = manager.PenaltyIsActive(lookupItem.Key);
					lookupItem.Value.gameObject.SetActive(isActive);
				}
			});
		}

		private void Init(IPenaltyManager manager)
		{
			var penalties = manager.GetAllPenalties();
			Populate(penalties.Select(a => a.displayData));

			// Penalties and items are matched by position, so both must follow the order of
			// GetAllPenalties. Zip stops at the shorter sequence, leaving any extra penalties
			// without an entry.
			foreach (var penaltyItemTuple in penalties.Zip(m_ActiveItems,
				         System.Tuple.Create))
			{
				m_LookupItem[penaltyItemTuple.Item1.id] = penaltyItemTuple.Item2;
				if (manager.PenaltyIsActive(penaltyItemTuple.Item1.id))
				{
					penaltyItemTuple.Item2.gameObject.SetActive(true);
				}

				// Runs once per entry, so the header ends up reflecting whether any entry is
				// visible after the last one.
				Show();
			}
		}

		private void InvokePenalty(System.Guid id)
		{
			// Ids without an entry, such as penalties beyond the item count, only log a warning.
			if (m_LookupItem.TryGetValue(id,                   out var item))
				item.InvokePenalty();
			else
			{
				Debug.LogWarning($"[{GetType()}] Missing penalty id {id}");
			}
		}

		private void ResetPenalties(bool inLiveMode)
		{
			if (!inLiveMode)
			{
				m_ActiveItems.ForEach(a => { a.Hide(); });
				m_HeaderObject.SetActive(false);
			}
		}


		#endregion

		public void Show()
		{
			// The header shows only while at least one entry is itself active.
			m_HeaderObject.SetActive(m_ActiveItems.Any(a => a.gameObject.activeSelf));
		}

		public void Hide()
		{
			m_HeaderObject.SetActive(false);
		}
	}
}
