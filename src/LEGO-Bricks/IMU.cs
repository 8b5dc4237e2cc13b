/*
 * Simulates an inertial unit. Each physics step it derives linear acceleration from the change in
 * point velocity, plus angular velocity and rotation since power-up, and it publishes filtered
 * values in readoutData and raw values on the stream. StartPower records the starting rotation and
 * the axes for the spinning gimbal visuals, clears the stored velocity and registers; EndPower
 * resets the gimbal and deregisters. OnPower only animates the gimbal and passes power through.
 * m_LinearVelocity is shared between steps, so each acceleration reading depends on the velocity
 * stored by the step before.
 */
using System;
using BeauData;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class IMU : ControllableBase, IFixedUpdateHandler
    {
        private const string k_MotionDataKey = "motion_data";
        private const string k_AngularVelocityKey = "angular_velocity";
        private const string k_RotationKey = "orientation";
        private const string k_RawRotationKey = "orientation_raw";
        private const string k_LinearAccerlationKey = "acceleration";
        private const string k_SampleDurationKey = "sample_duration";
        
        /// <summary>
        /// Visual gimbal rings; Rotate takes degrees, so the two speeds are degrees per second for
        /// tilting toward the target axis and for spinning about each ring's own up.
        /// </summary>
        [Serializable]
        public struct SpinningParts
        {
            public Transform X;
            public Transform Y;
            public Transform Z;
            public float adjustSpeed;
            public float spinSpeed;
        }
        
        [SerializeField] private AnimationCurve m_Weights = default;
        [SerializeField] private SpinningParts m_SpinningParts = default;
        
        private LowPassFilter<Vector3> m_LinearFilter;
        private LowPassFilter<Vector3> m_AngularVelocityFilter;
        private LowPassFilter<Vector3> m_RotationFilter;
        
        /// <summary>
        /// Velocity from the previous sampled step, differenced against the current one to get
        /// acceleration.
        /// </summary>
        private Vector3 m_LinearVelocity = Vector3.zero;

        private Quaternion m_StartingRotation;

        /// <summary>
        /// The part's world axes at power-up; each gimbal ring is steered toward one of them.
        /// </summary>
        private Vector3 m_VisualXAxis;
        private Vector3 m_VisualYAxis;
        private Vector3 m_VisualZAxis;

        private Property<bool> m_AccountForGravity;

        /// <summary>
        /// Groups the three raw readings of one step into a single entry on the motion_data stream.
        /// </summary>
        private struct MotionData
        {
            public Vector3 angular_velocity;
            public Vector3 rotation_axis;
            public Vector3 acceleration;
        }
        
        public override ControllableBase.Class type
        {
            get { return ControllableBase.Class.IMU; }
        }

        protected override void OnInit()
        {
            const int FilterHistoryLength = 16;

            m_AngularVelocityFilter = new LowPassFilter<Vector3>((x, v) => x * v, (u, v) => u + v, Vector3.zero, m_Weights, FilterHistoryLength);
            m_RotationFilter = new LowPassFilter<Vector3>((x, v) => x * v, (u, v) => u + v, Vector3.zero, m_Weights, FilterHistoryLength);
            // All three filters share the weight curve and a 16-sample history.
            m_LinearFilter = new LowPassFilter<Vector3>((x, u)=> x * u, (u, v) => u + v, Vector3.zero, m_Weights, FilterHistoryLength);;
            
            this.m_AccountForGravity = this.part.properties.Get<bool>("account_for_gravity");
        }

        protected override void StartPower()
        {
            m_StartingRotation = part.transform.rotation;

            m_VisualXAxis = part.transform.right;
            m_VisualYAxis = part.transform.up;
            m_VisualZAxis = part.transform.forward;

            m_LinearVelocity = Vector3.zero;
            
            UpdateContract.RegisterFixedUpdate(this);

            // The fixed timestep, which is the spacing between samples, is published once per
            // power-up rather than every step.
            scriptHook.readoutData[k_SampleDurationKey] = Time.fixedDeltaTime;
        }

        protected override void EndPower()
        {
            m_SpinningParts.X.rotation = Quaternion.identity;
            m_SpinningParts.Y.rotation = Quaternion.identity;
            m_SpinningParts.Z.rotation = Quaternion.identity;

            UpdateContract.DeregisterFixedUpdate(this);
        }
        
        void IFixedUpdateHandler.OnFixedUpdate()
        {
            if (scriptHook.isReferenced)
            {
                // m_LinearVelocity is only updated here, so while no script references the part
                // the stored velocity keeps its last value.
                var acceleration = ProcessAcceleration();
                m_LinearFilter.Insert(acceleration);

                CalculateAngularValues(out var rotation, out var velocity);

                m_AngularVelocityFilter.Insert(velocity);
                m_RotationFilter.Insert(rotation);
                
                scriptHook.readoutData[k_LinearAccerlationKey] = m_LinearFilter.GetValue();
                
                scriptHook.EnqueueReadoutStream(k_LinearAccerlationKey, acceleration);

                scriptHook.readoutData[k_AngularVelocityKey] = m_AngularVelocityFilter.GetValue();
                scriptHook.readoutData[k_RotationKey] = m_RotationFilter.GetValue();
                scriptHook.readoutData[k_RawRotationKey] = rotation;
                scriptHook.EnqueueReadoutStream(k_AngularVelocityKey, velocity);
                scriptHook.EnqueueReadoutStream(k_RotationKey, rotation);
                scriptHook.EnqueueReadoutStream(k_MotionDataKey, new MotionData() { angular_velocity = velocity, rotation_axis = rotation, acceleration = acceleration });
            }
        }

        private Vector3 ProcessAcceleration()
        {
            Vector3 velocity = part.currentRigidbody.GetPointVelocity(transform.position);
            // Finite difference: a velocity going from (0,0,0) to (0,0.2,0) over a 0.02 s step
            // gives (0,10,0) m/s².
            Vector3 acceleration = (velocity - m_LinearVelocity) / Time.fixedDeltaTime;
            m_LinearVelocity = velocity;

            if (!m_AccountForGravity.Value)
            {
                // Physics.gravity points down, so subtracting it adds an upward term and a body at
                // rest reads about +9.81 up; when the property is true, the reading is the plain
                // change in velocity.
                acceleration -= Physics.gravity;
            }

            return part.transform.InverseTransformDirection(acceleration);
        }

        private void CalculateAngularValues(out Vector3 rotation, out Vector3 velocity)
        {
            Rigidbody body = part.currentRigidbody;

            if (body)
            {
                // Angular velocity is expressed in this component's transform, while rotation uses
                // the part's transform.
                velocity = transform.InverseTransformDirection(body.angularVelocity);

                // Inverse(start) * current gives the rotation since power-up in the starting local
                // frame, the reverse order from the world-frame composition used by Gyroscope.
                Quaternion quaternion = Quaternion.Inverse(m_StartingRotation) * part.transform.rotation;
                quaternion.ToAngleAxis(out var angle, out var axis);
                
                // The axis is scaled by the angle in degrees, so a 90-degree turn about up gives
                // (0,90,0).
                rotation = axis * angle;
                
                return;
            }

            // Without a rigidbody, both outputs are zero vectors.
            rotation = new Vector3();
            velocity = new Vector3();
        }

        protected override float OnPower(float inPower)
        {
            // Uses the frame delta rather than the fixed step, so the gimbal turns at the same
            // rate per second whatever the frame rate.
            float spinAmount = Time.deltaTime * m_SpinningParts.spinSpeed;

            float adjustAmount = Time.deltaTime * m_SpinningParts.adjustSpeed;

            // The cross of the ring's up and its target axis is the axis that turns that up toward
            // the target; each call tilts by adjustAmount about it and then spins the ring about
            // its own up.
            Vector3 rotX = Vector3.Cross(m_SpinningParts.X.up, m_VisualXAxis);
            m_SpinningParts.X.Rotate(rotX, adjustAmount, Space.World);
            m_SpinningParts.X.Rotate(m_SpinningParts.X.up, spinAmount, Space.World);

            Vector3 rotY = Vector3.Cross(m_SpinningParts.Y.up, m_VisualYAxis);
            m_SpinningParts.Y.Rotate(rotY, adjustAmount, Space.World);
            m_SpinningParts.Y.Rotate(m_SpinningParts.Y.up, spinAmount, Space.World);

            Vector3 rotZ = Vector3.Cross(m_SpinningParts.Z.up, m_VisualZAxis);
            m_SpinningParts.Z.Rotate(rotZ, adjustAmount, Space.World);
            m_SpinningParts.Z.Rotate(m_SpinningParts.Z.up, spinAmount, Space.World);

            return inPower;
        }

        protected override void OnShutdown()
        {
            
        }
    }
}
