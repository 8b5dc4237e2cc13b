/*
 * Makes a trigger collider grip what it touches by joining its rigidbody to each touching body
 * with two ConfigurableJoints. On trigger enter, colliders are grouped by attached rigidbody. The
 * first collider of a body creates a friction joint, which leaves the grip axis free but damps
 * sideways motion, and a normal joint limited along that axis. Trigger exit removes colliders and
 * destroys the pair when none remain. Each fixed update reads the normal joint's force along the
 * axis, scales the friction damping by it, and re-anchors when the gripped point slides too far.
 * Disabling destroys every joint, and freezing the robot disables the component.
 */
using Lorbetor;
using UpdateDispatching;
using UnityEngine;
using System.Collections.Generic;
using Lorbetor.Util;

namespace Lorbetor
{
	public class GripCollider : MonoBehaviour, IFixedUpdateHandler
	{
		/// <summary>
		/// Multiplier from normal force along the grip axis to friction; UpdateJoint sets the
		/// damper to m_Damper times force times this.
		/// </summary>
		[SerializeField] protected float m_NormalConstant = 100;
		[SerializeField] protected float m_Damper = 1000;
		[SerializeField] protected bool m_EnableCollision = true;
		/// <summary>
		/// How far the contact may drift across the grip axis before the friction joint's connected
		/// anchor is moved back under the grip point.
		/// </summary>
		[SerializeField] protected float m_ReanchorDistance = 0.5f;

		[SerializeField, HideInInspector] protected Collider m_Collider;
		[SerializeField, HideInInspector] protected Rigidbody m_Rigibody;

		/// <summary>
		/// One entry per connected rigidbody; a null rigidbody works as one key, so all colliders
		/// without a rigidbody share a single entry.
		/// </summary>
		protected List<GripJoint> m_Joints = new List<GripJoint>();

		#region Unity Callbacks

		private void OnValidate()
		{
			// Searches parents, so the collider can sit on a child of the body the joints are
			// added to.
			Rigidbody rb = GetComponentInParent<Rigidbody>();
			if(rb != m_Rigibody)
			{
				m_Rigibody = rb;
			}

			Collider c = GetComponent<Collider>();
			if(c != m_Collider)
			{
				m_Collider = c;
			}
		}

		private void OnEnable()
		{
			// Fixed-update registration and the collider are switched together, so triggers only
			// fire while the joints are being updated.
			UpdateContract.RegisterFixedUpdate(this);

			if(m_Collider)
				m_Collider.enabled = true;
		}

		private void OnDisable()
		{
			UpdateContract.DeregisterFixedUpdate(this);

			if(m_Collider)
				m_Collider.enabled = false;

			// Destroying every joint on disable leaves no grip while the collider is off; OnEnable
			// starts with an empty list.
			foreach (var join in m_Joints)
				join.DestroyJoints();
			m_Joints.Clear();
		}

		#endregion

		void OnTriggerEnter(Collider inCollider)
		{
			// Trigger colliders are skipped on exit too, so enter and exit stay paired over the
			// same set.
			if(inCollider.isTrigger)
			{
				return;
			}

			// More colliders of an already gripped body join its entry instead of creating more
			// joints.
			GripJoint joint = FindJoint(inCollider.attachedRigidbody);
			if(joint != null)
			{
				joint.colliders.Add(inCollider);
			}
			else
			{
				Vector3 dir = transform.forward;

				// Create new joint
				ConfigurableJoint frictionJoint = CreateFrictionJoint(inCollider, dir);

				Vector3 worldAnchor = transform.position;
				// Anchors are body-local when a rigidbody exists and world points otherwise,
				// matching how ConfigurableJoint treats a null connected body.
				frictionJoint.anchor = m_Rigibody ? m_Rigibody.transform.InverseTransformPoint(worldAnchor) : worldAnchor;
				frictionJoint.connectedBody = inCollider.attachedRigidbody;
				frictionJoint.connectedAnchor = inCollider.attachedRigidbody ? inCollider.attachedRigidbody.transform.InverseTransformPoint(worldAnchor) : worldAnchor;

				// Find axes for joints
				Vector3 localAxis = m_Rigibody ? m_Rigibody.transform.InverseTransformDirection(dir) : dir;
				Vector3 connectedAxis = inCollider.attachedRigidbody ? inCollider.attachedRigidbody.transform.InverseTransformDirection(dir) : dir;

				frictionJoint.axis = localAxis;
				// The secondary axis must not be parallel to the axis: a vertical axis like
				// (0,1,0) has |y| = 1, so it is crossed with right instead of up.
				frictionJoint.secondaryAxis = Vector3.Cross(localAxis, Mathf.Abs(localAxis.y) < 0.99f ? Vector3.up : Vector3.right);

				// Create normal joint
				ConfigurableJoint normalJoint = CreateNormalJoint(frictionJoint, dir, worldAnchor);

				// Store joint
				joint = new GripJoint() { frictionJoint = frictionJoint, normalJoint = normalJoint };
				joint.connectedAxis = connectedAxis;
				joint.connectedSecondaryAxis = new Vector3(connectedAxis.y, -connectedAxis.x, connectedAxis.z);
				joint.colliders.Add(inCollider);
				m_Joints.Add(joint);
			}
		}

		protected virtual ConfigurableJoint CreateFrictionJoint(Collider inCollider, Vector3 inWorldAxis)
		{
			// The joint is added to m_Rigibody's object, so that field must be set before any
			// trigger enter.
			ConfigurableJoint frictionJoint = m_Rigibody.gameObject.AddComponent<ConfigurableJoint>();
			frictionJoint.enableCollision = m_EnableCollision;
			frictionJoint.enablePreprocessing = false;
			// x follows the axis set by the caller, so sliding along the grip direction is free; y
			// and z are limited with an infinite limit and held back only by the damped drives.
			frictionJoint.xMotion = ConfigurableJointMotion.Free;
			frictionJoint.yMotion = ConfigurableJointMotion.Limited;
			frictionJoint.zMotion = ConfigurableJointMotion.Limited;

			frictionJoint.angularXMotion = ConfigurableJointMotion.Locked;
			frictionJoint.angularYMotion = ConfigurableJointMotion.Free;
			frictionJoint.angularZMotion = ConfigurableJointMotion.Free;

			// The drives have damping but no spring, so they resist sideways speed rather than
			// pull back to a position; UpdateJoint replaces them every fixed step.
			JointDrive drive = new JointDrive() { positionDamper = m_Damper, maximumForce = float.PositiveInfinity };
			frictionJoint.yDrive = drive;
			frictionJoint.zDrive = drive;

			frictionJoint.linearLimit = new SoftJointLimit() { limit = float.PositiveInfinity };

			return frictionJoint;
		}

		private ConfigurableJoint CreateNormalJoint(ConfigurableJoint inFrictionJoint, Vector3 inWorldAxis, Vector3 inWorldAnchor)
		{
			ConfigurableJoint normalJoint = m_Rigibody.gameObject.AddComponent<ConfigurableJoint>();
			normalJoint.enableCollision = m_EnableCollision;
			normalJoint.enablePreprocessing = false;
			normalJoint.axis = inFrictionJoint.axis;
			normalJoint.secondaryAxis = inFrictionJoint.secondaryAxis;
			normalJoint.xMotion = ConfigurableJointMotion.Limited;

			normalJoint.anchor = inFrictionJoint.anchor;

			// The connected anchor sits one unit back along the grip axis and the limit is 1, so
			// the anchor starts at the edge of the limit; the force this joint carries is what
			// UpdateJoint reads as the normal force.
			Vector3 newConnectedAnchor = inWorldAnchor - inWorldAxis;
			normalJoint.connectedBody = inFrictionJoint.connectedBody;
			normalJoint.connectedAnchor = inFrictionJoint.connectedBody ? inFrictionJoint.connectedBody.transform.InverseTransformPoint(newConnectedAnchor) : newConnectedAnchor;

			SoftJointLimit limit = new SoftJointLimit() { limit = 1 };
			normalJoint.linearLimit = limit;

			return normalJoint;
		}

		void OnTriggerExit(Collider inCollider)
		{
			if(inCollider.isTrigger)
			{
				return;
			}

			int index = FindJointIndex(inCollider.attachedRigidbody);
			if (index != -1)
			{
				// Remove collider from joint.
				m_Joints[index].colliders.Remove(inCollider);

				// If nothing is touching the joint at all, destroy it.
				if (m_Joints[index].colliders.Count == 0)
				{
					m_Joints[index].DestroyJoints();
					m_Joints.RemoveAt(index);
				}
			}
		}

		public void OnFixedUpdate()
		{
			// Iterating backwards lets RemoveAt drop entries whose friction joint was destroyed
			// elsewhere without skipping the next one.
			for (int i = m_Joints.Count - 1; i >= 0; i--)
			{
				if(m_Joints[i].frictionJoint == null)
				{
					m_Joints.RemoveAt(i);
					continue;
				}

				UpdateJoint(m_Joints[i]);
			}
		}

		protected virtual void UpdateJoint(GripJoint inJoint)
		{
			// Get anchors
			Vector3 connectedAnchor = inJoint.frictionJoint.connectedAnchor;

			if (inJoint.frictionJoint && inJoint.frictionJoint.connectedBody)
				connectedAnchor = inJoint.frictionJoint.connectedBody.transform.TransformPoint(connectedAnchor);

			Vector3 force = inJoint.normalJoint.currentForce;

			// Convert to local space
			if (m_Rigibody)
			{
				connectedAnchor = m_Rigibody.transform.InverseTransformPoint(connectedAnchor);
				force = m_Rigibody.transform.InverseTransformVector(force);
			}

			// Only drift across the grip axis counts, since sliding along it is free; with the
			// default 0.5 the squared comparison triggers beyond 0.25.
			Vector3 dif = Vector3.ProjectOnPlane(connectedAnchor - inJoint.frictionJoint.anchor, inJoint.frictionJoint.axis);
			if (dif.sqrMagnitude > m_ReanchorDistance * m_ReanchorDistance)
			{
				// Re-anchoring moves the connected anchor to the grip point's current position,
				// releasing the stored sideways offset.
				inJoint.frictionJoint.connectedAnchor = inJoint.frictionJoint.connectedBody ? inJoint.frictionJoint.connectedBody.transform.InverseTransformPoint(transform.position) : transform.position;
			}

			// Adjust maximum force to only be the force currently required
			force = Vector3.Project(force, inJoint.frictionJoint.axis);

			// E.g. an axial force of 2 with normal constant 100 gives 200, and with damper 1000 a
			// positionDamper of 200000; with no push along the axis the friction drive goes slack.
			float frictionForce = force.magnitude * m_NormalConstant;
			JointDrive drive = new JointDrive() { positionDamper = m_Damper * frictionForce, maximumForce = float.PositiveInfinity };
			inJoint.frictionJoint.yDrive = drive;
			inJoint.frictionJoint.zDrive = drive;
		}

		private GripJoint FindJoint(Rigidbody inRb)
		{
			for (int i = 0; i < m_Joints.Count; i++)
				if (ReferenceEquals(m_Joints[i].frictionJoint.connectedBody, inRb))
					return m_Joints[i];
			return null;
		}

		private int FindJointIndex(Rigidbody inRb)
		{
			for (int i = 0; i < m_Joints.Count; i++)
				if (ReferenceEquals(m_Joints[i].frictionJoint.connectedBody, inRb))
					return i;
			return -1;
		}

		public void EnableWithRigidbody(Rigidbody inRb)
		{
			m_Rigibody = inRb;
			this.enabled = true;
		}

		public void OnRobotFrozenChanged(Part inPart, bool isFrozen)
		{
			// Disable script
			if (isFrozen)
			{
				this.enabled = false;
				return;
			}
			// Unfreezing rebinds to the part's throwable rigidbody, which is null if the part or
			// its throwable is missing.
			EnableWithRigidbody(inPart?.GetAssociatedThrowable()?.rigidbody);
		}

		public class GripJoint
		{
			public ConfigurableJoint frictionJoint;
			public ConfigurableJoint normalJoint;

			public List<Collider> colliders = new List<Collider>(4);

			public Vector3 connectedAxis;
			public Vector3 connectedSecondaryAxis;


			public void DestroyJoints()
			{
				if (frictionJoint)
				{
					// Unity destroys components at frame end; nulling the fields lets
					// OnFixedUpdate's null check drop the entry.
					UnityEngine.Object.Destroy(frictionJoint);
					frictionJoint = null;
				}
				if (normalJoint)
				{
					UnityEngine.Object.Destroy(normalJoint);
					normalJoint = null;
				}
			}
		}

	}

}
