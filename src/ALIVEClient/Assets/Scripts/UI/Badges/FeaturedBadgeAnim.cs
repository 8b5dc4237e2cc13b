/*
 * Runs a featured asset's badge. Show makes it visible and starts an endless spin coroutine. Hide
 * stops the spin and then deactivates the badge. StopRotation ends spinning for good and sets the
 * badge upright.
 */
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Badge of a featured asset: spins while shown, until the asset is used.
    /// </summary>
    public class FeaturedBadgeAnim : BadgeAnim
    {
        [SerializeField] private Transform m_Spinner = null;
        [SerializeField, Tooltip("Degrees per second")] private float m_RotationSpeed = 90f;

        private Routine m_SpinRoutine;
        private bool m_Stopped;

        public override bool isVisible => gameObject.activeSelf;

        public override void Show(RectTransform inTarget)
        {
            gameObject.SetActive(true);
            // After StopRotation, showing the badge again never restarts the spin. Replace stops
            // any running spin first, so spins never stack.
            if (!m_Stopped)
                m_SpinRoutine.Replace(this, SpinRoutine());
        }

        public override Routine Hide()
        {
            m_SpinRoutine.Stop();
            return Routine.StartCall(this, () => gameObject.SetActive(false));
        }

        /// <summary>
        /// Stops spinning and puts the badge back upright.
        /// </summary>
        public void StopRotation()
        {
            m_Stopped = true;
            m_SpinRoutine.Stop();
            Spinner.localRotation = Quaternion.identity;
        }

        private Transform Spinner
        {
            get { return m_Spinner ? m_Spinner : transform; }
        }

        private System.Collections.IEnumerator SpinRoutine()
        {
            Transform spinner = Spinner;
            while (true)
            {
                // The negative speed turns it clockwise as seen from the front: at 90 degrees per
                // second and 60 frames a second, it turns 1.5 degrees per frame.
                spinner.Rotate(0, 0, -m_RotationSpeed * Routine.DeltaTime, Space.Self);
                yield return null;
            }
        }
    }
}
