/*
 * A debug list that shows each rule-script objective with a toggle (plus counter buttons for
 * counter objectives) and each penalty with amount buttons, so a tester can change them directly.
 * Populate gathers objectives from the scene's ObjectivesManager, sorted by display priority. It
 * asks the penalty manager for all penalties through a broadcast, and feeds both to the base
 * ListUI as one Sum sequence. UpdateItem then branches on which side of the Sum it gets. Two
 * dictionaries map objectives and penalty ids to their rows, so rank-change and update messages
 * can refresh toggles and counters without notifying, which keeps those refreshes from calling
 * RuleScriptCommands again. The list is rebuilt on Awake, after each scene load and on every
 * live-mode change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algebraic;
using BeauCast;
using I2.Loc;
using Lorbetor.Penalty;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class DebugObjectiveListUI : ListUI<DebugObjectiveItem, Sum<RSObjective, PenaltyData>>
    {
        #region Inspector

        /// <summary>
        /// The amounts offered as buttons on each penalty row. Each press invokes the penalty with
        /// that amount.
        /// </summary>
        [SerializeField] private int[] m_PenaltyButtonAmounts;

        [SerializeField] private CanvasGroup m_CanvasGroup;

        #endregion // Inspector

        /// <summary>
        /// Rebuilt by Populate. OnRankChange indexes it directly, so the objective must already be
        /// listed.
        /// </summary>
        private Dictionary<RSObjective, DebugObjectiveItem> m_RSObjectiveItems = new Dictionary<RSObjective, DebugObjectiveItem>();
        private Dictionary<Guid, DebugObjectiveItem> m_PenaltyItems = new Dictionary<Guid, DebugObjectiveItem>();

        private Messenger m_Messenger;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register(SceneLoader.Message.Finished, Populate)
                .Register<RSObjective>(ObjectivesManager.Message.ObjectiveRankChanged, OnRankChange)
                .Register(ObjectivesManager.Message.Updated, OnUpdate)
                .Register<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChanged);

            // Populates once at start, as well as on each SceneLoader finish message.
            Populate();
        }

        private void OnLiveModeChanged(bool inLive)
        {
            Populate();

            // Rows accept input only in live mode.
            m_CanvasGroup.interactable = inLive;
        }

        protected override void ClearItem(DebugObjectiveItem inItem)
        {
            if (inItem.OnBoolChanged != null)
            {
                inItem.toggle.onValueChanged.RemoveListener(inItem.OnBoolChanged);
            }

            // Counter listeners exist only on rows whose counter buttons were shown, so the active
            // state tells whether OnIntChanged was added.
            if (inItem.counterButtons.gameObject.activeSelf)
            {
                inItem.counterButtons.OnChange.RemoveListener(inItem.OnIntChanged);
            }
        }

        protected override void InitItem(DebugObjectiveItem inItem)
        {
        }

		protected override void UpdateItem(DebugObjectiveItem inItem, Sum<RSObjective, PenaltyData> sum)
		{
			sum.Match(objData =>
			{
				// The label tag. It stays empty for any objective type not matched below.
				string color = "";
				switch (objData.Info.Type)
				{
					case RSObjectiveType.Required:
						color = "<color=#61A1A1>MAIN</color>";
						break;
					case RSObjectiveType.Optional:
						color = "<color=#273737>SUB</color>";
						break;
					case RSObjectiveType.Unknown:
						color = "<color=#A0F0FF>OTHER</color>";
						break;
				}

				// The secret tag overrides the type tag.
				if (objData.IsSecret())
				{
					color = "<color=#907DC1>SECRET</color>";
				}

				inItem.title.text = $"[{color}] {objData.Info.Description}";
				if (objData is RSCounterObjective counter)
				{
					inItem.counterButtons.gameObject.SetActive(true);
					inItem.counterButtons.SetValue(counter.CurrentCount());

					// A new handler bound to this counter is stored, so ClearItem can later remove
					// it by the same reference.
					inItem.OnIntChanged = OnIntChanged(counter);
					inItem.counterButtons.OnChange.AddListener(inItem.OnIntChanged);
				}
				else
				{
					inItem.counterButtons.gameObject.SetActive(false);
				}
				
				// The state is set before the listener is added, so loading the current state does
				// not call Complete or UnComplete.
				inItem.toggle.isOn = objData.IsComplete();
				inItem.OnBoolChanged = OnBoolChanged(objData);
				inItem.toggle.onValueChanged.AddListener(inItem.OnBoolChanged);
				inItem.SwitchToToggle();
				m_RSObjectiveItems[objData] = inItem;
			}, (penaltyData) => {
				inItem.title.text = $"<color=#D13434>PENALTY</color> {penaltyData.displayData.description}";
				inItem.SwitchToButton();
				inItem.counterButtons.gameObject.SetActive(false);
				// Each amount button broadcasts to the penalty manager to invoke this penalty by
				// its id with the pressed amount.
				inItem.numberList.Init((amount) => {
					m_Messenger.Broadcast(PenaltyManager.Message.UseManager, (a) => a.InvokePenalty(penaltyData.id, amount));
				}, m_PenaltyButtonAmounts);
				m_PenaltyItems[penaltyData.id] = inItem;
			});
		}

        private UnityAction<bool> OnBoolChanged(RSObjective inObjective)
        {
            return (bool inVal) =>
            {
                if(inVal)
                {
                    RuleScriptCommands.Complete(inObjective);
                }
                else
                {
                    RuleScriptCommands.UnComplete(inObjective);
                }
            };
        }

        private UnityAction<int> OnIntChanged(RSCounterObjective inObjective)
        {
            return (int inVal) =>
            {
                RuleScriptCommands.SetCounter(inObjective, inVal);
            };
        }

        private void OnRankChange(RSObjective inObjective)
        {
            var i = m_RSObjectiveItems[inObjective];
            // Set without notifying, so reflecting the objective's own change does not call
            // Complete or UnComplete again.
            i.toggle.SetIsOnWithoutNotify(inObjective.IsComplete());
            if (inObjective is RSCounterObjective counter)
            {
                i.counterButtons.SetValue(counter.CurrentCount());
            }
        }

        private void OnUpdate()
        {
            foreach (var kp in m_RSObjectiveItems)
            {
                kp.Value.toggle.SetIsOnWithoutNotify(kp.Key.IsComplete());
                if (kp.Key is RSCounterObjective counter)
                {
                    kp.Value.counterButtons.SetValue(counter.CurrentCount());
                }
            }
        }

        public void Populate()
        {
            m_RSObjectiveItems.Clear();
            m_PenaltyItems.Clear();
            ObjectivesManager objectivesManager = FindObjectOfType<ObjectivesManager>();
            IEnumerable<RSObjective> objs;
            if (objectivesManager == null)
            {
                // With no ObjectivesManager in the scene, only penalties are listed.
                objs = new RSObjective[] { };
            }
            else
            {
                objs = objectivesManager.objectives.OrderBy(obj => obj.Info.DisplayPriority);
            }

            m_Messenger.Broadcast(PenaltyManager.Message.UseManager, (penaltyManager) => {
                IEnumerable<PenaltyData> penalties =
                    penaltyManager.GetAllPenalties();
                // Objectives come first as the left side of the Sum, then penalties as the right
                // side. The list is filled from inside the penalty-manager callback.
                Populate(objs.Select(Sum<RSObjective, PenaltyData>.Inl).Concat(penalties.Select(Sum<RSObjective, PenaltyData>.Inr)));
            });

        }
    }
}
