/*
 * Lets hands pick up, carry and throw a rigidbody. A hand hovering with the interaction button
 * pressed attaches the body. While attached, HandAttachedUpdate either detaches it on release or,
 * for the first attached hand only, moves it. A floating body is placed directly; a dynamic body
 * is given velocity and angular velocity that close the gap to the target. Letting go with no
 * hands left keeps that velocity, which throws the body. A static flag shared by all instances
 * marks the span between the pre and post live-mode messages, so a body stopped from floating in
 * that span stays kinematic until the span ends.
 */
using System;
using BeauCast;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A body hands can pick up, carry and throw.
    /// While floating it is kinematic and follows the hands exactly; otherwise the hands drive its velocity.
    /// </summary>
    [RequireComponent(typeof(Interactable), typeof(Rigidbody))]
    public class Throwable : GrabbableBase, IHandHoverHandler
    {
        /// <summary>
        /// Serialized but hidden, so the component reference can be saved with the object and still
        /// be found lazily when missing.
        /// </summary>
        [SerializeField, HideInInspector]
        private Rigidbody m_Rigidbody;

        [SerializeField]
        private float m_VelocityFollowRate = 30f;

        private bool m_IsFloating;
        private bool m_FollowHand = true;
        /// <summary>
        /// Set when floating is turned off during the live-mode start span; OnLiveModeChangedPost
        /// then clears it and makes the body dynamic.
        /// </summary>
        private bool m_HeldUntilLive;

        /// <summary>
        /// If Play has begun and live mode has not (between LiveModeWillChangePre and LiveModeChangedPost).
        /// </summary>
        static private bool s_StartingLive;

        /// <summary>
        /// Called when floating changes.
        /// </summary>
        public event Action<Throwable> onFloatingChanged;

        /// <summary>
        /// Rigidbody moved by the hands.
        /// </summary>
        public Rigidbody rigidbody
        {
            get
            {
                // ReferenceEquals bypasses Unity's overloaded null check, so only a field never
                // assigned triggers GetComponent, not a destroyed component.
                if (ReferenceEquals(m_Rigidbody, null))
                    m_Rigidbody = GetComponent<Rigidbody>();
                return m_Rigidbody;
            }
        }

        /// <summary>
        /// If the body floats: kinematic, moved only by the hands.
        /// </summary>
        public bool isFloating
        {
            get { return m_IsFloating; }
            set
            {
                // Setting the same value does nothing and raises no event.
                if (m_IsFloating != value)
                {
                    m_IsFloating = value;
                    // a body made live as Play begins is held still until live mode has begun, as a LiveRigidbody waits for Play:
                    // the level's volumes listen from then on, and meet it as it is made dynamic
                    m_HeldUntilLive = !value && s_StartingLive;
                    Rigidbody body = rigidbody;
                    if (body)
                        body.isKinematic = value || m_HeldUntilLive;
                    if (onFloatingChanged != null)
                        onFloatingChanged(this);
                }
            }
        }

        /// <summary>
        /// If the body follows the hands holding it.
        /// </summary>
        public bool followHand
        {
            get { return m_FollowHand; }
            set { m_FollowHand = value; }
        }

        /// <summary>
        /// If the body stays attached when the hand's grab button is released.
        /// </summary>
        public bool stayAttached { get; set; }

        protected override void Awake()
        {
            base.Awake();
            if (ReferenceEquals(m_Rigidbody, null))
                m_Rigidbody = GetComponent<Rigidbody>();
            if (ReferenceEquals(m_Interactable, null))
                m_Interactable = GetComponent<Interactable>();
            // The pre message sets the flag to the new live value, so only a change into live mode
            // opens the span, and the post message always closes it. Every instance registers
            // these handlers, and they all write the same static value.
            Messenger.Require(this)
                .Register<bool>(Playspace.Message.LiveModeWillChangePre, (inLive) => s_StartingLive = inLive)
                .Register<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChangedPost);
        }

        private void OnLiveModeChangedPost(bool inLive)
        {
            s_StartingLive = false;
            // A held body becomes dynamic only if it is not floating again by now; a body that
            // floated in the meantime stays kinematic.
            if (m_HeldUntilLive)
            {
                m_HeldUntilLive = false;
                Rigidbody body = rigidbody;
                if (body && !m_IsFloating)
                    body.isKinematic = false;
            }
        }

        private void OnDisable()
        {
            // Stops any snap in progress so it does not keep moving the object while the component
            // is disabled.
            m_SnapRoutine.Stop();
        }

        #region GrabbableBase

        public override void AttachToHand(Hand inHand)
        {
            // Ignored when the component is disabled or this hand already holds the body.
            if (!enabled || IsHandAttached(inHand))
                return;
            inHand.AttachObject(gameObject, 0);
        }

        public override void OnAttachedToHand(Hand inHand)
        {
            m_SnapRoutine.Stop();
            AddAttachedHand(inHand);
            m_IsAttached = true;
            InvokePickUp(inHand);
        }

        public override void OnDetachedFromHand(Hand inHand)
        {
            RemoveAttachedHand(inHand);
            if (m_AttachedHands.Count > 0)
            {
                SnapToAnchor();
            }
            else
            {
                m_SnapRoutine.Stop();
                // a live body keeps the velocity the hand gave it: it is thrown
                m_IsAttached = false;
            }
            InvokeDetach(inHand);
        }

        public override void HandAttachedUpdate(Hand inHand)
        {
            // Releasing the button detaches the body unless stayAttached is set. A hand with no
            // input never detaches it this way.
            if (!stayAttached && inHand.input != null && !inHand.GetStandardInteractionButton())
            {
                inHand.DetachObject(gameObject, false);
                return;
            }

            // with two hands, only the first one moves the body
            if (!m_IsAttached || !m_FollowHand || m_AttachedHands[0].hand != inHand)
                return;

            Vector3 newPos;
            Quaternion newRot;
            GetTargetPositionAndRotation(out newPos, out newRot);

            Rigidbody body = rigidbody;
            // A floating body, or an object with no rigidbody, is moved by setting the transform
            // directly.
            if (m_IsFloating || !body)
            {
                cachedTransform.SetPositionAndRotation(newPos, newRot);
            }
            else
            {
                // Velocity acts over a physics step, so the fixed step is used; the frame time is
                // the fallback when the fixed step is 0.
                float dt = Time.fixedDeltaTime > 0 ? Time.fixedDeltaTime : Time.deltaTime;
                // For example, a rate of 30 with dt 0.02 gives 0.6. A 0.1 m gap then gives a
                // velocity of 0.1 × 0.6 / 0.02 = 3 m/s, closing 60% of the gap in one step.
                // Capping the rate at 1 means a single step never passes the target.
                float rate = Mathf.Min(1f, m_VelocityFollowRate * dt);
                body.velocity = (newPos - cachedTransform.position) * (rate / Mathf.Max(dt, 0.0001f));

                // The world-space rotation that turns the current rotation into the target.
                Quaternion delta = newRot * Quaternion.Inverse(cachedTransform.rotation);
                float angle;
                Vector3 axis;
                delta.ToAngleAxis(out angle, out axis);
                // ToAngleAxis returns 0 to 360 degrees. Angles above 180 become negative, so the
                // body turns the short way; for example, 350 becomes −10.
                if (angle > 180f)
                    angle -= 360f;
                // Angles of 0.01 degrees or less, and a NaN axis, stop the spin instead of
                // applying a meaningless angular velocity.
                if (Mathf.Abs(angle) > 0.01f && !float.IsNaN(axis.x))
                    body.angularVelocity = axis * (angle * Mathf.Deg2Rad * rate / Mathf.Max(dt, 0.0001f));
                else
                    body.angularVelocity = Vector3.zero;
            }
        }

        public override void OnHandFocusAcquired(Hand inHand)
        {
        }

        public override void OnHandFocusLost(Hand inHand)
        {
        }

        #endregion // GrabbableBase

        #region IHandHoverHandler

        void IHandHoverHandler.OnHandHoverBegin(Hand inHand)
        {
        }

        void IHandHoverHandler.HandHoverUpdate(Hand inHand)
        {
            // Only an empty hand whose button went down this frame picks the body up.
            if (enabled && inHand.isEmpty && inHand.GetStandardInteractionButtonDown() && !IsHandAttached(inHand))
                AttachToHand(inHand);
        }

        void IHandHoverHandler.OnHandHoverEnd(Hand inHand)
        {
        }

        #endregion // IHandHoverHandler
    }
}
