/*
 * Measures the acceleration of the part's own point on its rigidbody and reports it in the part's
 * local frame. While powered, each fixed step takes the point's velocity, differences it against
 * the previous step, optionally removes gravity, rotates the result into local space and feeds it
 * through a low-pass filter. Raw and filtered values go to the script hook's readouts while the
 * hook is referenced.
 */
using Combinators;
using LorbetorCode;
using Lorbetor;
using UnityEngine;
using BeauPools;
using UpdateDispatching;


namespace Lorbetor
{
    /**********************************************************************/
    [RequireComponent(typeof(Part))]
    public class Accelerometer : ControllableBase, UpdateDispatching.IFixedUpdateHandler
    {
		[SerializeField]
		private AnimationCurve m_Weights;

		private LowPassFilter<Vector3> m_Filter;

		private Vector3 m_Velocity = Vector3.zero;

		private Property<bool> m_AccountForGravity;

		public override Class type
		{
			get { return Class.Accelerometer; }
		}

		protected override void OnInit()
		{
			m_Filter = new LowPassFilter<Vector3>((x, u) => x * u, (u, v) => u + v, Vector3.zero, m_Weights, 16);
			m_AccountForGravity = part.properties.Get<bool>("account_for_gravity");
        }
        
        protected override void StartPower()
        {
	        // Starting from zero means the first sample after power-on equals the full current
	        // velocity divided by the step.
	        m_Velocity = Vector3.zero;
	        UpdateContract.RegisterFixedUpdate(this);
	        scriptHook.readoutData["sample_duration"] = UnityEngine.Time.fixedDeltaTime;
        }

        protected override void EndPower()
        {
	        UpdateContract.DeregisterFixedUpdate(this);
        }

        void IFixedUpdateHandler.OnFixedUpdate()
        {
        	var rbody = part.currentRigidbody;

			// The point's velocity is the body velocity plus the angular velocity crossed with the
			// offset from rbody.position.
			Vector3 rigidLinearVelocity = rbody.velocity + Vector3.Cross(rbody.angularVelocity, transform.position - rbody.position);
			Vector3 deltaVelocity = rigidLinearVelocity - m_Velocity;
			m_Velocity = rigidLinearVelocity;	// Set velocity now for next FixedUpdate.
        	
        	var acceleration = deltaVelocity / UnityEngine.Time.fixedDeltaTime;

			if (!m_AccountForGravity.Value)
			{
				// With gravity (0, -9.81, 0), a resting part then reads (0, 9.81, 0) in world
				// space.
				acceleration -= UnityEngine.Physics.gravity;
			}

			Vector3 localAcceleration = transform.InverseTransformDirection(acceleration);
			m_Velocity = rigidLinearVelocity;	// Set velocity now for next FixedUpdate.
	        m_Filter.Insert(localAcceleration);
			var filteredAcceleration = m_Filter.GetValue();

			if (scriptHook.isReferenced)
			{
				scriptHook.readoutData["acceleration"] = filteredAcceleration;

				scriptHook.EnqueueReadoutStream("filtered_acceleration", filteredAcceleration);
				scriptHook.EnqueueReadoutStream("raw_acceleration", localAcceleration);
			}
        }

        protected override float OnPower(float inPower)
        {
        	return inPower;
        }

        protected override void OnShutdown()
        {
        }
    }
}
