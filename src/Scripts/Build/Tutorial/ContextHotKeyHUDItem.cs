/*
 * Holds one HUD tip's data, divider, bounds rectangle and localized label, and lets the HUD swap
 * in replacement data for a while. ContextsData returns the replacement when one is set and the
 * serialized data otherwise, so every context check in ContextHotKeyHUDUI follows the swap.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BeauUtil;
using I2.Loc;

namespace Lorbetor {
    public class ContextHotKeyHUDItem : MonoBehaviour {

        [SerializeField] private ContextHotKeyHUDData m_contextsData = null;
        [SerializeField] private GameObject m_divider = null;
        [SerializeField] private RectTransform m_cameraBoundsRectTransform = null;
        [SerializeField] private Localize m_I2LocalizeText = null;

        private ContextHotKeyHUDData overrideContextData = null;

        public ContextHotKeyHUDData ContextsData {
            get {
                return overrideContextData == null ? m_contextsData : overrideContextData;
            }
        }

        public GameObject Divider {
            get { return m_divider; }
        }

        public RectTransform CameraBoundsRectTransform {
            get { return m_cameraBoundsRectTransform; }
        }

        public Localize I2LocalizeText {
            get { return m_I2LocalizeText; }
        }

        /// <summary>
        /// Returns false and does nothing when no divider is assigned.
        /// </summary>
        public bool SetDividerActive(bool isActive) {
            if (m_divider != null) {
                m_divider.SetActive(isActive);
                return true;
            }
            return false;
        }

        public void OverrideContext(ContextHotKeyHUDData inData) {
            overrideContextData = inData;
            string result;
            // Points the label at the replacement's tip term; inData must not be null, since its
            // LocalizedTip is read here.
            inData.LocalizedTip.TryGetValue(out result);
            m_I2LocalizeText.Term = result;
        }

        public void ClearOverrideContext() {
            overrideContextData = null;
        }

    }
}
