/*
 * Scene-local singleton that collects LevelCamTriggers as they enable and disable. On every
 * live-mode change it calls SetTriggerEnabled on all of them with the new mode.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using BeauCast;
using BeauUtil;

namespace Lorbetor
{
    /// <summary>
    /// Keeps track of the level camera triggers and toggles them with live mode.
    /// </summary>
    [LoadableSoloPrefab]
    public class LevelCamManager : Singleton<LevelCamManager>
    {
        private List<LevelCamTrigger> m_Triggers = new List<LevelCamTrigger>();
        private ReadOnlyCollection<LevelCamTrigger> m_TriggersRO;
        private Messenger m_Messenger;

        public IReadOnlyList<LevelCamTrigger> triggers {
            // Built lazily as a wrapper over the same list, so it always reflects later
            // registrations without copying.
            get { return m_TriggersRO ?? (m_TriggersRO = new ReadOnlyCollection<LevelCamTrigger>(m_Triggers)); }
        }

        protected override bool IsLocalToScene { get { return true; } }

        protected override void Awake() {
            base.Awake();
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        public void RegisterCamTrigger(LevelCamTrigger inTrigger) {
            // No duplicate check; a trigger enabled twice without disabling would appear twice.
            m_Triggers.Add(inTrigger);
        }

        public void DeregisterCamTrigger(LevelCamTrigger inTrigger) {
            m_Triggers.Remove(inTrigger);
        }

        private void OnLiveModeChanged(bool inMode) {
            // Index loop over the live list; a trigger that deregisters during this call would
            // shift the indices.
            for (int i = 0; i < m_Triggers.Count; ++i) {
                m_Triggers[i].SetTriggerEnabled(inMode);
            }
        }
    }
}
