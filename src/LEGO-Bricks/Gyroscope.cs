/*
 * Reports a part's angular velocity and its orientation relative to power-up, both raw and
 * smoothed, on each physics step. StartPower records the starting rotation that serves as zero and
 * registers for fixed updates. Each step samples the rigidbody, feeds both filters, and publishes
 * four values while a script references the part.
 */
using UpdateDispatching;
using UnityEngine;
using BeauData;

namespace Lorbetor
{
    public class Gyroscope : ControllableBase, IFixedUpdateHandler
    {
        [SerializeField] private AnimationCurve m_FilterWeight = default;

        private LowPassFilter<Vector3> velocityFilter;
        private LowPassFilter<Vector3> rotationFilter;

        private const string k_VelocityKey = "velocity";
        private const string k_RotationKey = "orientation";
        private const string k_FilteredVelocityKey = "filtered_velocity";
        private const string k_FilteredRotationKey = "filtered_orientation";

        private Quaternion m_StartingRotation;

        public override ControllableBase.Class type
        {
            get { return ControllableBase.Class.Gyroscope; }
        }

        protected override void StartPower()
        {
            // Captured on every power-up, so orientation readings restart at zero each time the
            // sensor is powered.
            m_StartingRotation = part.currentRigidbody.transform.rotation;

            UpdateContract.RegisterFixedUpdate(this);
        }

        protected override void EndPower()
        {
            UpdateContract.DeregisterFixedUpdate(this);
        }

        protected override void OnInit()
        {
            const int FilterHistoryLength = 16;

            velocityFilter = new LowPassFilter<Vector3>((x, v)=> x * v, (u, v) => u + v, Vector3.zero, m_FilterWeight, FilterHistoryLength);
            rotationFilter = new LowPassFilter<Vector3>((x, v)=> x * v, (u, v) => u + v, Vector3.zero, m_FilterWeight, FilterHistoryLength);
        }

        protected override float OnPower(float inPower)
        {
            return inPower;
        }

        protected override void OnShutdown()
        {
            
        }

        void IFixedUpdateHandler.OnFixedUpdate()
        {
            Rigidbody body = part.currentRigidbody;
            // The rigidbody's angular velocity is in world space; converting it gives the spin
            // about the body's own axes.
            var velocity = body.transform.InverseTransformDirection(body.angularVelocity);
            // Rotation since power-up composed in the world frame, as Euler angles in the 0..360
            // range.
            var rotation = (body.transform.rotation * Quaternion.Inverse(m_StartingRotation)).eulerAngles;

            velocityFilter.Insert(velocity);
            // DeltaAngle maps each angle into -180..180 before filtering so averaging does not
            // jump at the wrap: samples 359 and 1 become -1 and 1 and average to 0, where
            // averaging the raw values would give 180.
            rotationFilter.Insert(new Vector3(Mathf.DeltaAngle(0, rotation.x), Mathf.DeltaAngle(0, rotation.y), Mathf.DeltaAngle(0, rotation.z)));

            var filteredVelocity = velocityFilter.GetValue();
            var filteredRotation = rotationFilter.GetValue();
            // Repeat puts the filtered angles back into the same 0..360 range as the raw value, so
            // a filtered -1 becomes 359.
            filteredRotation = new Vector3(Mathf.Repeat(filteredRotation.x, 360), Mathf.Repeat(filteredRotation.y, 360), Mathf.Repeat(filteredRotation.z, 360));

            if (scriptHook.isReferenced)
            {
                scriptHook.readoutData[k_VelocityKey] = velocity;
                scriptHook.readoutData[k_RotationKey] = rotation;

                scriptHook.readoutData[k_FilteredVelocityKey] = filteredVelocity;
                scriptHook.readoutData[k_FilteredRotationKey] = filteredRotation;

                scriptHook.EnqueueReadoutStream(k_VelocityKey, velocity);
                scriptHook.EnqueueReadoutStream(k_RotationKey, rotation);

                scriptHook.EnqueueReadoutStream(k_FilteredVelocityKey, filteredVelocity);
                scriptHook.EnqueueReadoutStream(k_FilteredRotationKey, filteredRotation);
            }
        }
    }
}
