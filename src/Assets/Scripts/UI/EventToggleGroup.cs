/*
 * Runs a set of UI toggles as a single-choice group that tracks which toggle is on and raises an
 * event with it. The serialized toggles are wired lazily by InitSerializedToggles, which every
 * public entry point calls first, and AddToggle and RemoveToggle change the set at runtime. Each
 * toggle gets a listener closure, stored in a handle so it can be removed later.
 * OnToggleValueChanged keeps the other toggles off when one turns on, and CheckCurrentToggle
 * repairs the current choice after the set changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Lorbetor
{
    /// <summary>
    /// Similar to ToggleGroup, but with exposed toggle reference and evented behavior.
    /// </summary>
    public class EventToggleGroup : MonoBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff; // custom, not part of UI toggle group
        [SerializeField] private Toggle[] m_Toggles;
        [SerializeField] private Toggle m_CurrentToggle;
        [SerializeField] private ToggleGroupEvent m_OnToggleChanged = new ToggleGroupEvent();

        /// <summary>
        /// Holds one entry per wired toggle with the exact delegate passed to AddListener, because
        /// RemoveListener needs that same instance. The list order defines currentToggleIndex.
        /// </summary>
        private List<ToggleHandle> m_Handles = new List<ToggleHandle>();
        /// <summary>
        /// Stops the serialized toggles from being wired twice, which would add duplicate listeners
        /// and handles.
        /// </summary>
        private bool m_SerializedTogglesInitialized;

        /// <summary>
        /// Allows all toggles to be off.
        /// </summary>
        public bool allowSwitchOff {
          get { return m_AllowSwitchOff; }
          set { m_AllowSwitchOff = value; }
        }

        /// <summary>
        /// Currently active toggle.
        /// </summary>
        public Toggle currentToggle {
          get { return m_CurrentToggle; }
        }

        /// <summary>
        /// Event triggered when a toggle is activated.
        /// </summary>
        public ToggleGroupEvent onToggleChanged {
          get { return m_OnToggleChanged; }
        }

        /// <summary>
        /// Returns the index of the current toggle.
        /// </summary>
        public int currentToggleIndex {
          get {
            // Returns -1 when nothing is current, and also before initialization, when the handle
            // list is still empty.
            return m_Handles.FindIndex((h) => h.toggle == m_CurrentToggle);
          }
          set {
            Toggle toggle = null;
            // Once handles exist, the index is taken from handle order. Before that, it is checked
            // against the serialized array and triggers initialization. Setting isOn fires the
            // toggle's listener, which makes it current and raises the event; a toggle that is
            // already on changes nothing.
            if (m_Handles.Count > 0) {
              toggle = m_Handles[value].toggle;
            } else if (m_Toggles != null && value >= 0 && value < m_Toggles.Length && (bool) m_Toggles[value]) {
              InitSerializedToggles();
              toggle = m_Toggles[value];
            }
            if (toggle != null && !toggle.isOn) {
              toggle.isOn = true;
            }
          }
        }

        #region Unity Events

        private void Start() {
          InitSerializedToggles();
        }

        #endregion // Unity Events

        #region Toggle Handling

        /// <summary>
        /// Initializes the serialized toggles.
        /// </summary>
        public void InitSerializedToggles() {
          if (!m_SerializedTogglesInitialized) {
            m_SerializedTogglesInitialized = true;
            for (int i = 0; i < m_Toggles.Length; ++i) {
              Toggle toggle = m_Toggles[i];
              // The first toggle found on becomes current and every other one is forced off, so if
              // toggles 0 and 2 are both on, only 0 stays on. These writes happen before the
              // listener is attached, so they raise no group event.
              if (toggle.isOn && m_CurrentToggle == null) {
                m_CurrentToggle = toggle;
              }
              toggle.isOn = toggle == m_CurrentToggle;
              // The lambda captures the loop-local toggle, so each listener reports its own
              // toggle.
              UnityAction<bool> onValueChanged = (inValue) => OnToggleValueChanged(toggle, inValue);
              m_Handles.Add(new ToggleHandle() { toggle = toggle, action = onValueChanged });
              toggle.onValueChanged.AddListener(onValueChanged);
            }
          }
        }

        /// <summary>
        /// Adds a toggle.
        /// </summary>
        public void AddToggle(Toggle inToggle) {
          InitSerializedToggles();
          // Duplicates are ignored. A newcomer that is on is switched off if a current toggle
          // exists, or becomes current if none does. Both happen before its listener is added, so
          // neither fires an event.
          if (m_Handles.Exists((h) => h.toggle == inToggle)) {
            return;
          } else if (m_CurrentToggle != null && inToggle.isOn) {
            inToggle.isOn = false;
          } else if (m_CurrentToggle == null && inToggle.isOn) {
            m_CurrentToggle = inToggle;
          }
          UnityAction<bool> onValueChanged = (inValue) => OnToggleValueChanged(inToggle, inValue);
          inToggle.onValueChanged.AddListener(onValueChanged);
          m_Handles.Add(new ToggleHandle() { toggle = inToggle, action = onValueChanged });
          CheckCurrentToggle();
        }

        /// <summary>
        /// Removes a toggle.
        /// </summary>
        public void RemoveToggle(Toggle inToggle) {
          InitSerializedToggles();
          int removeIdx = m_Handles.FindIndex((h) => h.toggle == inToggle);
          if (removeIdx == -1) {
            return;
          }
          ToggleHandle handle = m_Handles[removeIdx];
          // The stored delegate is the one that was registered, so only this group's listener is
          // detached.
          inToggle.onValueChanged.RemoveListener(handle.action);
          m_Handles.RemoveAt(removeIdx);
          // Removing the current toggle clears it. CheckCurrentToggle then picks the first
          // remaining handle unless switch-off is allowed.
          if (inToggle == m_CurrentToggle) {
            m_CurrentToggle = null;
          }
          CheckCurrentToggle();
        }

        /// <summary>
        /// Ensures the current toggle is valid and switched on.
        /// </summary>
        private void CheckCurrentToggle() {
          // Try toggle next one
          if (!m_AllowSwitchOff && m_CurrentToggle == null
            || !m_Handles.Exists((h) => h.toggle == m_CurrentToggle)) {
            // This runs when no toggle is current and switch-off is not allowed, or when the
            // current toggle is not among the handles, which also covers a null current. The
            // replacement is the first handle, or null when switch-off is allowed or the group is
            // empty.
            m_CurrentToggle = (!m_AllowSwitchOff) && m_Handles.Count > 0 ? m_Handles[0].toggle : null;
          }

          if (m_CurrentToggle != null && !m_CurrentToggle.isOn) {
            // Switching the toggle on goes through its listener, which turns the others off and
            // raises the change event.
            m_CurrentToggle.isOn = true;
          }
        }

        /// <summary>
        /// Event handler for toggle value being changed.
        /// </summary>
        private void OnToggleValueChanged(Toggle inToggle, bool inValue) {
          // If toggle reactivated, trigger anyway
          if (inToggle == m_CurrentToggle && inValue) {
            m_OnToggleChanged.Invoke(m_CurrentToggle);
            return;
          } else if (inToggle != m_CurrentToggle && !inValue) {
            // A non-current toggle turning off is the echo of the sync loop below, so it is
            // ignored.
            return;
          }
          Toggle lastToggle = m_CurrentToggle;

          // For sanity: Sync toggle on states
          if (inValue) {
            m_CurrentToggle = inToggle;
            // Turning the other toggles off re-enters this handler with inValue false, and those
            // calls return at the early check above.
            for (int i = 0; i < m_Handles.Count; ++i) {
              var handle = m_Handles[i];
              Toggle toggle = handle.toggle;
              bool bShouldBeOn = toggle == m_CurrentToggle;
              if (toggle.isOn != bShouldBeOn) {
                toggle.isOn = bShouldBeOn;
              }
            }
          } else if (!inValue && inToggle == m_CurrentToggle) {
            if (m_AllowSwitchOff) {
              m_CurrentToggle = null;
            } else {
              // Without switch-off, turning the current toggle off is reverted at once. The revert
              // re-enters this handler as a reactivation, which raises the event; lastToggle then
              // equals current, so no second event fires.
              m_CurrentToggle.isOn = true;
            }
          }

          // The event fires only when the choice actually changed, including a change to null when
          // switch-off is allowed.
          if (lastToggle != m_CurrentToggle) {
            m_OnToggleChanged.Invoke(m_CurrentToggle);
          }
        }

        #endregion // Toggle Handling

        #region Types

        [Serializable]
        public sealed class ToggleGroupEvent : UnityEvent<Toggle> { }

        private struct ToggleHandle
        {
          public Toggle toggle;
          public UnityAction<bool> action;
        }

        #endregion // Types
    }
}
