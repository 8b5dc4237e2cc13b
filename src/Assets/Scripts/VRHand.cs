/*
 * Hand driven by a tracked VR controller. Awake hides the UI, hover sphere and controller model
 * until Init supplies the input device and the other hand, and then Init shows them again. While a
 * transmitter is held, its model replaces the controller model. During paint mode, a paint cursor
 * model is shown.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    public class VRHand : VRHandBase
    {
        [SerializeField] private VRTransmitterModel m_TransmitterModel;
        [SerializeField] private VRPaintCursorModel m_PaintCursorModel;
        [SerializeField] private VRControllerModel m_ControllerModel;

        [Header("Editor Use Only")]
        [SerializeField, Tooltip("Specify a JSON file in Assets/Data/Controls/VRLayoutConfig, then use the right click context menu to Apply Layout Config to set transform data")] private TextAsset m_LayoutConfig;

        public VRControllerModel ControllerModel
        {
            get { return m_ControllerModel; }
        }

        private bool m_ListeningForHints;
        private bool m_ShouldShowUI;

        protected override void Awake()
        {
            base.Awake();

            // Skips the hiding when the hand is already initialized, so visuals that Init turned
            // on are not switched back off.
            if (!initialized)
            {
                if (m_UI)
                {
                    // Remembers whether the UI was meant to be visible before hiding it, so Init
                    // restores only UI that started active.
                    m_ShouldShowUI = m_UI.gameObject.activeSelf;
                    m_UI.gameObject.SetActive(false);
                }

                if (m_HoverSphereTransform != null)
                {
                    m_HoverSphereTransform.gameObject.SetActive(false);
                }

                if (m_ControllerModel != null)
                {
                    m_ControllerModel.gameObject.SetActive(false);
                }
            }

            if (m_TransmitterModel != null)
            {
                m_TransmitterModel.gameObject.SetActive(false);
            }

            if (m_PaintCursorModel != null)
            {
                m_PaintCursorModel.gameObject.SetActive(false);
            }
        }

        public override void Init(VRHandInputDevice inInput, VRHandBase inOtherHand)
        {
            m_OtherHand = inOtherHand;

            input = inInput;
            if (input != null)
            {
                // Configures the device with this hand's serialized handedness, joystick flag and
                // grip threshold.
                input.Init(this, handedness, hasJoystick, gripThreshold);
            }

            if (m_ControllerModel != null)
            {
                m_ControllerModel.gameObject.SetActive(true);
            }

            if (m_HoverSphereTransform != null)
            {
                m_HoverSphereTransform.gameObject.SetActive(true);
            }

            if (m_ShouldShowUI)
            {
                UI.gameObject.SetActive(true);
            }

            // Sets the flag before TryInvokeInitialized, so it is already true when that runs.
            initialized = true;
            standardInteractionsDisabled.Reset();
            TryInvokeInitialized();
            input.TriggerHapticPulse(0.02f);
        }

        protected override void UpdateHovering()
        {
            base.UpdateHovering();
        }

        /// <summary>
        /// Turns the cursor model on, then sets the models for the given mode and theme manager.
        /// </summary>
        public override void PaintModeActivated(PaintTool.PaintMode inPaintMode, PaintThemeManager inManager)
        {
            if (m_PaintCursorModel != null)
            {
                m_PaintCursorModel.gameObject.SetActive(true);
                m_PaintCursorModel.SetModels(inPaintMode, inManager);
            }
        }

        public override void PaintToolModeDeactivated()
        {
            if (m_PaintCursorModel != null)
            {
                m_PaintCursorModel.gameObject.SetActive(false);
                // Hides the cursor model and clears its models, so the next activation starts
                // empty.
                m_PaintCursorModel.ClearModels();
            }
        }

        public override void TransmitterActivated(Transmitter inTransmitter)
        {
            // Re-activating the transmitter already held does nothing. A different held
            // transmitter is deactivated first.
            Transmitter attached = AttachedTransmitter();
            if (attached != null)
            {
                if (attached == inTransmitter)
                    return;
                attached.Deactivate();
            }

            VRHand otherVRHand = otherHand as VRHand;
            if (otherVRHand != null && otherVRHand.IsTransmitterModelAttached(inTransmitter))
            {
                // Takes the transmitter off the other hand so only one hand shows it.
                otherVRHand.TransmitterDeactivated(inTransmitter);
            }

            if (m_TransmitterModel != null)
            {
                m_TransmitterModel.Show(this, inTransmitter);
                // The transmitter model takes the controller model's place while it is shown.
                m_ControllerModel.gameObject.SetActive(false);
            }
        }

        public override void TransmitterDeactivated(Transmitter inTransmitter)
        {
            if (m_TransmitterModel != null && m_TransmitterModel.transmitter == inTransmitter)
            {
                // Hides only when this exact transmitter is displayed, then brings the controller
                // model back.
                m_TransmitterModel.Hide(this);
                m_ControllerModel.gameObject.SetActive(true);
            }
        }

        private bool IsTransmitterModelAttached(Transmitter inTransmitter)
        {
            return m_TransmitterModel != null && m_TransmitterModel.isHeld && m_TransmitterModel.transmitter == inTransmitter;
        }
        public override Transmitter AttachedTransmitter()
        {
            // Null unless the model is held.
            return m_TransmitterModel != null && m_TransmitterModel.isHeld ? m_TransmitterModel.transmitter : null;
        }
    }
}
