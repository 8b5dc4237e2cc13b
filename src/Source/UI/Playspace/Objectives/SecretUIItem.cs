/*
 * Drives the gift badge on a secret objective's row. The badge is lit while any cosmetic in the
 * objective's unlock group is still in the New lock state and the objective is complete. Init runs
 * once, guarded by a flag, from either Awake or an outside caller. It requests the scene parameter
 * that provides the challenge metadata, and it subscribes to objective changes. Each time the
 * objective changes, lock-state listeners are rebuilt for the matching challenge objective's
 * unlock items. Rank changes re-evaluate the badge.
 */
using System.Collections.Generic;
using System.Linq;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
	public class SecretUIItem : MonoBehaviour {
		/// <summary>
		/// Holds one unlock item's id together with a delegate bound to this struct. The same
		/// delegate instance is passed to both AddListener and RemoveListener, so removal matches
		/// registration.
		/// </summary>
		private struct BadgeUpdateCallback {
			public int id;

			private SecretUIItem context;

			public BadgeUpdateCallback(SecretUIItem context, int id) {
				this.context = context;
				this.id = id;
				// A struct constructor must assign every field before a delegate to its own
				// instance method can be created, so Invoke is cleared first.
				Invoke = null;
				Invoke = Call;
			}

			public System.Action Invoke;

			private void Call() {
				var pass = context.m_LockTable.GetState(id)
					== LockState.New && context.m_ObjectiveItem.Objective.IsComplete();
				context.m_GiftBadge.SetBadge(BadgeID.Gift, pass);
			}
		}

		[SerializeField] private BadgeNode m_GiftBadge = null;
		[SerializeField] private ObjectiveItem m_ObjectiveItem = null;

		private BeauCast.Messenger m_Messenger;
		private LockStateTable m_LockTable;
		private LockStateTable.LockNotificationSystem m_NotificationSystem;
		private List<BadgeUpdateCallback> m_Callbacks = new List<BadgeUpdateCallback>();
		private ChallengeMetadata m_Challenge;
		private bool m_Initted;

		private void Awake() {
			Init();
		}

		public void Init() {
			if (m_Initted) {
				return;
			}
			m_Initted = true;

			m_Messenger = BeauCast.Messenger.Require(this)
				.Register<Algebraic.Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.SceneParameter, param => {
					m_Challenge = param.Match(a => a.challenge, a => a.challengeMetadata);
				})
				.Register<RSObjective>(ObjectivesManager.Message.ObjectiveRankChanged, OnRankChanged);

			// The handler registered just above receives the reply and fills m_Challenge, which
			// OnObjectiveChanged reads.
			m_Messenger.Broadcast(ChallengeManager.Message.Cmd_RequestSceneParameter, m_Messenger);
			m_LockTable = InventoryManager.I.GetLockStateTable(InventoryID.Cosmetics);
			m_NotificationSystem = m_LockTable.notificationSystem;
			m_ObjectiveItem.OnObjectiveChanged += OnObjectiveChanged;

			// If the objective was assigned before Init ran, the badge wiring is built right away
			// instead of waiting for a change event.
			if (m_ObjectiveItem.Objective != null) {
				OnObjectiveChanged();
			}
		}

		private void OnObjectiveChanged() {
			// Listeners for the previous objective's unlock items are removed first, so that no
			// stale callbacks update this badge.
			foreach (var callback in m_Callbacks) {
				Deregister(callback);
			}
			m_Callbacks.Clear();

			// Looks up the challenge entry whose id equals the objective entity's id. Objectives
			// without such an entry get no listeners.
			var challengeObjective = m_Challenge.objectives.FirstOrDefault(a => a.id == m_ObjectiveItem.Objective.Entity.Id);
			if (challengeObjective?.UnlockGroup) {
				foreach (var item in challengeObjective.UnlockGroup.items) {
					if (item) {
						var callback = new BadgeUpdateCallback(this, item.hashId);
						m_NotificationSystem.AddListener(item.hashId, callback.Invoke);
						m_Callbacks.Add(callback);
						// Evaluates the badge right away, so its state is correct before any
						// lock-state notification arrives.
						callback.Invoke();
					}
				}
			}
		}

		private void OnDestroy() {
			foreach (var callback in m_Callbacks) {
				Deregister(callback);
			}
			m_ObjectiveItem.OnObjectiveChanged -= OnObjectiveChanged;
		}

		private void Deregister(BadgeUpdateCallback inCallback) {
			m_NotificationSystem.RemoveListener(inCallback.id, inCallback.Invoke);
		}

		private void OnRankChanged(RSObjective inObjective) {
			if (inObjective.Entity.Id == m_ObjectiveItem.Objective?.Entity.Id) {
				foreach (var callback in m_Callbacks) {
					callback.Invoke();
				}
			}
		}

		/// <summary>
		/// Opening cosmetics from the gift is ignored while in live mode.
		/// </summary>
		public void OnClickGift() {
			if (!Playspace.liveMode) {
				m_Messenger.Broadcast(PartsUI.Message.OpenCosmetics);
			}
		}
	}
}
