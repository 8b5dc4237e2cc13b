// Stand-in of Unity's Rigidbody for running Lorbetor off the engine: no simulation; the body keeps what is set on it, and its pose is its transform's.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public class Rigidbody : Component
	{
		private float m_Mass = 1f;
		private Vector3 m_CenterOfMass;
		private Vector3 m_InertiaTensor = Vector3.one;
		private bool m_Sleeping;
		private bool m_DetectCollisions = true;
		private bool m_IsKinematic;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float mass { get { return m_Mass; } set { m_Mass = Math.Max(value, 1e-7f); } }
		public bool useGravity { get; set; } = true;
		/// <summary>A body made dynamic again starts its contacts over at the next fixed step (PhysX filters the pairs of an actor whose kinematic flag turns off again: those that met are lost, then found).</summary>
		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set
			{
				if (!value && m_IsKinematic)
					Physics.MadeDynamic(this);
				m_IsKinematic = value;
			}
		}
		/// <summary>A body that detects no collisions has no contacts; turned on again, its colliders start their contacts over at the next fixed step.</summary>
		public bool detectCollisions
		{
			get { return m_DetectCollisions; }
			set
			{
				if (value && !m_DetectCollisions)
					Physics.MadeLive(this);
				m_DetectCollisions = value;
			}
		}
		public float maxAngularVelocity { get; set; } = 7f;
		public int solverIterations { get; set; } = 6;
		public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
		public Vector3 inertiaTensor { get { return m_InertiaTensor; } set { m_InertiaTensor = value; } }

		public Vector3 centerOfMass { get { return m_CenterOfMass; } set { m_CenterOfMass = value; } }

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(m_CenterOfMass); } }

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// The transform moves at once here; in Unity, MovePosition and MoveRotation take effect
		/// during the next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		/// <summary>
		/// A body sleeps here only after Sleep() and wakes on WakeUp() or an added force or torque;
		/// Unity also puts bodies at rest to sleep by itself.
		/// </summary>
		public bool IsSleeping() { return m_Sleeping; }
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			// Velocity changes at once here; in Unity an added force acts in the next physics
			// step, so velocity read right after the call is still the old one.
			velocity += VelocityChange(force, mode);
			m_Sleeping = false;
		}
		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
		public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 force) { AddForce(transform.TransformDirection(force), ForceMode.Force); }
		public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }

		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic)
				return;
			angularVelocity += VelocityChange(torque, mode);
			m_Sleeping = false;
		}
		public void AddRelativeTorque(Vector3 torque) { AddTorque(transform.TransformDirection(torque), ForceMode.Force); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }

		public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// The velocity that a force applied over one fixed step gives, by mode.
		private Vector3 VelocityChange(Vector3 inForce, ForceMode inMode)
		{
			switch (inMode)
			{
				case ForceMode.Force: return inForce / m_Mass * Time.fixedDeltaTime;
				case ForceMode.Acceleration: return inForce * Time.fixedDeltaTime;
				case ForceMode.Impulse: return inForce / m_Mass;
				default: return inForce;
			}
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint)
		{
			return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Collider[] colliders = GetComponentsInChildren<Collider>();
			if (colliders.Length == 0)
				return transform.position;
			Bounds b = colliders[0].bounds;
			for (int i = 1; i < colliders.Length; i++)
				b.Encapsulate(colliders[i].bounds);
			return b.ClosestPoint(position);
		}
	}
}
