/*
 * Abstract base for both tracked and fallback hands. It holds per-hand settings and exposes them
 * read-only, while the UI and the other-hand reference stay protected so subclass Init methods can
 * set them. Subclasses supply Init and AttachedTransmitter.
 */
using BeauData;
using UnityEngine;
using BeauUtil;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Lorbetor
{
    public abstract class VRHandBase : Hand
    {
        [Header("VR")]
        [SerializeField]
        private Handedness m_Handedness = Handedness.Right;

        [Header("VR Controller")]
        [SerializeField]
        private VRController m_Controller = VRController.Vive;
        [SerializeField]
        private bool m_HasJoystick = true;
        /// <summary>
        /// Passed to the input device by the tracked hand's Init.
        /// </summary>
        [SerializeField]
        private float m_GripThreshold = 0.99f;

        [SerializeField]
        protected HandUI m_UI;
        [SerializeField]
        protected VRHandBase m_OtherHand;

        public Handedness handedness { get { return m_Handedness; } }
        public HandUI UI { get { return m_UI; } }
        public VRHandBase otherHand { get { return m_OtherHand; } }
        public VRController controller { get { return m_Controller; } }
        public bool hasJoystick { get { return m_HasJoystick; } }
        public float gripThreshold { get { return m_GripThreshold; } }

        /// <summary>
        /// Can be set from outside, unlike the serialized settings above.
        /// </summary>
        public VRGraphicRaycaster graphicsRaycaster { get; set; }

        public abstract void Init(VRHandInputDevice inInput, VRHandBase inOtherHand);

        public abstract Transmitter AttachedTransmitter();
    }
}
