/*
 * Counts down on a Human's speech bubble while live mode is on. It shows num, waits, decrements,
 * and restarts itself until num reaches zero. For example, num = 3 shows 3, 2 and then 1. Leaving
 * live mode stops the count and restores num from the value saved in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using static Lorbetor.Playspace;
using Lorbetor.Humans;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Humans {
    public class HumanSpeechCounter : MonoBehaviour {
        public int num = 10;
        private Messenger m_Messenger;
        private Routine m_CountRoutine;
        public HumanSpeechBubble speechBubble;
        private int m_num;



        private void Awake() {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void Start() {
            m_num = num;
        }


        IEnumerator Countdown() {

            speechBubble.UpdateSpeechBubble(num.ToString(), StateArbiter.Priority.Neutral);

            yield return 1;
            num--;
            // Reaching zero ends the chain. Otherwise the routine replaces itself with a fresh
            // Countdown, which shows the new value.
            if (num == 0) m_CountRoutine.Stop();
            else m_CountRoutine.Replace(this, Countdown());
        }


        private void OnLiveModeChanged(bool inLive) {
            if (inLive) {
                m_CountRoutine.Replace(this, Countdown());
            }
            else {
                m_CountRoutine.Stop();
                num = m_num;
            }
        }
    }
}
