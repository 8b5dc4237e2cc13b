/*
 * Drives the handheld VR transmitter model: a hand shows it for a transmitter, and a per-frame
 * routine tilts the joystick and trigger to match the hand's input while toggling a listening
 * animation. Show sets the hand and transmitter before starting the routine, because the routine
 * reads both every frame. Hide works only for the same hand, and stops the routine before clearing
 * the transmitter. A static helper finds the model among a hand's attached objects.
 */
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// VR Transmitter
    /// </summary>
    public class VRTransmitterModel : MonoBehaviour
    {
        #region Inspector

        [Header("Transmitter")]
        [SerializeField] private Transform m_Joystick = null;
        [SerializeField] private Transform m_Trigger = null;
        /// <summary>
        /// Angles in degrees reached at full trigger pull and full joystick deflection; both scale
        /// linearly with the input.
        /// </summary>
        [SerializeField] private float m_MaxTriggerAngle = -30f;
        [SerializeField] private float m_MaxJoystickAnge = 65f;
        [SerializeField] private GameObject m_ListeningAnim = null;
        [SerializeField] private TransmitterColorizer m_Colorizer = null;

        /// <summary>
        /// Set only through the transmitter property, whose setter also recolors the model.
        /// </summary>
        private Transmitter m_Transmitter;

        /// <summary>
        /// Filled by OnValidate from this GameObject and hidden from the inspector.
        /// </summary>
        [SerializeField, HideInInspector] private Interactable m_Interactable = null;

        #endregion // Inspector

        private Routine m_VisualsRoutine;
        
        public static readonly Color ActiveBlue = Color.cyan;
        public static readonly Color DisabledBlack = new Color(0.0f, 0.0f, 0.0f, 0.5f);


        /// <summary>
        /// Finds a transmitter attached to the given hand.
        /// </summary>
        static public VRTransmitterModel FindAttachedModel(VRHandBase inHand) {
            // Returns the first attached object that carries this component, or null when the hand
            // holds none.
            var attachedObjects = inHand.attachedObjects;
            for (int i = 0; i < attachedObjects.Count; i++) {
                VRTransmitterModel transmitter = attachedObjects[i].attachedObject.GetComponent<VRTransmitterModel>();
                if (transmitter != null) {
                    return transmitter;
                }
            }

            return null;
        }

        /// <summary>
        /// Hand that is currently holding this.
        /// </summary>
        public VRHandBase hand { get; private set; }

        /// <summary>
        /// Input device component for the attached hand
        /// </summary>
        public HandInputDevice input {
            get { return hand?.input; }
        }

        public Transmitter transmitter {
            get { return m_Transmitter; }
            // The colorizer is updated only on an actual change to a non-null transmitter;
            // clearing to null leaves the last color in place.
            private set {
                if (m_Transmitter != value) {
                    m_Transmitter = value;
                    if (transmitter != null) {
                        m_Colorizer.SetID(value.id);
                    }
                }
            }
        }

        public TransmitterID id {
            get { return m_Transmitter == null ? TransmitterID.Null : m_Transmitter.id; }
        }

        /// <summary>
        /// Runs in the editor and caches the Interactable on the same GameObject into the
        /// serialized field.
        /// </summary>
        private void OnValidate()
        {
            var interactable = GetComponent<Interactable>();
            if (interactable != m_Interactable) {
                m_Interactable = interactable;
            }
        }

        protected void Awake() {
            // Starts hidden; StartVisualsRoutine and the routine itself turn it on only while the
            // transmitter is sending input messages.
            m_ListeningAnim.SetActive(false);
        }

        /// <summary>
        /// Shows the model in the given hand for the given transmitter.
        /// </summary>
        public void Show(Hand inHand, Transmitter inTransmitter) {
            isHeld = true;
            // The hand is cast to VRHandBase, whose UI and input the rest of the class uses.
            hand = inHand as VRHandBase;
            transmitter = inTransmitter;
            
            // Turns off the hand's laser pointer, if it has one, while the transmitter is shown.
            if (hand.UI.laserPointer) {
                hand.UI.laserPointer.isOn = false;
            }
            
            gameObject.SetActive(true);
            StartVisualsRoutine();
            
        }

        /// <summary>
        /// Interpolates the joysticks and triggers according to inputs
        /// </summary>
        IEnumerator VisualsRoutine() {
            while (true) {
                // Yields first, so the first pose update happens on the frame after Show.
                yield return null;

                // Input is zeroed while the transmitter ignores input, so the joystick returns to
                // rest.
                Vector2 joystickInput = transmitter.IgnoringInput() ? Vector2.zero : hand.input.GetRampedPadAxis();

                if (hand.input.GetTouch() || joystickInput != Vector2.zero) {
                    // Vertical input tilts around X and horizontal input around Z. For example,
                    // input (0, 1) with the default 65 gives angles (-65, 0, 0).
                    m_Joystick.localEulerAngles = new Vector3(joystickInput.y * -m_MaxJoystickAnge, 0f,
                        joystickInput.x * m_MaxJoystickAnge);
                } else {
                    m_Joystick.localRotation = Quaternion.identity;
                }

                // The animation is switched only when its active state differs from the
                // transmitter state, so it is not set again on every frame.
                if (transmitter.state == Transmitter.State.SendingInputMessages && !m_ListeningAnim.activeSelf) {
                    m_ListeningAnim.SetActive(true);
                }
                else if (transmitter.state != Transmitter.State.SendingInputMessages && m_ListeningAnim.activeSelf) {
                    m_ListeningAnim.SetActive(false);
                }

                float triggerInput = transmitter.IgnoringInput() ? 0f : input.GetTriggerAxis();

                // The trigger rotates only around X. With the default -30 and an axis value of
                // 0.5, it sits at -15 degrees.
                m_Trigger.localEulerAngles = new Vector3(triggerInput * m_MaxTriggerAngle, 0f, 0f);
                
            }
        }
        
        public void Hide(Hand inHand) {
            // A different hand's Hide is ignored, so one hand releasing cannot hide a model held
            // by another.
            if (hand != inHand) {
                return;
            }
            // Must run before the transmitter is cleared, because StopVisualsRoutine reads
            // transmitter.state.
            StopVisualsRoutine();
            gameObject.SetActive(false);
            hand = null;
            transmitter = null;
            isHeld = false;
            m_Joystick.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Starts animating the joysticks and triggers
        /// </summary>
        void StartVisualsRoutine() {
            if (transmitter.state == Transmitter.State.SendingInputMessages) {
                m_ListeningAnim.SetActive(true);
            }
            // Replace stops any routine already held in the handle before starting this one, so
            // repeated Show calls keep a single loop.
            m_VisualsRoutine.Replace(this, VisualsRoutine());
        }

        /// <summary>
        /// Stops the joysticks and triggers
        /// </summary>
        void StopVisualsRoutine() {
            if (transmitter.state == Transmitter.State.SendingInputMessages) {
                m_ListeningAnim.SetActive(false);
            }
            m_VisualsRoutine.Stop();
        }

        #region IInventoryDevice
        
        public bool isHeld { get; protected set; }
        public bool isTrashable => true;
        public Vector3 trashAnchor { get { return Vector3.zero; } }
        
        #endregion // IInventoryDevice
    }
}
