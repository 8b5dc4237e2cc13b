/*
 * Swaps a whole object for its broken pieces and back. Break runs once until the next reset: it
 * moves the pieces to the whole object's pose, shows them, hides the whole object, and broadcasts
 * messages and onBreak. ResetObject runs in Awake and whenever live mode ends; it restores the
 * recorded active state, invincible flag and break limit, and resets both sides' rigidbodies.
 * Entering live mode activates the whole object's rigidbody.
 */
using System;
using BeauCast;
using Beaudio;
using UnityEngine;

namespace Lorbetor
{
    public class DestructibleObject : MonoBehaviour
    {
        public static class Message
        {
            /// <summary>
            /// Destroyed carries the damage amount and is declared forced and immediate, while the
            /// other two messages are declared without those options.
            /// </summary>
            public static readonly MsgType<float> Destroyed = MsgType.Declare<float>("DestructibleObject.Destroyed").Force().Immediate();
            public static readonly MsgType<DestructibleObjectPieces> OnDestroyValuableObject = MsgType.Declare<DestructibleObjectPieces>("DestructibleObject.DestroyedObject");
            public static readonly MsgType RobotDestroyObject = MsgType.Declare("DestructibleObject.RobotDestroyObject");
        }

        public bool invincible = false;
        public float damageAmount = 0f;
        public float breakLimit = 1f;

        [SerializeField] private DestructibleObjectDetector m_FullObj = null;
        [SerializeField] private DestructibleObjectPieces m_DestroyedObj = null;
        [NonSerialized] private Messenger m_Messenger;
        private bool m_startState = true;
        private float m_InitialBreakLimit;
        private bool m_InitialInvincible;

        public event Action onBreak;

        private void Awake() {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            // Recorded before ResetObject so that later resets return to the inspector values and
            // the starting active state.
            m_InitialInvincible = invincible;
            m_InitialBreakLimit = breakLimit;
            m_startState = m_FullObj.gameObject.activeSelf;
            ResetObject();
        }

        public bool isBroken { get; private set; }

        /// <summary>
        /// Artificially destroys the object.
        /// </summary>
        public void Break() {
            if (isBroken) {
                return;
            }

            isBroken = true;
            m_DestroyedObj.transform.SetPositionAndRotation(m_FullObj.transform.position, m_FullObj.transform.rotation);
            m_DestroyedObj.gameObject.SetActive(true);
            // A dirty contact log on the whole object's LiveRigidbody counts as a hit and is
            // reported as RobotDestroyObject.
            LiveRigidbody fullObjRB = m_FullObj.GetComponent<LiveRigidbody>();
            m_FullObj.gameObject.SetActive(false);

            // Generate events
            if (damageAmount >= 0f) {
                // if we've been hit, then say so
                if (fullObjRB != null && fullObjRB.contactLog.IsDirty()) {
                    m_Messenger.Broadcast(Message.RobotDestroyObject);
                }

                m_Messenger.Broadcast(Message.OnDestroyValuableObject, m_DestroyedObj);
            }

            // Destroyed is broadcast even for negative damage; negative damage skips only the two
            // messages above.
            m_Messenger.Broadcast(Message.Destroyed, damageAmount);
            onBreak?.Invoke();
        }

        /// <summary>
        /// Resets the object back to its original state.
        /// </summary>
        public void ResetObject() {
            if (m_DestroyedObj) {
                m_DestroyedObj.gameObject.SetActive(false);
                m_DestroyedObj.ResetRigidbodies();
            }

            if (m_FullObj) {
                m_FullObj.ResetRigidbody();
                m_FullObj.gameObject.SetActive(m_startState);
            }

            isBroken = false;
            invincible = m_InitialInvincible;
            breakLimit = m_InitialBreakLimit;
            
            // A reset during live play reactivates the whole object's physics right away.
            if (Playspace.liveMode) m_FullObj.ActivateRigidbody();
        }

        private void OnLiveModeChanged(bool inMode) {
            if (inMode) {
                if (m_FullObj != null) {
                    m_FullObj.ActivateRigidbody();
                }
            }
            else {

                ResetObject();
            }
        }
    }
}
