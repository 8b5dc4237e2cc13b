// Stand-in of Unity's joints and their settings for running Lorbetor off the engine: no simulation; joints keep what is set on them.
using System;

namespace UnityEngine
{
	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public enum RotationDriveMode { XYAndZ = 0, Slerp = 1 }

	public enum JointProjectionMode { None = 0, PositionAndRotation = 1 }

	public struct JointDrive
	{
		public float positionSpring { get; set; }
		public float positionDamper { get; set; }
		public float maximumForce { get; set; }
	}

	public struct JointMotor
	{
		public float targetVelocity { get; set; }
		public float force { get; set; }
		public bool freeSpin { get; set; }
	}

	public struct JointLimits
	{
		public float min { get; set; }
		public float max { get; set; }
		public float bounciness { get; set; }
		public float bounceMinVelocity { get; set; }
		public float contactDistance { get; set; }
	}

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	public struct SoftJointLimit
	{
		public float limit { get; set; }
		public float bounciness { get; set; }
		public float contactDistance { get; set; }
	}

	public struct SoftJointLimitSpring
	{
		public float spring { get; set; }
		public float damper { get; set; }
	}

	public class Joint : Component
	{
		private Rigidbody m_ConnectedBody;

		public Rigidbody connectedBody
		{
			get { return m_ConnectedBody; }
			set
			{
				m_ConnectedBody = value;
				OnConnected();
			}
		}
		public Vector3 anchor { get; set; }
		/// <summary>
		/// Unity recomputes connectedAnchor from anchor while autoConfigureConnectedAnchor is on;
		/// this stub keeps whatever was set, zero by default.
		/// </summary>
		public Vector3 connectedAnchor { get; set; }
		public Vector3 axis { get; set; } = Vector3.right;
		public bool autoConfigureConnectedAnchor { get; set; } = true;
		/// <summary>
		/// Nothing ever breaks here whatever the load; Unity breaks the joint and sends
		/// OnJointBreak once breakForce or breakTorque is exceeded.
		/// </summary>
		public float breakForce { get; set; } = float.PositiveInfinity;
		public float breakTorque { get; set; } = float.PositiveInfinity;
		public bool enableCollision { get; set; }
		public bool enablePreprocessing { get; set; } = true;
		public float massScale { get; set; } = 1f;
		public float connectedMassScale { get; set; } = 1f;
		/// <summary>No simulation: the connected body rests on the joint, which carries its weight (the force the body puts on it).</summary>
		public Vector3 currentForce { get { return m_ConnectedBody ? m_ConnectedBody.mass * Physics.gravity : Vector3.zero; } }
		/// <summary>That weight's turn about the joint's anchor.</summary>
		public Vector3 currentTorque
		{
			get { return m_ConnectedBody ? Vector3.Cross(m_ConnectedBody.worldCenterOfMass - transform.TransformPoint(anchor), currentForce) : Vector3.zero; }
		}

		internal virtual void OnConnected() { }
	}

	public class FixedJoint : Joint { }

	public class HingeJoint : Joint
	{
		private bool m_HasReference;
		private Quaternion m_Reference;

		/// <summary>
		/// Motor, limits and spring are only held: unlike Unity, setting them or the use flags
		/// never turns or stops the body.
		/// </summary>
		public JointMotor motor { get; set; }
		public JointLimits limits { get; set; }
		public JointSpring spring { get; set; }
		public bool useMotor { get; set; }
		public bool useLimits { get; set; }
		public bool useSpring { get; set; }

		internal override void OnConnected()
		{
			if (m_GameObject != null)
			{
				m_Reference = RelativeRotation();
				m_HasReference = true;
			}
		}

		// Rotation of this body in the connected body's space (or world space).
		private Quaternion RelativeRotation()
		{
			Quaternion self = transform.rotation;
			Rigidbody other = connectedBody;
			return other != null ? Quaternion.Inverse(other.transform.rotation) * self : self;
		}

		/// <summary>Angle in degrees turned about the axis since the body was connected.</summary>
		public float angle
		{
			get
			{
				if (!m_HasReference)
					OnConnected();
				Quaternion delta = Quaternion.Inverse(m_Reference) * RelativeRotation();
				Vector3 localAxis = axis.normalized;
				float dot = delta.x * localAxis.x + delta.y * localAxis.y + delta.z * localAxis.z;
				float twist = 2f * (float)Math.Atan2(dot, delta.w) * Mathf.Rad2Deg;
				if (twist > 180f)
					twist -= 360f;
				else if (twist < -180f)
					twist += 360f;
				return twist;
			}
		}

		/// <summary>Angular speed in degrees per second about the axis, from the bodies' angular velocities.</summary>
		public float velocity
		{
			get
			{
				Rigidbody self = GetComponent<Rigidbody>();
				Vector3 w = self != null ? self.angularVelocity : Vector3.zero;
				if (connectedBody != null)
					w -= connectedBody.angularVelocity;
				return Vector3.Dot(w, transform.TransformDirection(axis).normalized) * Mathf.Rad2Deg;
			}
		}
	}

	public class SpringJoint : Joint
	{
		public float spring { get; set; } = 10f;
		public float damper { get; set; } = 0.2f;
		public float minDistance { get; set; }
		public float maxDistance { get; set; }
		public float tolerance { get; set; } = 0.025f;
	}

	public class ConfigurableJoint : Joint
	{
		public Vector3 secondaryAxis { get; set; } = Vector3.up;
		public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
		public SoftJointLimit linearLimit { get; set; }
		public SoftJointLimitSpring linearLimitSpring { get; set; }
		public SoftJointLimit lowAngularXLimit { get; set; }
		public SoftJointLimit highAngularXLimit { get; set; }
		public SoftJointLimitSpring angularXLimitSpring { get; set; }
		public SoftJointLimit angularYLimit { get; set; }
		public SoftJointLimit angularZLimit { get; set; }
		public SoftJointLimitSpring angularYZLimitSpring { get; set; }
		public Vector3 targetPosition { get; set; }
		public Vector3 targetVelocity { get; set; }
		/// <summary>
		/// Drives and targets are only held here; in Unity they push the bodies towards
		/// targetPosition and targetRotation.
		/// </summary>
		public JointDrive xDrive { get; set; }
		public JointDrive yDrive { get; set; }
		public JointDrive zDrive { get; set; }
		public Quaternion targetRotation { get; set; } = Quaternion.identity;
		public Vector3 targetAngularVelocity { get; set; }
		public RotationDriveMode rotationDriveMode { get; set; }
		public JointDrive angularXDrive { get; set; }
		public JointDrive angularYZDrive { get; set; }
		public JointDrive slerpDrive { get; set; }
		public JointProjectionMode projectionMode { get; set; }
		public float projectionDistance { get; set; } = 0.1f;
		public float projectionAngle { get; set; } = 180f;
		public bool configuredInWorldSpace { get; set; }
		public bool swapBodies { get; set; }
	}
}
