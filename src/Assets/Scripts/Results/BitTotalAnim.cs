/*
 * Shows a running bit total on the results screen that counts up with an animator trigger per
 * collected bit. Init subscribes to the results messages, seeds the total from BitManager and
 * forces the panel off. OnCollect then either starts CollectionRoutine or, while one is running,
 * only raises m_BitTotal so the running loop catches up. Close stops the routine, resets state and
 * deregisters the same four handlers Init registered, so Init must run before Close.
 * OnSequenceFinish hides the panel four real seconds after the results sequence ends, but only if
 * the panel was shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauCast;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class BitTotalAnim : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private TMP_Text m_TotalText = null;
        [SerializeField] private Animator m_Animator = null;
        [SerializeField] private Transform m_BitTarget;

        #endregion // Inspector

        /// <summary>
        /// -1 marks that no total is loaded. Init overwrites it and Close restores it.
        /// </summary>
        private int m_BitTotal = -1;
        /// <summary>
        /// Records whether "ToOn" has been sent, so Show and CollectionRoutine fire it at most once
        /// per on-state.
        /// </summary>
        private bool m_IsOn = false;
        private Routine m_Routine;
        private Messenger m_Messenger;
        public Transform bitTarget => m_BitTarget;

        public void Init()
        {
            m_Messenger = Messenger.Require(this)
                .Register(ResultsUI.Message.OnCollectBit, OnCollect)
                .Register(ResultsUI.Message.OnReplay, Close)
                .Register(ResultsUI.Message.OnShipIt, Close)
                .Register(ResultsUI.Message.OnSequenceFinished, OnSequenceFinish);
            m_BitTotal = BitManager.GetBitsSeenInChallengeSelect(out int _);
            m_TotalText.SetText("{0}", m_BitTotal);
            m_Animator.SetTrigger("SetOff");
        }

        public void Close()
        {
            m_Routine.Stop();
            m_BitTotal = -1;
            m_IsOn = false;
            m_Animator.SetTrigger("SetOff");
            m_Messenger.Deregister(ResultsUI.Message.OnCollectBit, OnCollect)
                .Deregister(ResultsUI.Message.OnReplay, Close)
                .Deregister(ResultsUI.Message.OnShipIt, Close)
                .Deregister(ResultsUI.Message.OnSequenceFinished, OnSequenceFinish);
        }

        public void OnCollect()
        {
            // While a count-up is running, only the target grows. The routine's loop compares
            // against the live field, so the extra bit is still counted.
            if (m_Routine.Exists())
            {
                m_BitTotal++;
                return;
            }

            // The post-increment passes the old total and raises the field. For example, a total
            // of 5 starts the routine with 5 while the field becomes 6, which gives one "BitCount"
            // step.
            m_Routine.Replace(CollectionRoutine(m_BitTotal++));
        }

        public void Show()
        {
            if (!m_IsOn)
            {
                m_Animator.SetTrigger("ToOn");
                m_IsOn = true;
            }
        }

        private IEnumerator CollectionRoutine(int oldBitTotal)
        {
            if (!m_IsOn)
            {
                m_Animator.SetTrigger("ToOn");
                m_IsOn = true;
                // Waits for the layer 0 animation so counting starts after the panel has opened.
                yield return m_Animator.WaitToCompleteAnimation(0);
            }

            while (oldBitTotal < m_BitTotal)
            {
                m_Animator.SetTrigger("BitCount");
                // The text shows the current target, not oldBitTotal. Several queued bits
                // therefore jump the display straight to the final value, while the trigger still
                // fires once per bit.
                m_TotalText.SetText("{0}", m_BitTotal);
                oldBitTotal++;
                yield return Routine.WaitRealSeconds(0.15f);
            }
        }

        private void OnSequenceFinish()
        {
            if (m_IsOn)
            {
                // This routine is started without an owner, and Close does not stop it.
                Routine.Start(OnSequenceFinishRoutine());
            }
        }

        private IEnumerator OnSequenceFinishRoutine()
        {
            yield return Routine.WaitRealSeconds(4f);
            m_Animator.SetTrigger("ToOff");
        }
    }
}
