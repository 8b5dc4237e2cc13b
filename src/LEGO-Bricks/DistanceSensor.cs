/*
 * Measures the distance along a sensor eye's forward axis on each physics step and reports both
 * the raw hit distance and a smoothed value to scripts. OnInit builds the filter and ties the
 * laser's visibility to a part property. StartPower and EndPower add and remove the fixed-update
 * registration that drives the sampling.
 */
using BeauData;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class DistanceSensor : ControllableBase, IFixedUpdateHandler
    {
        private const string k_DistanceKey = "distance";
        private const string k_FilteredDistanceKey = "filtered_distance";

        [SerializeField] private Transform m_SensorEye = null;
        [SerializeField] private LaserBeam m_Laser = null;
        [SerializeField] private AnimationCurve m_FilterCurve = default;

        private LowPassFilter<float> m_Filter;

        public override ControllableBase.Class type
        {
            get { return ControllableBase.Class.DistanceSensor; }
        }

        protected override void StartPower()
        {
            UpdateContract.RegisterFixedUpdate(this);
        }

        protected override void EndPower()
        {
            UpdateContract.DeregisterFixedUpdate(this);
        }

        protected override void OnInit()
        {
            const int FilterHistoryLength = 8;

            // Eight-sample filter over floats; the lambdas supply the multiply and add it uses to
            // weight and sum its history with the curve.
            m_Filter = new LowPassFilter<float>((x, y) => x * y, (x, y) => x + y, 0f, m_FilterCurve, FilterHistoryLength);
            
            var property = part.properties.Get<bool>("visible_laser");
            // Subscribing and then setting the current value keeps the laser in step with the
            // property both now and on every later change.
            property.OnValueChanged += m_Laser.gameObject.SetActive;
            m_Laser.gameObject.SetActive(property.Value);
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
            float scanDistance = 0.0f;

            // Unbounded raycast that skips the Ignore Raycast layer and trigger colliders; a miss
            // leaves the distance at 0, so a reading of 0 covers both no hit and a hit at zero
            // range.
            if (Physics.Raycast(m_SensorEye.position, m_SensorEye.forward, out var hit, float.MaxValue, ~(1 << LayerMask.NameToLayer("Ignore Raycast")), QueryTriggerInteraction.Ignore))
                scanDistance = hit.distance;
            
            // The filter is fed every step whether or not a script is listening, so its history is
            // already filled when a script starts reading.
            m_Filter.Insert(scanDistance);
            
            float scanValue = m_Filter.GetValue();

            if (scriptHook.isReferenced)
            {
                scriptHook.readoutData[k_DistanceKey] = scanDistance;
                scriptHook.EnqueueReadoutStream(k_DistanceKey, scanDistance);
                scriptHook.readoutData[k_FilteredDistanceKey] = scanValue;
                scriptHook.EnqueueReadoutStream(k_FilteredDistanceKey, scanValue);
            }
        }
    }
}
