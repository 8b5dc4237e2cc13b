/*
 * Trigger volume that reports isValid while at least one non-trigger collider of its target is
 * inside. With no part given, the target is a robot; otherwise it is that specific part.
 * SetTargets clears the tracked colliders and validity, so it also serves as a reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    public class EndZone : MonoBehaviour
    {
        public bool isValid { get; private set; }

        private List<Collider> m_Colliders = new List<Collider>();
        private Robot m_TargetRobot;
        private Part m_TargetPart;

        public void SetTargets(Robot inRobot, Part inPart)
        {
            m_TargetRobot = inRobot;
            m_TargetPart = inPart;
            m_Colliders.Clear();
            isValid = false;
        }

        void OnTriggerEnter(Collider other) {
            if (other.isTrigger) {
                return;
            }

            // Robot mode applies only when no part is set; with both targets null, no collider is
            // ever accepted.
            if (m_TargetPart == null && m_TargetRobot != null) {
                RoBit bit = other.GetComponentInParent<RoBit>();
                // Resolves the robot through the nearest RoBit's robot when one exists, otherwise
                // through the nearest Robot in the parents.
                if ((bit ? bit.robot : other.GetComponentInParent<Robot>()) == m_TargetRobot) {
                    m_Colliders.Add(other);
                    isValid = true;
                }

                return;
            }
            
            if (m_TargetPart != null && other.GetComponentInParent<Part>() == m_TargetPart) {
                m_Colliders.Add(other);
                isValid = true;
            }
        }

        void OnTriggerExit(Collider other) {
            if (other.isTrigger) {
                return;
            }

            // Only colliders accepted on entry are tracked, so validity drops just when the last
            // accepted one leaves.
            int index = m_Colliders.IndexOf(other);
            if (index != -1) {
                m_Colliders.RemoveAt(index);
                if (m_Colliders.Count == 0) {
                    isValid = false;
                }
            }
        }
    }
}
