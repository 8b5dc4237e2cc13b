/*
 * Holds per-hand grab records and the shared base for grabbable objects, which the hand drives
 * through IHandAttachHandler callbacks. Subclasses call AddAttachedHand and RemoveAttachedHand as
 * hands attach and detach, and those records fix where each hand gripped the object in local
 * space. The pose helpers combine the records with the live hand transforms into a target position
 * and rotation, averaging when several hands hold. A short snap tween can temporarily override the
 * held anchor so the object glides rather than jumps after a hand lets go.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BeauData;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// anchor is the hand's hover point in the object's local space at grab time; rotAnchor is the
	/// object's rotation relative to the hand's hover rotation.
	/// </summary>
	public struct AttachedHand
	{
		public const float BreakTime = 0.2f;

		public Hand hand;
		public Vector3 anchor;
		public Quaternion rotAnchor;
		public float breakTimer;

        public AttachedHand (Hand inHand, Vector3 inAnchor, Quaternion inRotAnchor)
		{
			hand = inHand;
			anchor = inAnchor;
			rotAnchor = inRotAnchor;
			breakTimer = 0;
		}
	}

	public abstract class GrabbableBase : MonoBehaviour, IHandAttachHandler
	{
		/// <summary>
		/// Filled by OnValidate in the editor, with Awake as a fallback when nothing was
		/// serialized.
		/// </summary>
		[SerializeField, HideInInspector]
        protected Transform m_Transform;
		[SerializeField, HideInInspector]
        protected Interactable m_Interactable;

		protected bool m_IsAttached;
		protected List<AttachedHand> m_AttachedHands = new List<AttachedHand>();

		[System.NonSerialized]
		public GrabRotationMode rotationMode;

		public Transform cachedTransform { get { return m_Transform; } }
		public Interactable interactable { get { return m_Interactable; } }
		public bool isAttached { get { return m_IsAttached; } }

		public System.Collections.ObjectModel.ReadOnlyCollection<AttachedHand> attachedHands
		{
            // Each call creates a new read-only wrapper over the live list.
            get { return m_AttachedHands.AsReadOnly(); }
		}
		public int attachedHandCount
		{
            get { return m_AttachedHands.Count; }
        }

        public delegate void HandDelegate(Hand inHand);

		public event HandDelegate onPickUp;
		public event HandDelegate onDrop;

        protected virtual void OnValidate()
        {
            m_Interactable = GetComponent<Interactable>();
            m_Transform = GetComponent<Transform>();
        }

        protected virtual void Awake()
        {
            if (m_Transform == null)
            {
                m_Interactable = GetComponent<Interactable>();
                m_Transform = GetComponent<Transform>();
            }
        }

        protected void InvokePickUp(Hand inHand)
        {
	        if (onPickUp != null)
	        {
		        onPickUp(inHand);
	        }
        }

        protected void InvokeDetach(Hand inHand)
        {
	        if (onDrop != null)
	        {
		        onDrop(inHand);
	        }
        }

        protected Routine m_SnapRoutine;
		protected Vector3 m_SnapRoutineAnchor;

        protected void SetSnapRoutineAnchor(Vector3 inVec)
        {
	        m_SnapRoutineAnchor = inVec;
        }

		/// <summary>
		/// Tweens the held anchor from the first hand's current hover point, in local space, to its
		/// stored anchor over 0.07 seconds in LateUpdate. GetHeldAnchor reads the tweening value
		/// while the routine exists, and Replace cancels any earlier tween.
		/// </summary>
		internal void SnapToAnchor()
		{
			if (m_AttachedHands.Count > 0)
			{
				m_SnapRoutineAnchor = cachedTransform.InverseTransformPoint(m_AttachedHands[0].hand.hoverSphereTransform.position);
				m_SnapRoutine.Replace(this, Tween.Vector(m_SnapRoutineAnchor, m_AttachedHands[0].anchor, SetSnapRoutineAnchor, 0.07f)
					.Ease(Curve.QuadOut))
					.SetPhase(RoutinePhase.LateUpdate);
			}
		}

        /// <summary>
        /// Example: an unrotated, unscaled object at the origin grabbed at world (0, 0.1, 0) gets
        /// anchor (0, 0.1, 0).
        /// </summary>
        internal virtual void AddAttachedHand(Hand inHand)
        {
            m_AttachedHands.Add(new AttachedHand(inHand,
                cachedTransform.InverseTransformPoint(inHand.hoverSphereTransform.position),
                Quaternion.Inverse(inHand.hoverSphereTransform.rotation) * cachedTransform.rotation));
        }

        /// <summary>
        /// Removes only the first matching record.
        /// </summary>
        internal virtual void RemoveAttachedHand(Hand inHand)
        {
            for (int i = 0; i < m_AttachedHands.Count; ++i)
            {
                if (m_AttachedHands[i].hand == inHand)
                {
                    m_AttachedHands.RemoveAt(i);

                    return;
                }
            }
        }

        public bool IsHandAttached(Hand inHand)
        {
            for (int i = 0; i < m_AttachedHands.Count; ++i)
            {
                if (m_AttachedHands[i].hand == inHand)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual void DetachFromHands()
        {
            // Walks backward because each DetachObject reaches OnDetachedFromHand, which removes
            // entries from this list; restoreOriginalParent is false.
            for (int i = m_AttachedHands.Count - 1; i >= 0; --i)
            {
                AttachedHand hand = m_AttachedHands[i];
                if (hand.hand)
                {
                    hand.hand.DetachObject(gameObject, false);

                    if (!gameObject.activeSelf)
                    {
                        // When force detaching in OnDisable, need to call OnDetachedFromHand manually
                        OnDetachedFromHand(hand.hand);
                    }
                }
            }
        }
        public abstract void AttachToHand(Hand inHand);
        public abstract void OnAttachedToHand(Hand hand);
        public abstract void OnDetachedFromHand(Hand hand);
        public abstract void HandAttachedUpdate(Hand hand);

        public Vector3 GetHandAnchor(Hand inHand)
        {
            for (int i = 0; i < m_AttachedHands.Count; ++i)
            {
                if (m_AttachedHands[i].hand == inHand)
                {
                    return m_AttachedHands[i].anchor;
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// List indexing returns a copy of the struct, so the modified copy must be written back;
        /// every matching record is updated.
        /// </summary>
        public void SetHandAnchor(Hand inHand, Vector3 inAnchor)
        {
            for (int i = 0; i < m_AttachedHands.Count; ++i)
            {
                var a = m_AttachedHands[i];
                if (a.hand == inHand)
                {
                    a.anchor = inAnchor;
                    m_AttachedHands[i] = a;
                }
            }
        }

        public Quaternion GetHandRotAnchor(Hand inHand)
        {
            for (int i = 0; i < m_AttachedHands.Count; ++i)
            {
                if (m_AttachedHands[i].hand == inHand)
                {
                    return m_AttachedHands[i].rotAnchor;
                }
            }

            return Quaternion.identity;
        }

        public void SetHandRotAnchor(Hand inHand, Quaternion inAnchor)
        {
            for (int i = 0; i < m_AttachedHands.Count; ++i)
            {
                var a = m_AttachedHands[i];
                if (a.hand == inHand)
                {
                    a.rotAnchor = inAnchor;
                    m_AttachedHands[i] = a;
                }
            }
        }

        /// <summary>
        /// Expects at least one hand. One hand or Locked uses the first anchor, or the tween value
        /// while snapping; otherwise anchors average, e.g. (0,0,1) and (0,0,-1) give (0,0,0).
        /// </summary>
        public Vector3 GetHeldAnchor ()
        {
			if (m_AttachedHands.Count == 1 || rotationMode == GrabRotationMode.Locked)
	        {
		        return m_SnapRoutine.Exists() ? m_SnapRoutineAnchor : m_AttachedHands[0].anchor;
	        }

			Vector3 anchor = Vector3.zero;
			for (int i = 0; i < m_AttachedHands.Count; ++i)
			{
				anchor += m_AttachedHands[i].anchor;
			}

			return (anchor / (float)m_AttachedHands.Count);
        }

		/// <summary>
		/// One hand or Locked gives the first hand's point; otherwise the mean of all hover points,
		/// such as the midpoint for two hands.
		/// </summary>
		public Vector3 GetTargetAnchorPosition ()
        {
			if (m_AttachedHands.Count == 1 || rotationMode == GrabRotationMode.Locked)
	        {
				return m_AttachedHands[0].hand.hoverSphereTransform.position;
	        }

			Vector3 anchor = Vector3.zero;
			for (int i = 0; i < m_AttachedHands.Count; ++i)
			{
				anchor += m_AttachedHands[i].hand.hoverSphereTransform.position;
			}

			return (anchor / (float)m_AttachedHands.Count);

        }

		public Quaternion GetTargetAnchorRotation ()
		{
			if (m_AttachedHands.Count == 1 || rotationMode == GrabRotationMode.Locked)
	        {
				return m_AttachedHands[0].hand.hoverSphereTransform.rotation * m_AttachedHands[0].rotAnchor;
	        }

	        // Only the first two hands shape the two-handed rotation.
	        AttachedHand attached0 = m_AttachedHands[0];
	        AttachedHand attached1 = m_AttachedHands[1];

            Vector3 p0 = attached0.hand.hoverSphereTransform.position;
            Vector3 p1 = attached1.hand.hoverSphereTransform.position;
			Vector3 d = (p1 - p0);
            Vector3 ld = (attached1.anchor - attached0.anchor);

            Quaternion r0 = attached0.hand.hoverSphereTransform.rotation * attached0.rotAnchor;
            // r turns the first hand's implied orientation so the local anchor-to-anchor vector ld
            // points along the world hand-to-hand vector d.
            Quaternion r = Quaternion.FromToRotation((r0 * ld), d) * r0;

            Quaternion r1 = cachedTransform.rotation;
            Quaternion r1new = attached1.hand.hoverSphereTransform.rotation * attached1.rotAnchor;
            Vector3 r1v0 = r1 * ld;
            Vector3 r1v1 = r1new * ld;
            // r1_0 aligns the current rotation to d, and r1_1 aligns the second hand's implied
            // orientation to d.
            Quaternion r1_0 = Quaternion.FromToRotation(r1v0, d) * r1;
            Quaternion r1_1 = Quaternion.FromToRotation(r1v1, d) * r1new;

            float b0 = Quaternion.Angle(r1_0, r);
            float b1 = Quaternion.Angle(r1_0, r1_1);

            // Returns r1_1 when r is no farther from r1_0 than r1_1 is; otherwise returns r.
            return (b0 <= b1) ? r1_1 : r;
		}

        public void GetTargetPositionAndRotation(out Vector3 outPos, out Quaternion outRot)
        {
            outRot = GetTargetAnchorRotation();

            Vector3 heldAnchor = GetHeldAnchor();
            // Anchors are in local units, so scaling turns them into world offsets.
            heldAnchor.Scale(m_Transform.lossyScale);

            // Subtracting the rotated offset puts the grabbed local point on the hand point; e.g.
            // anchor (0,0.1,0), scale 2, identity rotation, hand at (1,1,1) gives (1,0.8,1).
            outPos = GetTargetAnchorPosition() - (outRot * heldAnchor);
		}

        public void UpdateRotationalAnchors (Quaternion rot)
        {
	        for (int i = 0, len = m_AttachedHands.Count; i < len; ++i)
	        {
				var attached = m_AttachedHands[i];
				// Rebases each anchor so that hover rotation times rotAnchor equals rot, so next
				// frame only the hands' further turning rotates the object.
				attached.rotAnchor = Quaternion.Inverse(attached.hand.hoverSphereTransform.rotation) * rot;
				m_AttachedHands[i] = attached;
	        }
        }

		public Vector3 GetTargetPosition ()
        {
            Vector3 pos = GetHeldAnchor();
            pos.Scale(m_Transform.lossyScale);

			// Unlike GetTargetPositionAndRotation, this uses the object's current rotation, not a
			// newly computed target.
			return GetTargetAnchorPosition() - (cachedTransform.rotation * pos);
		}

        public void UpdateTransform ()
		{
	        // Performs the same pose update as Grabbable's held branch, but only while
	        // m_IsAttached is set.
	        if (m_IsAttached)
	        {
				Vector3 newPos;
				Quaternion newRot;
				GetTargetPositionAndRotation(out newPos, out newRot);

				UpdateRotationalAnchors(newRot);

				cachedTransform.SetPositionAndRotation(newPos, newRot);
	        }
		}

		public abstract void OnHandFocusAcquired(Hand inHand);
        public abstract void OnHandFocusLost(Hand inHand);
	}
}
