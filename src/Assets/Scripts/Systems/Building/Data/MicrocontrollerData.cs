/*
 * Copies the settings of Unity joints into serializable structs and writes them back, and holds
 * the saved data for a microcontroller part. Each joint struct's constructor reads every listed
 * property off a live joint. Its Apply writes the same values onto a joint of the same type, so a
 * configuration can be stored and later put on a joint. MicrocontrollerData keeps an id hash, a
 * local pose, a size and a name property. Its Serialize, CopyFrom and IConfigurableData members
 * move that state through BeauData, between instances and out to generic property lookups.
 */
using System;
using BeauData;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// Field-for-field snapshot of a ConfigurableJoint. The Serialized* fields are assigned from
	/// the joint's limit, spring and drive structs and back again, so those types convert to and
	/// from Unity's own in both directions.
	/// </summary>
	[Serializable]
	public struct ConfigurableJointData
	{
		// Anchors
		[Header("Anchors")]
		public Vector3		anchor;
		/// <summary>
		/// Holds a reference to a scene Rigidbody, not a copy. Apply attaches the joint to that
		/// same body, and null stands for a connection to the world.
		/// </summary>
		public Rigidbody	connectedBody;
		public Vector3		connectedAnchor;

		// Axis
		[Header("Axii")]
		public Vector3		axis;
		public Vector3		secondaryAxis;

		// Motion
		[Header("Motion")]
		public ConfigurableJointMotion xMotion;
		public ConfigurableJointMotion yMotion;
		public ConfigurableJointMotion zMotion;
		public ConfigurableJointMotion angularXMotion;
		public ConfigurableJointMotion angularYMotion;
		public ConfigurableJointMotion angularZMotion;

		// Linear
		[Header("Linear Spring and Limit")]
		public SerializedSoftJointLimitSpring	linearLimitSpring;
		public SerializedSoftJointLimit			linearLimit;

		// Angular
		[Header("Angular Springs and Limits")]
		public SerializedSoftJointLimitSpring	angularXLimitSpring;
		public SerializedSoftJointLimit			lowAngularXLimit;
		public SerializedSoftJointLimit			highAngularXLimit;
		public SerializedSoftJointLimitSpring	angularYZLimitSpring;
		public SerializedSoftJointLimit			angularYLimit;
		public SerializedSoftJointLimit			angularZLimit;

		// Drive
		[Header("Linear Drive")]
		public Vector3							targetPosition;
		public Vector3							targetVelocity;
		public SerializedJointDrive				xDrive;
		public SerializedJointDrive				yDrive;
		public SerializedJointDrive				zDrive;

		[Header("Angular Drive")]
		public Quaternion						targetRotation;
		public Vector3							targetAngularVelocity;
		public RotationDriveMode				rotationDriveMode;
		public SerializedJointDrive				angularXDrive;
		public SerializedJointDrive				angularYZDrive;
		public SerializedJointDrive				slerpDrive;
		
		// Options
		[Header("Options")]
		public bool								swapBodies;
		public bool								enableCollisions;
		public bool								enablePreprocessing;
		public bool								configureInWorldSpace;

		[Header("Mass Scales")]
		public float								massScale;
		public float								connectedMassScale;

		[Header("Break Forces")]
		public float								breakForce;
		public float								breakTorque;

		/// <summary>
		/// Reads every property straight off inJoint with no checks, so the snapshot is exactly
		/// what the joint reported at the time of the call.
		/// </summary>
		public ConfigurableJointData(ConfigurableJoint inJoint)
		{
			anchor = inJoint.anchor;
			connectedBody = inJoint.connectedBody;
			connectedAnchor = inJoint.connectedAnchor;

			axis = inJoint.axis;
			secondaryAxis = inJoint.secondaryAxis;

			xMotion = inJoint.xMotion;
			yMotion = inJoint.yMotion;
			zMotion = inJoint.zMotion;
			angularXMotion = inJoint.angularXMotion;
			angularYMotion = inJoint.angularYMotion;
			angularZMotion = inJoint.angularZMotion;

			linearLimitSpring = inJoint.linearLimitSpring;
			linearLimit = inJoint.linearLimit;

			angularXLimitSpring = inJoint.angularXLimitSpring;
			lowAngularXLimit = inJoint.lowAngularXLimit;
			highAngularXLimit = inJoint.highAngularXLimit;
			angularYZLimitSpring = inJoint.angularYZLimitSpring;
			angularYLimit = inJoint.angularYLimit;
			angularZLimit = inJoint.angularZLimit;

			targetPosition = inJoint.targetPosition;
			targetVelocity = inJoint.targetVelocity;
			xDrive = inJoint.xDrive;
			yDrive = inJoint.yDrive;
			zDrive = inJoint.zDrive;
			
			targetRotation = inJoint.targetRotation;
			targetAngularVelocity = inJoint.targetAngularVelocity;
			rotationDriveMode = inJoint.rotationDriveMode;
			angularXDrive = inJoint.angularXDrive;
			angularYZDrive = inJoint.angularYZDrive;
			slerpDrive = inJoint.slerpDrive;

			swapBodies = inJoint.swapBodies;
			enableCollisions = inJoint.enableCollision;
			enablePreprocessing = inJoint.enablePreprocessing;
			configureInWorldSpace = inJoint.configuredInWorldSpace;

			massScale = inJoint.massScale;
			connectedMassScale = inJoint.connectedMassScale;

			breakForce = inJoint.breakForce;
			breakTorque = inJoint.breakTorque;
		}

		/// <summary>
		/// Overwrites every captured property on inJoint. A struct that was never filled from a
		/// joint applies its defaults as they are, for example a breakForce of 0 rather than
		/// Unity's infinite default.
		/// </summary>
		public void Apply(ConfigurableJoint inJoint)
		{
			// Auto-configuration is turned off first so that the stored connectedAnchor is kept as
			// written rather than recomputed. The connected body is then cleared, and it is set
			// again only after anchor and connectedAnchor hold their final values.
			inJoint.autoConfigureConnectedAnchor = false;
			inJoint.connectedBody = null;

			inJoint.anchor = anchor;
			inJoint.connectedBody = connectedBody;
			inJoint.connectedAnchor = connectedAnchor;

			inJoint.axis = axis;
			inJoint.secondaryAxis = secondaryAxis;

			inJoint.xMotion = xMotion;
			inJoint.yMotion = yMotion;
			inJoint.zMotion = zMotion;
			inJoint.angularXMotion = angularXMotion;
			inJoint.angularYMotion = angularYMotion;
			inJoint.angularZMotion = angularZMotion;

			inJoint.linearLimitSpring = linearLimitSpring;
			inJoint.linearLimit = linearLimit;

			inJoint.angularXLimitSpring = angularXLimitSpring;
			inJoint.lowAngularXLimit = lowAngularXLimit;
			inJoint.highAngularXLimit = highAngularXLimit;
			inJoint.angularYZLimitSpring = angularYZLimitSpring;
			inJoint.angularYLimit = angularYLimit;
			inJoint.angularZLimit = angularZLimit;

			inJoint.targetPosition = targetPosition;
			inJoint.targetVelocity = targetVelocity;
			inJoint.xDrive = xDrive;
			inJoint.yDrive = yDrive;
			inJoint.zDrive = zDrive;
			
			// The rotation target and drive mode are written before the angular drives, in the
			// same order they were read.
			inJoint.targetRotation = targetRotation;
			inJoint.targetAngularVelocity = targetAngularVelocity;
			inJoint.rotationDriveMode = rotationDriveMode;
			inJoint.angularXDrive = angularXDrive;
			inJoint.angularYZDrive = angularYZDrive;
			inJoint.slerpDrive = slerpDrive;

			inJoint.swapBodies = swapBodies;

			inJoint.enableCollision = enableCollisions;
			inJoint.enablePreprocessing = enablePreprocessing;
			inJoint.configuredInWorldSpace = configureInWorldSpace;

			inJoint.massScale = massScale;
			inJoint.connectedMassScale = connectedMassScale;

			inJoint.breakForce = breakForce;
			inJoint.breakTorque = breakTorque;
		}
	}

	/// <summary>
	/// Same snapshot-and-apply pattern as ConfigurableJointData, reduced to the properties a
	/// SpringJoint has.
	/// </summary>
	[Serializable]
	public struct SpringJointData
	{
		// Anchors
		[Header("Anchors")]
		public Vector3		anchor;
		public Rigidbody	connectedBody;
		public Vector3		connectedAnchor;

		// Axis
		[Header("Axis")]
		public Vector3		axis;

		// Options
		[Header("Options")]
		public float		spring;
		public float		damper;
		/// <summary>
		/// The distances are copied as they are, with no check that minDistance is at most
		/// maxDistance.
		/// </summary>
		public float		minDistance;
		public float		maxDistance;
		public float		tolerance;
		public bool			enableCollisions;
		public bool			enablePreprocessing;

		[Header("Mass Scale")]
		public float		massScale;
		public float		connectedMassScale;

		[Header("Break Forces")]
		public float		breakForce;
		public float		breakTorque;

		public SpringJointData(SpringJoint inJoint)
		{
			anchor = inJoint.anchor;
			connectedBody = inJoint.connectedBody;
			connectedAnchor = inJoint.connectedAnchor;

			axis = inJoint.axis;

			spring = inJoint.spring;
			damper = inJoint.damper;
			minDistance = inJoint.minDistance;
			maxDistance = inJoint.maxDistance;
			tolerance = inJoint.tolerance;
			enableCollisions = inJoint.enableCollision;
			enablePreprocessing = inJoint.enablePreprocessing;

			massScale = inJoint.massScale;
			connectedMassScale = inJoint.connectedMassScale;

			breakForce = inJoint.breakForce;
			breakTorque = inJoint.breakTorque;
		}

		public void Apply(SpringJoint inJoint)
		{
			// Same ordering as ConfigurableJointData.Apply: auto-configuration is switched off,
			// then the body is cleared, the anchors are set and the body is reattached.
			inJoint.autoConfigureConnectedAnchor = false;
			inJoint.connectedBody = null;

			inJoint.anchor = anchor;
			inJoint.connectedBody = connectedBody;
			inJoint.connectedAnchor = connectedAnchor;

			inJoint.axis = axis;

			inJoint.spring = spring;
			inJoint.damper = damper;
			inJoint.minDistance = minDistance;
			inJoint.maxDistance = maxDistance;
			inJoint.tolerance = tolerance;
			inJoint.enableCollision = enableCollisions;
			inJoint.enablePreprocessing = enablePreprocessing;

			inJoint.massScale = massScale;
			inJoint.connectedMassScale = connectedMassScale;

			inJoint.breakForce = breakForce;
			inJoint.breakTorque = breakTorque;
		}
	}

	/// <summary>
	/// Snapshot of a FixedJoint. It covers anchors, axis, options, mass scales and break limits,
	/// since a fixed joint has no motion settings of its own.
	/// </summary>
	[Serializable]
	public struct FixedJointData
	{
		// Anchors
		[Header("Anchors")]
		public Vector3		anchor;
		public Rigidbody	connectedBody;
		public Vector3		connectedAnchor;

		// Axis
		[Header("Axis")]
		public Vector3		axis;

		// Options
		[Header("Options")]
		public bool			enableCollisions;
		public bool			enablePreprocessing;

		[Header("Mass Scale")]
		public float		massScale;
		public float		connectedMassScale;

		[Header("Break Forces")]
		public float		breakForce;
		public float		breakTorque;

		public FixedJointData(FixedJoint inJoint)
		{
			anchor = inJoint.anchor;
			connectedBody = inJoint.connectedBody;
			connectedAnchor = inJoint.connectedAnchor;

			axis = inJoint.axis;
			
			enableCollisions = inJoint.enableCollision;
			enablePreprocessing = inJoint.enablePreprocessing;

			massScale = inJoint.massScale;
			connectedMassScale = inJoint.connectedMassScale;

			breakForce = inJoint.breakForce;
			breakTorque = inJoint.breakTorque;
		}

		public void Apply(FixedJoint inJoint)
		{
			// Follows the same order as the other Apply methods so the stored connectedAnchor
			// survives.
			inJoint.autoConfigureConnectedAnchor = false;
			inJoint.connectedBody = null;

			inJoint.anchor = anchor;
			inJoint.connectedBody = connectedBody;
			inJoint.connectedAnchor = connectedAnchor;

			inJoint.axis = axis;

			inJoint.enableCollision = enableCollisions;
			inJoint.enablePreprocessing = enablePreprocessing;

			inJoint.massScale = massScale;
			inJoint.connectedMassScale = connectedMassScale;

			inJoint.breakForce = breakForce;
			inJoint.breakTorque = breakTorque;
		}
	}

	/// <summary>
	/// Snapshot of a HingeJoint, including its motor, limits and spring and the flags that switch
	/// each one on.
	/// </summary>
	[Serializable]
	public struct HingeJointData
	{
		// Anchors
		[Header("Anchors")]
		public Vector3			anchor;
		public Rigidbody		connectedBody;
		public Vector3			connectedAnchor;

		// Axis
		[Header("Axis")]
		public Vector3			axis;

		// Joint Properties
		[Header("Hinge")]
		public SerializedJointMotor motor;
		public SerializedJointLimits limits;
		public SerializedJointSpring spring;

		/// <summary>
		/// The enable flags are stored apart from the motor, limits and spring settings. A stored
		/// motor only drives the hinge when useMotor is also true.
		/// </summary>
		public bool useMotor;
		public bool useLimits;
		public bool useSpring;

		// Options
		[Header("Options")]
		public bool				enableCollisions;
		public bool				enablePreprocessing;

		[Header("MassScale")]
		public float			massScale;
		public float			connectedMassScale;

		[Header("Break Forces")]
		public float			breakForce;
		public float			breakTorque;

		public HingeJointData(HingeJoint inJoint)
		{
			anchor = inJoint.anchor;
			connectedBody = inJoint.connectedBody;
			connectedAnchor = inJoint.connectedAnchor;

			axis = inJoint.axis;

			motor = inJoint.motor;
			limits = inJoint.limits;
			spring = inJoint.spring;

			useMotor = inJoint.useMotor;
			useLimits = inJoint.useLimits;
			useSpring = inJoint.useSpring;

			enableCollisions = inJoint.enableCollision;
			enablePreprocessing = inJoint.enablePreprocessing;

			massScale = inJoint.massScale;
			connectedMassScale = inJoint.connectedMassScale;

			breakForce = inJoint.breakForce;
			breakTorque = inJoint.breakTorque;
		}

		public void Apply(HingeJoint inJoint)
		{
			inJoint.autoConfigureConnectedAnchor = false;
			inJoint.connectedBody = null;

			inJoint.anchor = anchor;
			inJoint.connectedBody = connectedBody;
			inJoint.connectedAnchor = connectedAnchor;

			inJoint.axis = axis;

			// The motor, limits and spring values are written before their enable flags. The flags
			// therefore switch on settings that are already final.
			inJoint.motor = motor;
			inJoint.limits = limits;
			inJoint.spring = spring;

			inJoint.useMotor = useMotor;
			inJoint.useLimits = useLimits;
			inJoint.useSpring = useSpring;

			inJoint.enableCollision = enableCollisions;
			inJoint.enablePreprocessing = enablePreprocessing;

			inJoint.massScale = massScale;
			inJoint.connectedMassScale = connectedMassScale;

			inJoint.breakForce = breakForce;
			inJoint.breakTorque = breakTorque;
		}
	}

	/// <summary>
	/// Saved state for a microcontroller part. It serves as its own configurable-property
	/// container, and the name is the only property it exposes.
	/// </summary>
	[Serializable]
	public class MicrocontrollerData : IPartData, IRuntimeData, IEquatable<IPartData>, ISerializedObject, ISerializedVersion, IConfigurableData
	{
		/// <summary>
		/// For data at version 6 or later this is read directly from "id". For older data it is
		/// derived from the "prefab" path in Serialize.
		/// </summary>
		private int m_HashId;
		private Vector3 m_LocalPosition;
		private Quaternion m_LocalRotation;
		private Vector3Int m_Size;
		/// <summary>
		/// Starts as an empty StringProperty, so name is never null, even on an instance that was
		/// never deserialized.
		/// </summary>
		private StringProperty m_Name = new StringProperty(string.Empty);

		#region IPartData

		public int hashId {
			get { return m_HashId; }
			set { m_HashId = value; }
		}

		public Vector3 position { 
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion rotation {
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		/// <summary>
		/// Not written by Serialize or copied by CopyFrom. It lives only in memory and takes part
		/// only in Equals.
		/// </summary>
		public Vector3Int resizerSize {
			get { return m_Size; }
			set { m_Size = value; }
		}
		
		#endregion // IPartData

		public StringProperty name { get { return m_Name; } }
		
		public uint runtimeId { get; }

		public RobotData robot { get; set; }

		#region IConfigurableContainerData

		/// <summary>
		/// Returns this object, which makes GetProperty and CopyFrom below the part's configuration
		/// interface.
		/// </summary>
		IConfigurableData IPartData.properties { get { return this; } }
		/// <summary>
		/// This part exposes no controllable data, so callers must handle null.
		/// </summary>
		IControllableData IPartData.controllable { get { return null; } }
		
		/// <summary>
		/// The theme, texture, material override and mass variant are fixed defaults. They are not
		/// stored per instance and not serialized.
		/// </summary>
		public string ThemeId { get { return MaterialDatabase.DefaultPaintThemeGUID; } }
		public Guid TextureMaterialId { get { return Guid.Empty; } }
		/// <summary>
		/// Builds a new object on every read, so changes made to the returned value are not kept.
		/// </summary>
		public LorbetorMaterialOverrideData MaterialOverrideData { get { return new LorbetorMaterialOverrideData(); } }
		public MassVariantTag massVariantTag { get { return MassVariantTag.Unset; } }
		
		#endregion // IConfigurableContainerData

		#region ISerializedData

		/// <summary>
		/// Written as the object version. Serialize compares the stream's ObjectVersion against 6
		/// to choose how the id is read.
		/// </summary>
		public ushort Version { get { return 6; } }
		
		public void Serialize(Serializer ioSerializer)
		{
			// Data at version 6 or later stores the hash itself. Older data stores a "prefab" path
			// string, which is hashed here so both formats end up in m_HashId.
			if (ioSerializer.ObjectVersion >= 6)
				ioSerializer.Serialize("id", ref m_HashId);
			else
			{
				string path = null;
				ioSerializer.Serialize("prefab", ref path);
				// Animator.StringToHash is deterministic, so the same path always gives the same
				// id for older data.
				m_HashId = Animator.StringToHash(path);
			}
			SerializedVector3.Upgrade(ioSerializer, 2, "pos", ref m_LocalPosition);
			SerializedQuaternion.Upgrade(ioSerializer, 2, "rot", ref m_LocalRotation);
			
			Bounds bounds = default(Bounds);
			SerializedBounds.Upgrade(ioSerializer, 2, "bounds", ref bounds);
			
			// The name is serialized last, after the pose entries, matching the order the keys are
			// read and written.
			ioSerializer.StringProperty("name", m_Name);
		}

		/// <summary>
		/// Copies the id and pose but not resizerSize. A null inData throws at the first field
		/// access.
		/// </summary>
		public void CopyFrom(MicrocontrollerData inData)
		{
			m_HashId = inData.m_HashId;
			m_LocalPosition = inData.m_LocalPosition;
			m_LocalRotation = inData.m_LocalRotation;
			// An empty or null source name leaves the current name unchanged. For example, copying
			// from a fresh instance keeps this instance's name.
			if (!string.IsNullOrEmpty(inData.m_Name.Value))
				name.Value = inData.name.Value;
		}

		/// <summary>
		/// Casts inOther to IRuntimeData, so a null argument or an IPartData that lacks that
		/// interface throws instead of returning false. Position and rotation use Unity's ==
		/// operators, which compare approximately. The name is not compared.
		/// </summary>
		bool IEquatable<IPartData>.Equals(IPartData inOther)
		{
			return runtimeId == ((IRuntimeData) inOther).runtimeId
				&& hashId == inOther.hashId
				&& position == inOther.position
				&& rotation == inOther.rotation
				&& resizerSize == inOther.resizerSize;
		}

		#endregion // ISerializedData
		
		#region IConfigurableData

		/// <summary>
		/// Only the exact, case-sensitive key "name" returns a property. Any other key returns
		/// null.
		/// </summary>
		IProperty IConfigurableData.GetProperty(string inKey)
		{
			if (inKey == "name")
				return m_Name;
			return null;
		}

		/// <summary>
		/// Casts to MicrocontrollerData, so passing any other IConfigurableData throws
		/// InvalidCastException before anything is copied.
		/// </summary>
		void IConfigurableData.CopyFrom(IConfigurableData inData)
		{
			CopyFrom((MicrocontrollerData) inData);
		}

		#endregion // IConfigurableData
	}
}
