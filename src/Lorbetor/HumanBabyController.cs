/*
 * Each frame, sets the animator's idle and staring flags from the public fields and, while
 * staring, turns the head toward the target at a capped rate.
 */
using UnityEngine;

namespace Lorbetor.Humans
{
    /// <summary>
    /// A baby: idles, or turns its head to stare at something shiny.
    /// </summary>
    public class HumanBabyController : MonoBehaviour
    {
        [SerializeField] private Transform m_Head = null;
        [SerializeField] private Animator m_Animator = null;
        [SerializeField] private float m_TurnSpeed = 90f;

        /// <summary>
        /// While set, the baby stays idle and does not stare.
        /// </summary>
        public bool stayIdle;

        /// <summary>
        /// What the baby stares at.
        /// </summary>
        public Transform stareTarget;

        /// <summary>
        /// If the baby is staring at its target.
        /// </summary>
        public bool isStaring;

        private void Update()
        {
            bool staring = !stayIdle && isStaring && stareTarget != null;

            if (m_Animator != null)
            {
                m_Animator.SetBool("isIdle", !staring);
                m_Animator.SetBool("isStaring", staring);
            }

            if (!staring || m_Head == null)
                return;

            Vector3 toTarget = stareTarget.position - m_Head.position;
            // A near-zero offset has no usable look direction, so the head is left as it is.
            if (toTarget.sqrMagnitude < 0.0001f)
                return;

            Quaternion look = Quaternion.LookRotation(toTarget);
            float angle = Quaternion.Angle(m_Head.rotation, look);
			// A t of speed·dt/angle turns at most m_TurnSpeed degrees per second: at 90°/s, dt
			// 0.02 and a 30° gap, t is 0.06, a 1.8° step. Slerp clamps t at 1 for small gaps, and
			// the angle check avoids dividing by zero.
			if (angle > 0f)
				m_Head.rotation = Quaternion.Slerp(m_Head.rotation, look, m_TurnSpeed * Time.deltaTime / angle);
        }
    }
}
