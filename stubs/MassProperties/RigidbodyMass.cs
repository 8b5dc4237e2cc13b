// Replacement of the maker's MassProperties library, written from how Lorbetor calls it: a rigidbody's mass, centre of mass and inertia from its colliders' densities.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MassProperties
{
	/// <summary>
	/// A collider and the density of the material it is made of.
	/// </summary>
	[Serializable]
	public struct ColliderDensity
	{
		public Collider Collider;
		public float Density;
	}

	/// <summary>
	/// Sums its colliders' shapes, weighted by density, into the mass properties of the rigidbody beside it.
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class RigidbodyMass : MonoBehaviour
	{
		[NonSerialized] private readonly List<ColliderDensity> m_Densities = new List<ColliderDensity>();

		public void AddDensity(ColliderDensity inDensity, bool inbUpdate)
		{
			m_Densities.Add(inDensity);
			if (inbUpdate)
				UpdateMassProperties();
		}

		public void RemoveDensity(ColliderDensity inDensity, bool inbUpdate)
		{
			for (int i = 0; i < m_Densities.Count; i++)
			{
				if (m_Densities[i].Collider == inDensity.Collider)
				{
					m_Densities.RemoveAt(i);
					break;
				}
			}
			if (inbUpdate)
				UpdateMassProperties();
		}

		public void Clear(bool inbUpdate)
		{
			m_Densities.Clear();
			if (inbUpdate)
				UpdateMassProperties();
		}

		/// <summary>
		/// Sets the rigidbody's mass, centre of mass, inertia tensor and its rotation from the colliders held.
		/// </summary>
		public void UpdateMassProperties()
		{
			Rigidbody body = GetComponent<Rigidbody>();
			if (!body)
				return;

			Transform root = body.transform;
			Quaternion rootRotation = Quaternion.Inverse(root.rotation);
			List<Shape> shapes = new List<Shape>(m_Densities.Count);
			double totalMass = 0;
			Vector3 weighted = Vector3.zero;
			foreach (ColliderDensity density in m_Densities)
			{
				Shape shape;
				if (!density.Collider || density.Density <= 0 || !TryMeasure(density.Collider, root, rootRotation, out shape))
					continue;
				shape.Mass = density.Density * shape.Volume;
				shapes.Add(shape);
				totalMass += shape.Mass;
				weighted += shape.Center * (float) shape.Mass;
			}
			if (totalMass <= 0)
				return;

			Vector3 centerOfMass = weighted / (float) totalMass;
			double[,] inertia = new double[3, 3];
			foreach (Shape shape in shapes)
				AddInertia(inertia, shape, centerOfMass);

			Vector3 principal;
			Quaternion axes;
			Diagonalize(inertia, out principal, out axes);

			body.mass = (float) totalMass;
			body.centerOfMass = centerOfMass;
			body.inertiaTensor = principal;
			body.inertiaTensorRotation = axes;
		}

		#region Shapes

		/// <summary>
		/// A collider measured in the rigidbody's space: volume, centre, rotation and moments of inertia per unit mass about its own axes.
		/// </summary>
		private struct Shape
		{
			public double Volume;
			public double Mass;
			public Vector3 Center;
			public Quaternion Rotation;
			public Vector3 UnitInertia;
		}

		static private bool TryMeasure(Collider inCollider, Transform inRoot, Quaternion inRootRotation, out Shape outShape)
		{
			outShape = default(Shape);
			Transform t = inCollider.transform;
			Vector3 scale = Abs(t.lossyScale);
			Vector3 center;

			if (inCollider is BoxCollider)
			{
				BoxCollider box = (BoxCollider) inCollider;
				center = box.center;
				Vector3 size = Vector3.Scale(Abs(box.size), scale);
				SetBox(ref outShape, size);
			}
			else if (inCollider is SphereCollider)
			{
				SphereCollider sphere = (SphereCollider) inCollider;
				center = sphere.center;
				double r = Math.Abs(sphere.radius) * Math.Max(scale.x, Math.Max(scale.y, scale.z));
				outShape.Volume = 4.0 / 3.0 * Math.PI * r * r * r;
				float unit = (float) (0.4 * r * r);
				outShape.UnitInertia = new Vector3(unit, unit, unit);
			}
			else if (inCollider is CapsuleCollider)
			{
				CapsuleCollider capsule = (CapsuleCollider) inCollider;
				center = capsule.center;
				int axis = Mathf.Clamp(capsule.direction, 0, 2);
				float radialScale = axis == 0 ? Math.Max(scale.y, scale.z) : axis == 1 ? Math.Max(scale.x, scale.z) : Math.Max(scale.x, scale.y);
				double r = Math.Abs(capsule.radius) * radialScale;
				double h = Math.Max(Math.Abs(capsule.height) * scale[axis], 2 * r);
				double cylinder = h - 2 * r;
				outShape.Volume = Math.PI * r * r * cylinder + 4.0 / 3.0 * Math.PI * r * r * r;
				// treated as a solid cylinder of the full height for its moments
				float along = (float) (0.5 * r * r);
				float across = (float) ((3 * r * r + h * h) / 12.0);
				Vector3 unit = new Vector3(across, across, across);
				unit[axis] = along;
				outShape.UnitInertia = unit;
			}
			else if (inCollider is MeshCollider)
			{
				MeshCollider mesh = (MeshCollider) inCollider;
				if (mesh.sharedMesh == null)
					return false;
				// measured by the mesh's bounding box
				Bounds bounds = mesh.sharedMesh.bounds;
				center = bounds.center;
				SetBox(ref outShape, Vector3.Scale(bounds.size, scale));
			}
			else
			{
				return false;
			}

			if (outShape.Volume <= 0)
				return false;
			outShape.Center = inRoot.InverseTransformPoint(t.TransformPoint(center));
			outShape.Rotation = inRootRotation * t.rotation;
			return true;
		}

		static private void SetBox(ref Shape ioShape, Vector3 inSize)
		{
			double x2 = inSize.x * inSize.x, y2 = inSize.y * inSize.y, z2 = inSize.z * inSize.z;
			ioShape.Volume = (double) inSize.x * inSize.y * inSize.z;
			ioShape.UnitInertia = new Vector3((float) ((y2 + z2) / 12), (float) ((x2 + z2) / 12), (float) ((x2 + y2) / 12));
		}

		static private Vector3 Abs(Vector3 v)
		{
			return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		}

		#endregion // Shapes

		#region Inertia

		/// <summary>
		/// Adds a shape's inertia about the centre of mass: its own tensor turned into the body's axes, plus the parallel axis term.
		/// </summary>
		static private void AddInertia(double[,] ioInertia, Shape inShape, Vector3 inCenterOfMass)
		{
			Vector3[] axes = { inShape.Rotation * Vector3.right, inShape.Rotation * Vector3.up, inShape.Rotation * Vector3.forward };
			double[] moments = { inShape.UnitInertia.x * inShape.Mass, inShape.UnitInertia.y * inShape.Mass, inShape.UnitInertia.z * inShape.Mass };
			Vector3 d = inShape.Center - inCenterOfMass;
			double d2 = d.sqrMagnitude;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					double own = 0;
					for (int k = 0; k < 3; k++)
						own += axes[k][i] * moments[k] * axes[k][j];
					double offset = inShape.Mass * ((i == j ? d2 : 0) - d[i] * d[j]);
					ioInertia[i, j] += own + offset;
				}
			}
		}

		/// <summary>
		/// Finds the principal moments and axes of a symmetric tensor (cyclic Jacobi rotations).
		/// </summary>
		static private void Diagonalize(double[,] inTensor, out Vector3 outMoments, out Quaternion outAxes)
		{
			double[,] a = (double[,]) inTensor.Clone();
			double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

			for (int sweep = 0; sweep < 32; sweep++)
			{
				double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
				if (off < 1e-12 * (Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2]) + 1e-30))
					break;
				for (int p = 0; p < 2; p++)
				{
					for (int q = p + 1; q < 3; q++)
					{
						if (a[p, q] == 0)
							continue;
						double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
						double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
						if (theta == 0)
							t = 1;
						double c = 1 / Math.Sqrt(t * t + 1);
						double s = t * c;
						for (int k = 0; k < 3; k++)
						{
							double akp = a[k, p], akq = a[k, q];
							a[k, p] = c * akp - s * akq;
							a[k, q] = s * akp + c * akq;
						}
						for (int k = 0; k < 3; k++)
						{
							double apk = a[p, k], aqk = a[q, k];
							a[p, k] = c * apk - s * aqk;
							a[q, k] = s * apk + c * aqk;
						}
						for (int k = 0; k < 3; k++)
						{
							double vkp = v[k, p], vkq = v[k, q];
							v[k, p] = c * vkp - s * vkq;
							v[k, q] = s * vkp + c * vkq;
						}
					}
				}
			}

			// the columns of v are the principal axes; keep them right-handed as x = y cross z
			Vector3 y = new Vector3((float) v[0, 1], (float) v[1, 1], (float) v[2, 1]);
			Vector3 z = new Vector3((float) v[0, 2], (float) v[1, 2], (float) v[2, 2]);
			outMoments = new Vector3((float) a[0, 0], (float) a[1, 1], (float) a[2, 2]);
			outAxes = Quaternion.LookRotation(z, y);
		}

		#endregion // Inertia
	}
}
