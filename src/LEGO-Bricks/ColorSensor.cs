/*
 * Streams the colour seen by a sensor eye to scripts on every physics step. StartPower opens a
 * sampling session with the shared sampler manager for the eye and layer mask, and registers for
 * fixed updates. EndPower closes that session and deregisters. The fixed update asks the manager
 * for the session's latest colour and publishes it while a script references the part.
 */
using Algebraic;
using BeauData;
using Lorbetor.ColorSampling.Types;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class ColorSensor : ControllableBase, IFixedUpdateHandler
    {
        private const string k_ColorKey = "color";

        [SerializeField] private Transform m_SensorEye = null;
        [SerializeField] private LayerMask m_LayerMask = default;
        
        /// <summary>
        /// Holds the session handle together with the manager that issued it, so EndSession always
        /// goes back to that same manager; the default value means there is no session.
        /// </summary>
        private QuickOption<(SessionHandle, ColorSamplerJobManager)> m_Session;

        public override ControllableBase.Class type => ControllableBase.Class.ColorSensor;
        
        protected override void StartPower()
        {
            // Ending any earlier session first keeps a repeated power-up from leaving an extra
            // session open in the manager.
            if (m_Session.TryGetValue(out var session))
            {
                session.Item2.EndSession(session.Item1);
            }

            if (ColorSamplerJobManager.I.TryGetValue(out var samplerJobManager))
            {
                var sh = samplerJobManager.CreateTransformSession(m_SensorEye, m_LayerMask);
                m_Session = new QuickOption<(SessionHandle, ColorSamplerJobManager)>((sh, samplerJobManager));
            }
            
            // Registration happens even when no manager exists; the fixed update then finds no
            // session and does nothing.
            UpdateContract.RegisterFixedUpdate(this);
        }

        protected override void EndPower()
        {
            if (m_Session.TryGetValue(out var session))
            {
                session.Item2.EndSession(session.Item1);
            }
            
            m_Session = default;
            
            UpdateContract.DeregisterFixedUpdate(this);
        }
        
        protected override void OnInit()
        {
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
            if (m_Session.TryGetValue(out var session))
            {
                if (!session.Item2.TryGetColorForSession(session.Item1, out var color))
                {
                    // A failed lookup reads as black instead of skipping the step, so scripts
                    // still get a sample each step.
                    color = UnityEngine.Color.black;
                }

                // Values are written only while a script references this part: the latest value
                // goes to readoutData, and every sample is also queued on the stream.
                if (scriptHook.isReferenced)
                {
                    scriptHook.readoutData[k_ColorKey] = color;
                    scriptHook.EnqueueReadoutStream(k_ColorKey, color);
                }
            }
        }
    }
}
