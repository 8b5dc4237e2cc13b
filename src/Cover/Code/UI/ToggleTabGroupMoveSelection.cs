/*
 * Exclusive tab group like ToggleTabGroup that also moves a selection marker onto the chosen
 * toggle and shows that tab's sprite on it. A tab's content object is optional and is skipped when
 * unassigned. The first OnEnable wires each toggle once and selects at most one starting tab
 * without touching the marker, which first moves when a toggle changes. m_CurrentIndex is -1 while
 * nothing is selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class ToggleTabGroupMoveSelection : MonoBehaviour {
        [Serializable]
        public struct Tab {
            public Toggle toggle;
            public GameObject gameObject;
            public bool startOn;
            public Sprite sprite;
        }
        
        [SerializeField] private Transform m_Selection = null;

        [SerializeField] private Image m_SelectionImage = null;
        [SerializeField] private bool m_AllowSwitchOff = false;
        [SerializeField] private Tab[] m_Tabs = null;

        private int m_CurrentIndex = -1;
        private bool m_Initialized;

        private void OnEnable()
        {
            if (!m_Initialized)
            {
                m_Initialized = true;
                m_CurrentIndex = -1;

                for (int i = 0; i < m_Tabs.Length; ++i)
                {
                    // Copied so that each listener keeps its own index rather than the shared loop
                    // variable.
                    int captureIndex = i;
                    ref var tab = ref m_Tabs[i];
                    Toggle toggle = tab.toggle;
                    // The first startOn tab wins; with switching off allowed, its toggle must also
                    // be active. Setting isOn before adding the listener fires no callback.
                    var startOn = tab.startOn && (m_CurrentIndex == -1) && (!m_AllowSwitchOff || toggle.gameObject.activeSelf);
                    toggle.isOn = startOn;
                    if (tab.gameObject)
                    {
                        tab.gameObject.SetActive(startOn);
                    }

                    if (startOn)
                    {
                        m_CurrentIndex = captureIndex;
                    }

                    toggle.onValueChanged.AddListener(
                        (bool inValue) => { OnToggleValueChanged(ref m_Tabs[captureIndex], captureIndex, inValue); }
                    );
                }
            }
        }

        private void OnToggleValueChanged(ref Tab inTab, int inIndex, bool inValue)
        {
            // Drops redundant events, including those raised by the unchecks and re-checks below,
            // so they don't recurse.
            if (inIndex == m_CurrentIndex && inValue || inIndex != m_CurrentIndex && !inValue)
            {
                return;
            }

            if (inValue)
            {
                int lastIndex = m_CurrentIndex;
                m_CurrentIndex = inIndex;

                // The marker takes the new toggle's world position. inTab is that same tab, so its
                // sprite goes on the marker image.
                m_Selection.position = m_Tabs[m_CurrentIndex].toggle.transform.position;
                m_SelectionImage.sprite = inTab.sprite;

                if (lastIndex != -1)
                {
                    if (m_Tabs[lastIndex].gameObject)
                    {
                        m_Tabs[lastIndex].gameObject.SetActive(false);
                    }

                    if (m_Tabs[lastIndex].toggle.isOn)
                    {
                        m_Tabs[lastIndex].toggle.isOn = false;
                    }
                }

                if (m_Tabs[m_CurrentIndex].gameObject)
                {
                    m_Tabs[m_CurrentIndex].gameObject.SetActive(true);
                }
                if (!m_Tabs[m_CurrentIndex].toggle.isOn)
                {
                    m_Tabs[m_CurrentIndex].toggle.isOn = true;
                }
            }
            else if (!inValue && inIndex == m_CurrentIndex)
            {
                // Clearing the current toggle empties the selection only if that is allowed.
                // Otherwise the toggle is checked again, and that callback returns at the guard.
                // The marker stays where it was in either case.
                if (m_AllowSwitchOff)
                {
                    m_CurrentIndex = -1;
                    if (inTab.gameObject)
                    {
                        inTab.gameObject.SetActive(false);
                    }
                }
                else
                {
                    m_Tabs[m_CurrentIndex].toggle.isOn = true;
                }
            }
        }

        /// <summary>
        /// Linear search by content object; returns null when no tab matches.
        /// </summary>
        public Toggle FindToggle(GameObject inTab)
        {
            for (int i = 0; i < m_Tabs.Length; ++i)
            {
                if (m_Tabs[i].gameObject == inTab)
                {
                    return m_Tabs[i].toggle;
                }
            }

            return null;
        }
    }

}
