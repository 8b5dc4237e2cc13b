/*
 * Component that stores an on/off state and raises its on or off UnityEvent only when SetPower
 * actually changes that state.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    /// <summary>
    /// A prop that can be switched on and off.
    /// </summary>
    public class PoweredProp : MonoBehaviour
    {
        /// <summary>
        /// The starting state; setting it in the inspector raises no event.
        /// </summary>
        [SerializeField] private bool m_Power = false;
        [SerializeField] private UnityEvent m_OnPoweredOn = new UnityEvent();
        [SerializeField] private UnityEvent m_OnPoweredOff = new UnityEvent();

        public bool power { get { return m_Power; } }
        public UnityEvent onPoweredOn { get { return m_OnPoweredOn; } }
        public UnityEvent onPoweredOff { get { return m_OnPoweredOff; } }

        /// <summary>
        /// Switches the prop on or off.
        /// </summary>
        public void SetPower(bool inPower)
        {
            // Repeated calls with the same value do nothing, so listeners fire once per change.
            if (m_Power == inPower)
                return;

            // The state changes before the event, so listeners reading power see the new value.
            m_Power = inPower;
            if (inPower)
                m_OnPoweredOn.Invoke();
            else
                m_OnPoweredOff.Invoke();
        }
    }
}
