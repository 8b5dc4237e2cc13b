/*
 * Binds a set of toggles to bits of the shared joint mask setting, and a guide toggle to the
 * show-joints-guide setting. Each toggle gets a handler, built once in Awake, that sets or clears
 * its own bit. The setting's change event refreshes every toggle without firing those handlers, so
 * the two directions don't loop. Handlers and the subscription are added in OnEnable and removed
 * in OnDisable.
 */
using BeauRoutine;
using BeauUtil;
using BeauUtil.Debugger;

using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
    public class JointMaskItem : MonoBehaviour
    {
        [SerializeField] private Toggle m_Toggle;
        [SerializeField] private JointMask m_Flag;

        public Toggle toggle
        {
            get { return m_Toggle; }
        }

        public JointMask flag
        {
            get { return m_Flag; }
        }
    }

    public class JointMaskUI : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("m_Toggles")]
        private JointMaskItem[]     m_Items = null;

        [SerializeField]
        private Toggle              m_GuideToggle = null;

        /// <summary>
        /// Alpha used while the group is not interactable; full alpha is used otherwise.
        /// </summary>
        [SerializeField]
        private float               m_NoninterableAlpha = 0.1f;

        [NonSerialized]             private UnityAction<bool>[] m_Handles = null;

        [SerializeField]
        private CanvasGroup m_CanvasGroup;

        private TogglePropertyBinding m_GuideBinding;

        public bool interactable {
            get
            {
                return m_CanvasGroup.interactable;
            }
            set
            {
                if (value != m_CanvasGroup.interactable)
                {
                    m_CanvasGroup.interactable = value;
                    m_CanvasGroup.alpha = m_CanvasGroup.interactable ? 1 : m_NoninterableAlpha;
                }
            }
        }

        private void Awake()
        {
            m_Handles = new UnityAction<bool>[m_Items.Length];
            for (int i = 0; i < m_Items.Length; ++i)
            {
                var flag = m_Items[i].flag;
                m_Handles[i] = ((val) => {
                    // Example: with mask 0101 and this flag 0100, turning the toggle off gives
                    // 0101 & 1011 = 0001, and turning it on again gives back 0101.
                    if (val)
                        GameSettings.properties.jointMask.Value |= flag;
                    else
                        GameSettings.properties.jointMask.Value &= ~flag;
                }
                );
            }


            // Sets the starting alpha to match the group's initial state, because the setter only
            // acts on a change.
            m_CanvasGroup.alpha = m_CanvasGroup.interactable ? 1 : m_NoninterableAlpha;
        }

        private void OnEnable()
        {
            var props = GameSettings.properties;
            props.jointMask.OnValueChanged += this.OnMaskChanged;
            // Calling the handler once syncs the toggles with the current mask before any change
            // arrives.
            this.OnMaskChanged(props.jointMask.Value);

            for (int i = 0; i < m_Items.Length; ++i)
                m_Items[i].toggle.onValueChanged.AddListener(m_Handles[i]);

            m_GuideBinding.Bind(m_GuideToggle, props.showJointsGuide);
        }

        private void OnDisable()
        {
            for (int i = 0; i < m_Items.Length; ++i)
                m_Items[i].toggle.onValueChanged.RemoveListener(m_Handles[i]);

            // The unsubscribe only runs while GameSettings reports available.
            if (GameSettings.available)
                GameSettings.properties.jointMask.OnValueChanged -= this.OnMaskChanged;

            m_GuideBinding.Unbind();
        }

        private void OnMaskChanged(JointMask inMask)
        {
            for (int i = 0; i < m_Items.Length; ++i)
                m_Items[i].toggle.SetIsOnWithoutNotify((inMask & m_Items[i].flag) != 0);
        }
    }
}
