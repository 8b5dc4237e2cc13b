/*
 * Turns the seven-way signal detector's state into an attract or repel mode and shows the matching
 * icon. Powering up resets the detector to Off. Each power tick then reads the detector from the
 * shared signal listener. Only when the state changes does it rewrite both flags and toggle both
 * icons. Every tick returns zero, so the part reports no current drawn.
 */
using BeauData;
using BeauPools;
using BeauUtil;
using Lorbetor.Robocode;
using UnityEngine;

namespace Lorbetor
{
    public class Attractor : ControllableBase
    {
        [SerializeField]
        private GameObject m_AttractIcon;
        [SerializeField]
        private GameObject m_RepelIcon;

        /// <summary>
        /// The constructor arguments are passed as given; the detector type defines what they mean.
        /// </summary>
        private SevenWaySignalDetector m_SignalDetector = new SevenWaySignalDetector(0, 2, 4, 1, 3, 5, 6);

        private bool m_Attracting;
        private bool m_Repelling;
        private SevenWaySignalDetector.State m_State;

        #region Events

        public override ControllableBase.Class type { get { return ControllableBase.Class.Other; } }
        public bool isAttracting { get { return m_Attracting; } }
        public bool isRepelling { get { return m_Repelling; } }

        protected override void OnInit() { }
        protected override void OnShutdown() { }

        protected override void StartPower()
        {
            m_State = SevenWaySignalDetector.State.Off;
            m_SignalDetector.Reset(m_State);
        }
        protected override float OnPower(float inPower)
        {

            SevenWaySignalDetector.State state = m_SignalDetector.Detect(signalListener, out float drive);

            // The icons are touched only when the state changes, so a steady signal makes no
            // SetActive calls. Any state other than Off, Primary or Secondary leaves both flags as
            // they were but still refreshes both icons.
            if (state != m_State)
            {
                switch (state)
                {
                    case SevenWaySignalDetector.State.Off:
                        m_Attracting = false;
                        m_Repelling = false;
                        break;
                    case SevenWaySignalDetector.State.Primary:
                        m_Attracting = true;
                        m_Repelling = false;
                        break;
                    case SevenWaySignalDetector.State.Secondary:
                        m_Attracting = false;
                        m_Repelling = true;
                        break;
                }

                m_RepelIcon.SetActive(m_Repelling);
                m_AttractIcon.SetActive(m_Attracting);
            }

            m_State = state;

            // Reports zero current drawn on every tick.
            return 0;
        }
        protected override void EndPower() { }
        #endregion // Events
    }
}
