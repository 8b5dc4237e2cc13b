/*
 * Shows or hides a rod's see-through renderers. A rod is visible only when the global SetXRay
 * message allows it and, if game settings are available, the show-rod-x-rays setting is on. Each
 * rod listens to the message and, while enabled, to the setting.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// The see-through copy of a rod, drawn over the parts that hide it.
    /// Shown while the "rod x-rays" setting is on and no one has turned x-rays off.
    /// </summary>
    public class XRayRod : MonoBehaviour {
        static public class Message {
            /// <summary>
            /// Turns every rod's x-ray on or off.
            /// </summary>
            static public readonly MsgType<bool> SetXRay = MsgType.Declare<bool>("XRayRod.SetXRay").Immediate().Force();
        }

        /// <summary>
        /// When left empty, this is filled in Awake with every child renderer, including inactive
        /// ones.
        /// </summary>
        [SerializeField] private Renderer[] m_Renderers = null;

        /// <summary>
        /// Static, so one SetXRay message sets the state for all rods; it starts allowed.
        /// </summary>
        static private bool s_Allowed = true;

        /// <summary>
        /// Records whether OnEnable subscribed, so OnDisable unsubscribes only if it did.
        /// </summary>
        private bool m_Listening;

        private void Awake() {
            if (m_Renderers == null || m_Renderers.Length == 0)
                m_Renderers = GetComponentsInChildren<Renderer>(true);
            // Registered once in Awake, so disabled rods still record the message and take it into
            // account at their next Refresh.
            Messenger.Require(this).Register<bool>(Message.SetXRay, OnSetXRay);
        }

        private void OnEnable() {
            if (GameSettings.available) {
                GameSettings.properties.showRodXRays.OnValueChanged += OnShowChanged;
                m_Listening = true;
            }
            // Refreshes on enable, so a change missed while disabled is shown at once.
            Refresh();
        }

        private void OnDisable() {
            if (m_Listening && GameSettings.available)
                GameSettings.properties.showRodXRays.OnValueChanged -= OnShowChanged;
            m_Listening = false;
        }

        private void OnSetXRay(bool inAllowed) {
            s_Allowed = inAllowed;
            Refresh();
        }

        private void OnShowChanged(bool inShow) {
            Refresh();
        }

        private void Refresh() {
            // Without game settings, only the SetXRay state decides.
            bool show = s_Allowed && (!GameSettings.available || GameSettings.properties.showRodXRays.Value);
            for (int i = 0; i < m_Renderers.Length; ++i) {
                if (m_Renderers[i])
                    m_Renderers[i].enabled = show;
            }
        }
    }
}
