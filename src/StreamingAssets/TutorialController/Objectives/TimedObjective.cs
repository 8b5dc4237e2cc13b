/*
 * Completes after a configured delay has passed while listening, advancing its timer through the
 * update dispatcher each frame. It can block mode switching while it waits. It does this by
 * broadcasting messages that disable switching and the mode-switch button. On stopping, including
 * the stop caused by Complete, it broadcasts the reverse.
 */
using System;
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using BeauCast;
using TMPro;

namespace Lorbetor
{
    public class TimedObjective : TutorialObjective, UpdateDispatching.IUpdateHandler
    {
        [SerializeField] private float m_Delay = 1;
        [SerializeField] private bool m_DisableSwitchingModesDuringWait = true;

        [NonSerialized] private UpdateDispatching.UpdateContract m_UpdateContract;

        private float m_Timer;

        public void OnUpdate()
        {
            // The check comes before the increment, so completion lands on the update after the
            // timer reaches the delay. A delay of 0 completes on the first update.
            if (m_Timer >= m_Delay)
            {
                Complete();
                return;
            }
            m_Timer += Time.deltaTime;
        }

        #region Listening

        protected override void OnStartListening()
        {
            if (m_DisableSwitchingModesDuringWait)
            {
                Messenger.Root.Broadcast<bool>(Playspace.Message.DisableSwitchDuringTutorial, true);
                Messenger.Root.Broadcast<bool>(BottomBarUI.Message.EnableModeSwitchButton, false);
            }
            m_UpdateContract.TryRegisterUpdate(this);
        }

        protected override void OnStopListening()
        {
            // The same flag gates the broadcasts here and in OnStartListening, so each disable is
            // paired with an enable.
            if (m_DisableSwitchingModesDuringWait)
            {
                Messenger.Root.Broadcast<bool>(Playspace.Message.DisableSwitchDuringTutorial, false);
                Messenger.Root.Broadcast<bool>(BottomBarUI.Message.EnableModeSwitchButton, true);
            }
            m_UpdateContract.TryDeregisterUpdate(this);
        }

        #endregion // Listening
    }
}
