/*
 * Estimates motion by keeping per-frame velocity and angular velocity samples in two ring buffers
 * that share one sample count. OnEnable sizes the buffers and takes the starting pose, each Update
 * adds one sample to each buffer, and the Get methods average the slots filled so far.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Estimates the velocity and angular velocity of its transform from its last few frames.
    /// </summary>
    public class VelocityEstimator : MonoBehaviour
    {
        [SerializeField] private int m_VelocityAverageFrames = 5;
        [SerializeField] private int m_AngularVelocityAverageFrames = 11;

        private Vector3[] m_VelocitySamples;
        private Vector3[] m_AngularVelocitySamples;
        private int m_SampleCount;
        private Vector3 m_PrevPosition;
        private Quaternion m_PrevRotation;

        private void OnEnable()
        {
            // A setting of zero or less still gets one slot.
            m_VelocitySamples = new Vector3[Mathf.Max(1, m_VelocityAverageFrames)];
            m_AngularVelocitySamples = new Vector3[Mathf.Max(1, m_AngularVelocityAverageFrames)];
            m_SampleCount = 0;
            m_PrevPosition = transform.position;
            m_PrevRotation = transform.rotation;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // A zero frame time would divide by zero, so that frame adds no sample.
            if (dt <= 0)
                return;

            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;

            // With 5 slots, the seventh sample (count 6) lands in slot 1 and replaces the oldest
            // sample.
            m_VelocitySamples[m_SampleCount % m_VelocitySamples.Length] = (position - m_PrevPosition) / dt;

            Quaternion delta = rotation * Quaternion.Inverse(m_PrevRotation);
            delta.ToAngleAxis(out float angle, out Vector3 axis);
            // ToAngleAxis gives 0 to 360 degrees, and wrapping takes the shorter way round, so 350
            // becomes -10.
            if (angle > 180)
                angle -= 360;
            m_AngularVelocitySamples[m_SampleCount % m_AngularVelocitySamples.Length] = axis * (angle * Mathf.Deg2Rad / dt);

            m_SampleCount++;
            m_PrevPosition = position;
            m_PrevRotation = rotation;
        }

        /// <summary>
        /// Average velocity over the last frames.
        /// </summary>
        public Vector3 GetVelocityEstimate()
        {
            return Average(m_VelocitySamples);
        }

        /// <summary>
        /// Average angular velocity (radians per second) over the last frames.
        /// </summary>
        public Vector3 GetAngularVelocityEstimate()
        {
            return Average(m_AngularVelocitySamples);
        }

        private Vector3 Average(Vector3[] inSamples)
        {
            if (inSamples == null || m_SampleCount == 0)
                return Vector3.zero;

            // Until a buffer fills, only its first slots hold samples; after that, slot order does
            // not change the mean.
            int count = Mathf.Min(m_SampleCount, inSamples.Length);
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < count; i++)
                sum += inSamples[i];
            return sum / count;
        }
    }
}
