/*
 * Plays a sound while the vacuum is on and at least one solid collider outside any RoBit overlaps
 * this trigger. Trigger enter and exit keep the set of overlapping colliders current, and the
 * VacuumIsOn setter, driven by Vacuum, starts or stops the sound to match. Exiting the last
 * collider stops the sound only while on; turning off stops it regardless.
 */
using Lorbetor.Scripting;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lorbetor {
    public class VacuumStuckSound : MonoBehaviour {
        [SerializeField]
        private RSSound m_RSSound;
        /// <summary>
        /// A HashSet ignores repeated enters of the same collider.
        /// </summary>
        private HashSet<Collider> m_CollidingObjects = new HashSet<Collider>();
        private bool m_VacuumIsOn;
        public bool VacuumIsOn {
            get {
                return m_VacuumIsOn;
            }
            set {
                m_VacuumIsOn = value;
                if (m_VacuumIsOn && m_CollidingObjects.Any() && !m_RSSound.IsPlaying()) {
                    m_RSSound.Play();
                }
                else if (!m_VacuumIsOn && m_RSSound.IsPlaying()) {
                    m_RSSound.Stop();
                }
            }
        }

        private void OnTriggerEnter(Collider col) {
            if (!col.GetComponentInParent<RoBit>() && !col.isTrigger) {
                m_CollidingObjects.Add(col);
                if (!m_RSSound.IsPlaying() && m_VacuumIsOn) {
                    m_RSSound.Play();
                }
            }
        }

        private void OnTriggerExit(Collider col) {
            if (m_CollidingObjects.Contains(col)) {
                m_CollidingObjects.Remove(col);
                if (m_CollidingObjects.Count == 0 && m_VacuumIsOn && m_RSSound.IsPlaying()) {
                    m_RSSound.Stop();
                }
            }
        }
    }
}
