/*
 * A row in a live input display that names an input, either by hotkey label or plain text, and
 * highlights it while a transmitter input is held. SetTransmitter looks up the transmitter and
 * registers for per-frame updates. OnUpdate polls the input code and swaps the background and text
 * color. Clear, which also runs on disable, resets the row and deregisters.
 */
using System;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UpdateDispatching;

namespace Lorbetor
{
    public class LiveInputItem : MonoBehaviour, IUpdateHandler
    {
        [SerializeField] private HotKeyLabel m_HotKeyLabel = null;
        [SerializeField] private TextMeshProUGUI m_InputNameTextTMP = null;
        [SerializeField] private Image m_BG = null;
        [SerializeField] private Color m_Pressed;
        [SerializeField] private Color m_Normal;

        private Transmitter m_Trans = null;
        private int m_Code = 0;

        [NonSerialized] private UpdateContract m_UpdateContract;

        public void SetHotKey(HotKeyCode inCode)
        {
            m_HotKeyLabel.enabled = true;
            m_HotKeyLabel.hotKey = inCode;
            if (m_InputNameTextTMP)
                m_InputNameTextTMP.enabled = false;
        }

        public void SetInputName(string inInputName)
        {
            m_HotKeyLabel.enabled = false;
            // A null code makes the label drop any subscription and hide its own text.
            m_HotKeyLabel.hotKey = HotKeyCode.Null;
            if (m_InputNameTextTMP)
            {
                m_InputNameTextTMP.enabled = true;
                m_InputNameTextTMP.text = inInputName;
            }
        }

        public void SetTransmitter(TransmitterID inTrans, int inCode)
        {
            m_Trans = Singleton<RobotManager>.I.transmitterManager.GetTransmitter(inTrans);
            m_Code = inCode;

            m_UpdateContract.TryRegisterUpdate(this);
        }

        public void Clear()
        {
            m_HotKeyLabel.hotKey = HotKeyCode.Null;

            m_Trans = null;
            m_Code = 0;

            m_BG.enabled = false;
            m_InputNameTextTMP.color = m_Normal;

            m_UpdateContract.TryDeregisterUpdate(this);
        }

        private void OnDisable()
        {
            Clear();
        }

        public void OnUpdate()
        {
            bool inputPressed = m_Trans.GetInput(m_Code);
            // Only acts on a change of state, comparing against the background's enabled flag, so
            // nothing is written on frames where the input stays the same.
            if (inputPressed && !m_BG.enabled)
            {
                m_BG.enabled = true;
                m_InputNameTextTMP.color = m_Pressed;
            }
            else if (!inputPressed && m_BG.enabled)
            {
                m_BG.enabled = false;
                m_InputNameTextTMP.color = m_Normal;
            }
        }
    }
}
