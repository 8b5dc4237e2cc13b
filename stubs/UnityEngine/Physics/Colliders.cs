// Stand-in of Unity's colliders for running Lorbetor off the engine: shapes and flags kept, world bounds computed from the shape and the transform; nothing collides.
using System;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public class Collider : Component
	{
		private bool m_Enabled = true;
		private PhysicMaterial m_Material;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get; set; }
		public float contactOffset { get; set; } = 0.01f;

		public Rigidbody attachedRigidbody { get { return m_GameObject != null ? GetComponentInParent<Rigidbody>(true) : null; } }

		public PhysicMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; } }

		/// <summary>Like Unity, reading material makes the collider's own copy of the shared one.</summary>
		public PhysicMaterial material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new PhysicMaterial("Default (Instance)");
				}
				else if (!m_Material.name.EndsWith(" (Instance)", StringComparison.Ordinal))
				{
					PhysicMaterial copy = Instantiate(m_Material);
					copy.name = m_Material.name + " (Instance)";
					m_Material = copy;
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		/// <summary>World-space axis-aligned box around the shape; empty when disabled or inactive.</summary>
		public Bounds bounds
		{
			get
			{
				if (!m_Enabled || m_GameObject == null || !m_GameObject.activeInHierarchy)
					return new Bounds(Vector3.zero, Vector3.zero);
				Bounds local = LocalBounds();
				return TransformBounds(transform.localToWorldMatrix, local);
			}
		}

		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		static internal Bounds TransformBounds(Matrix4x4 inMatrix, Bounds inBounds)
		{
			Vector3 center = inMatrix.MultiplyPoint3x4(inBounds.center);
			Vector3 ext = inBounds.extents;
			Vector3 worldExt = new Vector3(
				Math.Abs(inMatrix.m00) * ext.x + Math.Abs(inMatrix.m01) * ext.y + Math.Abs(inMatrix.m02) * ext.z,
				Math.Abs(inMatrix.m10) * ext.x + Math.Abs(inMatrix.m11) * ext.y + Math.Abs(inMatrix.m12) * ext.z,
				Math.Abs(inMatrix.m20) * ext.x + Math.Abs(inMatrix.m21) * ext.y + Math.Abs(inMatrix.m22) * ext.z);
			return new Bounds(center, worldExt * 2f);
		}

		public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		/// <summary>Casts against this collider's world bounds.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!m_Enabled)
				return false;
			float dist;
			Bounds b = bounds;
			if (!b.IntersectRay(ray, out dist) || dist > maxDistance)
				return false;
			hitInfo = new RaycastHit(this, ray.GetPoint(dist), -ray.direction, dist);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>Axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
		public int direction { get; set; } = 1;

		internal override Bounds LocalBounds()
		{
			Vector3 size = Vector3.one * radius * 2f;
			size[direction] = Math.Max(height, radius * 2f);
			return new Bounds(center, size);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds(); }
	}
}
