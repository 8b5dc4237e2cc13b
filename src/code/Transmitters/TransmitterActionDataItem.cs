/*
 * Shows one transmitter action row, with a name label and an input label that names the input
 * bound to that action. SetAction fills the row. For hand transmitters it also subscribes to the
 * matching hot key property, so the input label is rebuilt whenever that binding changes. Clear
 * and OnDestroy drop the subscription, so a pooled or destroyed row never keeps a handler
 * attached.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BeauData;
using BeauUtil;
using BeauUtil.Debugger;
using Cooking;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public class TransmitterActionDataItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_InputNameText = null;
        [SerializeField] private TextMeshProUGUI m_NameText = null;
        
        /// <summary>
        /// Invalid until SetAction runs; its category decides which input names are looked up.
        /// </summary>
        private TransmitterID m_ID = TransmitterID.Invalid;
        private int m_InputCode = 0;
        /// <summary>
        /// Set only for hand transmitters, and kept so the handler can be removed later; null
        /// otherwise.
        /// </summary>
        private HotKeyProperty m_HandHotKeyProperty = null;

        private void OnDestroy()
            {
                if (m_HandHotKeyProperty != null)
                {
                    m_HandHotKeyProperty.OnValueChanged -= OnHandHotKeyValueChanged;
                }
            }

        public void SetAction(TransmitterID inId, int inInputCode, string inName)
            {
                if (inId != m_ID || inInputCode != m_InputCode || inName != m_InputNameText.text)
                {
                    // The old subscription is removed before m_ID changes, or a row reused for
                    // another transmitter would keep refreshing on the previous binding.
                    if (m_HandHotKeyProperty != null)
                    {
                        m_HandHotKeyProperty.OnValueChanged -= OnHandHotKeyValueChanged;
                        m_HandHotKeyProperty = null;
                    }
                    
                    m_ID = inId;
                    
                    m_InputCode = inInputCode;
                    m_NameText.text = inName;
                    
                    if (TransmitterUtil.IsHandID(m_ID))
                    {
                        // For hand transmitters the raw code is a HandInputCode; together with the
                        // category it picks the hot key whose current binding names this input.
                        HandInputCode handInputCode = (HandInputCode) inInputCode;
                        HotKeyManager hkMgr = Singleton<HotKeyManager>.I;
                        HotKeyCode code = hkMgr.GetHandTransmitterCode(TransmitterUtil.GetCategoryForID(m_ID), handInputCode);
                        m_HandHotKeyProperty = hkMgr.GetProperty(code);
                        if (m_HandHotKeyProperty != null)
                        {
                            m_HandHotKeyProperty.OnValueChanged += OnHandHotKeyValueChanged;
                        }
                    }
                    
                    RefreshInputName();
                }
            }

        public void Clear()
            {
                m_ID = TransmitterID.Invalid;
                m_InputCode = 0;
                m_NameText.text = string.Empty;
                
                if (m_HandHotKeyProperty != null)
                {
                    m_HandHotKeyProperty.OnValueChanged -= OnHandHotKeyValueChanged;
                    m_HandHotKeyProperty = null;
                }
            }
        
        private void RefreshInputName()
            {
                // An input code of 0 means no input, so the label is hidden and its text is left
                // untouched.
                m_InputNameText.gameObject.SetActive(m_InputCode != 0);
                if (m_InputCode != 0)
                {
                    m_InputNameText.text = Singleton<RobotManager>.I.transmitterManager.resources.GetInputCodeName(m_InputCode, TransmitterUtil.GetCategoryForID(m_ID), Platform.mode);
                }
            }

        /// <summary>
        /// Fires when the hand hot key is rebound; only the label text changes, and the action
        /// stays the same.
        /// </summary>
        private void OnHandHotKeyValueChanged(HotKey inHotKey)
            {
                RefreshInputName();
            }
    }
}
