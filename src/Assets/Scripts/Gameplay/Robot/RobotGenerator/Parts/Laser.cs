/*
 * Switches a laser beam on and off from incoming signals and keeps its color matched to an
 * editable property. OnInit reads the color and start-on properties, caches them as defaults and
 * subscribes to their changes, so later edits update the defaults. While powered, OnPower polls
 * the signal detector each step and toggles the beam object only when the wanted state differs; on
 * each toggle it updates the script readout and posts on or off audio. StartPower resets the
 * detector to the start-on default, and EndPower restores the default color and beam visibility.
 */
using UnityEngine;
using Beaudio;

namespace Lorbetor
{
    public class Laser : ControllableBase
    {
        [SerializeField] private LineRenderer m_Laser;
        [SerializeField] private SpriteRenderer m_Glow;
        [SerializeField] private AudioObject m_AudioObject;
        private Property<Color> m_Color;
        private Property<bool> m_StartOn;
        private FourWaySignalDetector m_SignalDetector = new FourWaySignalDetector(0, 1, 2, 3, 0.01f, 0.03f, false);
        private MaterialPropertyBlock m_PropertyBlock;
        /// <summary>
        /// The change handlers keep these defaults current, so EndPower restores the latest edited
        /// values, not the values read at init.
        /// </summary>
        private Color m_DefaultColor;
        private bool m_DefaultStartOn;

        public override Class type
        {
            get { return Class.Laser; }
        }

        protected override void OnInit()
        {
            m_Color = part.properties.Get<Color>("color");
            m_DefaultColor = m_Color.Value;
            m_Color.OnValueChanged += OnColorChanged;

            m_StartOn = part.properties.Get<bool>("startOn");
            m_DefaultStartOn = m_StartOn.Value;
            m_StartOn.OnValueChanged += OnStartOnChanged;
            
            // The block must exist before SetLaserColor runs, because that method reads into it.
            m_PropertyBlock = new MaterialPropertyBlock();
            SetLaserColor(m_DefaultColor);
        }

        protected override void OnShutdown()
        {

        }

        protected override void StartPower()
        {
            m_SignalDetector.Reset(m_DefaultStartOn);
            scriptHook.readoutData["isOn"] = m_DefaultStartOn;
        }

        protected override float OnPower(float inPower)
        {
            float signalValue;
            m_SignalDetector.Detect(signalListener, out signalValue);
            // Any positive signal value turns the beam on. Zero or a negative value turns it off.
            var turnOn = signalValue > 0;
            // Comparing with the object's active state means the readout and audio fire only on a
            // transition, not on every step.
            if (turnOn != m_Laser.gameObject.activeSelf)
            {
                m_Laser.gameObject.SetActive(turnOn);
                if (scriptHook.isReferenced)
                {
                    scriptHook.readoutData["isOn"] = m_Laser.gameObject.activeSelf;
                }
                if (turnOn)
                {
                    AudioEngine.PostEvent(1830348312, m_AudioObject);
                }
                else
                {
                    AudioEngine.PostEvent(-1391779496, m_AudioObject);
                }
            }
            
            // The laser reports no power draw.
            return 0f;
        }

        protected override void EndPower()
        {
            SetLaserColor(m_DefaultColor);
            m_Laser.gameObject.SetActive(m_DefaultStartOn);
        }

        private void OnColorChanged(Color inColor)
        {
            m_DefaultColor = inColor;
            SetLaserColor(inColor);
        }

        private void OnStartOnChanged(bool inValue)
        {
            m_DefaultStartOn = inValue;
        }

        private void SetLaserColor(Color inColor)
        {
            // The renderer's current block is read first so its other overrides are kept. Emission
            // forces alpha to 1: (1,0,0,0.5) gives an emission of (1,0,0,1), while the base color
            // and glow keep 0.5.
            m_Laser.GetPropertyBlock(m_PropertyBlock);
            m_PropertyBlock.SetColor("_BaseColor", inColor);
            m_PropertyBlock.SetColor("_EmissionColor", new Color(inColor.r, inColor.g, inColor.b, 1));
            m_Laser.SetPropertyBlock(m_PropertyBlock);
            m_Glow.color = inColor;
        }
    }
}
