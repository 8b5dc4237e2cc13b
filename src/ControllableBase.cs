/*
 * Base for every powered robot component. Init builds the script hook from the part's basic and
 * advanced property metadata, then calls the subclass OnInit once; Shutdown undoes it once.
 * SetPowered(true) calls StartPower before the signal listener starts on the robot's transmitters
 * and the hook's signal emulator. SetPowered(false) stops listening before EndPower. Power
 * forwards each tick to OnPower, which returns the current drawn.
 */
using UnityEngine;
using BeauData;
using Lorbetor.Robocode;
using BeauUtil;
using System.Linq;

namespace Lorbetor
{
    public abstract class ControllableBase : MonoBehaviour
    {
        public enum Class
        {
            DCMotor,
            Servo,
            Piston,
            Claw,
            Laser,
            LED,
            MicroController,
            Vacuum,
            Accelerometer,
            Gyroscope,
            DistanceSensor,
            TextScreen,
            TouchSensor,
            ForceSensor,
            IMU,
            ColorSensor,
            Turret,
            Other = -1,
        }

        [SerializeField] private Part m_Part;
        /// <summary>
        /// Per-part draw factor that subclasses multiply into the value OnPower returns.
        /// </summary>
        [SerializeField] protected float m_PowerDraw;

        /// <summary>
        /// Handed to the signal listener at power-up. Subclasses inspect its signals list in
        /// StartPower, which runs before listening starts.
        /// </summary>
        protected ControllableData m_ActuatorData = new ControllableData();
        private SignalListener m_SignalListener = new SignalListener();

        private bool m_Initialized;

        public abstract Class type { get; }

        protected abstract void OnInit();
        protected abstract void OnShutdown();
        protected abstract void StartPower();

        /// <summary>
        /// Called when the controllable should do work.
        /// Should return the amount of current drawn.
        /// </summary>
        protected abstract float OnPower(float inPower);
        
        protected abstract void EndPower();
        
        public Part part { get { return m_Part; } }
        public float powerDraw { get { return m_PowerDraw; } }

        public ControllableData data { get { return m_ActuatorData; } }
        protected SignalListener signalListener { get { return m_SignalListener; } }
        public robocode.ControllableScriptHook scriptHook { get; private set; }

        protected virtual IScriptHost GetScriptHost()
        {
            return null;
        }

        public void Init()
        {
            // The flag makes repeated Init calls, and repeated Shutdown calls, do nothing.
            if (!m_Initialized)
            {
                // Null entries from either metadata list are dropped before the hook is built.
                var filteredProps =
                    from PropertyMetadata data 
                        in m_Part.BasicPropertiesData.Concat(m_Part.metadata.advancedPropertiesMetadata)
                    where data != null
                    select data;
                // The hook is created before OnInit runs, so subclasses can use scriptHook there.
                scriptHook = new robocode.ControllableScriptHook(
                    this, m_Part.properties, filteredProps, type, GetScriptHost());
                OnInit();
                m_Initialized = true;
            }
        }

        public void Shutdown()
        {
            if (m_Initialized)
            {
                OnShutdown();
                m_Initialized = false;
            }
        }

        public virtual void SetEditSignal(int inSignal) { }

        public void SetPowered(bool inPowered)
        {
            if (inPowered)
            {
                // StartPower runs before listening begins, so subclasses can reset their detectors
                // from the stored signals first.
                StartPower();
                m_SignalListener.StartListening(m_ActuatorData, m_Part.robot.manager.transmitterManager.transmitters, scriptHook.signalEmulator);
            }
            else
            {
                m_SignalListener.StopListening();
                EndPower();
            }
        }

        /// <summary>
        /// Forwards directly to OnPower, with no check of the init or power state.
        /// </summary>
        public float Power(float inPower)
        {
            return OnPower(inPower);
        }
    }
}
