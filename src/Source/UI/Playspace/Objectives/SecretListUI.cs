/*
 * Keeps the secret objectives list in step with live mode and rank changes, and shows how many
 * secrets count as displayed. On init and when leaving live mode, it mutes notifications and
 * forces secrets recorded as complete back into a completed state. On entering live mode, it
 * resets secrets without an RSPersist component and unmutes them. Rank changes mark a secret as
 * recordedAsComplete once it completes, which is the flag the other handlers replay.
 */
using System.Linq;
using Lorbetor.Scripting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
	public class SecretListUI : MonoBehaviour {
		[SerializeField] private TMP_Text m_CounterText = null;
		[SerializeField] private ObjectiveListUI m_ObjectiveList = null;
		[SerializeField] private Toggle m_CollapseButton = null;

		private BeauCast.Messenger m_Messenger;

		private void Awake() {
			m_Messenger = BeauCast.Messenger.Require(this)
				.Register<ObjectiveResults>(ObjectivesManager.Message.Initialized, OnInit)
				.Register<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChanged)
				.Register<RSObjective>(ObjectivesManager.Message.ObjectiveRankChanged, OnRankChanged);
		}

		private void OnLiveModeChanged(bool inLiveMode) {
			if (inLiveMode) {
				// Secrets carrying RSPersist keep their progress into live mode. All others start
				// over.
				foreach (var item in m_ObjectiveList.items) {
					if (item.Objective.Entity.GetRSComponent<RSPersist>() == null) {
						item.Objective.ResetObjective();
					}
					item.Objective.Info.UnmuteAudioNotification();
				}
				SetCounter();
				return;
			} else {
				var secretList = m_ObjectiveList.items.Select(a => a.Objective);
				foreach (var secret in secretList) {
					secret.Info.MuteAudioNotification();
					if (secret.recordedAsComplete) {
						Complete(secret);
					}
				}
				SetCounter();
				m_CollapseButton.isOn = false;
			}

		}

		private void OnInit(ObjectiveResults inResults) {
			// Pairs each objective with its list item, so that the item's optional SecretUIItem
			// can be initialized too.
			var secretList = m_ObjectiveList.items.Select(a => (a.Objective, a));
			foreach (var pair in secretList) {
				var secret = pair.Objective;
				var objectiveItem = pair.a;
				secret.Info.MuteAudioNotification();
				if (secret.recordedAsComplete) {
					Complete(secret);
				}
				var item = objectiveItem.GetComponent<SecretUIItem>();
				if (item) {
					item.Init();
				}
			}
			m_CollapseButton.isOn = false;
		}

		/// <summary>
		/// Resets first, then drives the objective to its completed state according to its type.
		/// For counter objectives, the count is set to the larger of its highest rank threshold and
		/// MaxValue(). For example, thresholds of 3 and 5 with a MaxValue of 4 give a count of 5.
		/// </summary>
		private void Complete(RSObjective inObjective) {
			inObjective.ResetObjective();
			switch (inObjective) {
				case RSBoolObjective bool_:
					bool_.Complete();
					break;
				case RSTieredObjective tiered:
					tiered.ActivateTier(RSObjectiveRankId.Complete);
					break;
				case RSCounterObjective counter:
					var max = counter.Ranks.Select(a => a.CounterThreshold).Max();
					max = Mathf.Max(max, counter.MaxValue());
					counter.SetCount(max);
					break;
			}
		}

		private void OnRankChanged(RSObjective inObjective) {
			if (inObjective.IsSecret()) {
				if (inObjective.IsComplete()) {
					// This flag survives resets, so the completion can be replayed when leaving
					// live mode.
					inObjective.recordedAsComplete = true;
					if (Playspace.liveMode) {
						m_CollapseButton.isOn = true;
					}
				}
				SetCounter();
			}
		}

		private void SetCounter() {
			// The denominator is every listed item. The numerator counts only the items whose
			// objective should be displayed.
			var max = m_ObjectiveList.itemCount;
			var cur = m_ObjectiveList.items.Count(a => a.Objective.ShouldDisplayInUI());
			SetCounter(cur, max);
		}

		private void SetCounter(int cur, int max) {
			m_CounterText.text = $"{cur} / {max}";
		}
	}
}
