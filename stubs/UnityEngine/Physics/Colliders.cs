// Stand-in of Unity's colliders for running Lorbetor off the engine: shapes and flags kept, world bounds computed from the shape and the transform; a ray meets a box collider as its oriented box; a collider enabled or activated starts its contacts over.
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
		private bool m_Active;
		private PhysicMaterial m_Material;

		/// <summary>A collider enabled again starts its contacts over at the next fixed step.</summary>
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (value && !m_Enabled)
					Physics.MadeLive(this);
				m_Enabled = value;
			}
		}

		/// <summary>A collider whose object is activated starts its contacts over at the next fixed step.</summary>
		internal override void RefreshState()
		{
			bool active = m_GameObject != null && m_GameObject.activeInHierarchy;
			if (active && !m_Active)
				Physics.MadeLive(this);
			m_Active = active;
		}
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

		/// <summary>Casts against this collider's shape: its world bounds, a mesh collider's triangles.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!m_Enabled)
				return false;
			return RaycastShape(ray, out hitInfo, maxDistance);
		}

		internal virtual bool RaycastShape(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			float dist;
			Bounds b = bounds;
			if (!b.IntersectRay(ray, out dist) || dist > maxDistance)
				return false;
			// In this stub the normal faces back along the ray; Unity gives the normal of the
			// surface that was hit.
			hitInfo = new RaycastHit(this, ray.GetPoint(dist), -ray.direction, dist);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds() { return new Bounds(center, size); }

		/// <summary>Casts against the oriented box: the ray taken into the collider's local space, met there with center and size.</summary>
		internal override bool RaycastShape(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
				return false;
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Ray local = new Ray(toLocal.MultiplyPoint3x4(ray.origin), toLocal.MultiplyVector(ray.direction));
			float localDist;
			if (!LocalBounds().IntersectRay(local, out localDist))
				return false;
			Vector3 point = transform.localToWorldMatrix.MultiplyPoint3x4(local.GetPoint(localDist));
			float dist = Vector3.Distance(ray.origin, point);
			if (dist > maxDistance)
				return false;
			// The normal faces back along the ray here too, not along the box face; in Unity it is
			// the face normal.
			hitInfo = new RaycastHit(this, point, -ray.direction, dist);
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		/// <summary>
		/// The local cube is rotated and then boxed again, so a rotated sphere gets larger world
		/// bounds here than in Unity, whose bounds fit the sphere. Rays also meet these bounds and
		/// not the sphere.
		/// </summary>
		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>Axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
		public int direction { get; set; } = 1;

		/// <summary>
		/// Rays meet this box and not the rounded capsule, so they can hit near the corners where
		/// Unity would miss.
		/// </summary>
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

		/// <summary>The nearest triangle of the mesh the ray meets, with its index and the texture coordinate there; the bounds when the mesh has no triangles.</summary>
		internal override bool RaycastShape(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			// convex is ignored in this stub and rays always meet the triangles; in Unity, a
			// convex collider is met as its hull.
			int[] triangles = sharedMesh != null ? sharedMesh.triangles : new int[0];
			if (triangles.Length == 0)
				return base.RaycastShape(ray, out hitInfo, maxDistance);

			hitInfo = default(RaycastHit);
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
				return false;
			float dist;
			int triangle;
			Vector2 coord;
			Vector3 normal;
			if (!RaycastTriangles(sharedMesh, transform.localToWorldMatrix, ray, maxDistance, out dist, out triangle, out coord, out normal))
				return false;
			hitInfo = new RaycastHit(this, ray.GetPoint(dist), normal, dist, triangle, coord);
			return true;
		}

		/// <summary>The nearest triangle of the mesh, placed in the world by the matrix, that the ray meets within the distance: its index, the texture coordinate there and its normal against the ray.</summary>
		static internal bool RaycastTriangles(Mesh inMesh, Matrix4x4 toWorld, Ray ray, float maxDistance, out float outDistance, out int outTriangle, out Vector2 outCoord, out Vector3 outNormal)
		{
			int[] triangles = inMesh.triangles;
			Vector3[] vertices = inMesh.vertices;
			Vector2[] uv = inMesh.uv;
			bool found = false;
			outDistance = 0;
			outTriangle = -1;
			outCoord = Vector2.zero;
			outNormal = Vector3.zero;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 a = toWorld.MultiplyPoint3x4(vertices[triangles[i]]);
				Vector3 b = toWorld.MultiplyPoint3x4(vertices[triangles[i + 1]]);
				Vector3 c = toWorld.MultiplyPoint3x4(vertices[triangles[i + 2]]);
				Vector3 ab = b - a, ac = c - a;
				Vector3 p = Vector3.Cross(ray.direction, ac);
				float det = Vector3.Dot(ab, p);
				// Only parallel rays are skipped, so triangles are hit from either side; in Unity,
				// mesh colliders ignore back faces by default.
				if (Math.Abs(det) < 1e-9f)
					continue;
				Vector3 ao = ray.origin - a;
				float u = Vector3.Dot(ao, p) / det;
				if (u < 0 || u > 1)
					continue;
				Vector3 q = Vector3.Cross(ao, ab);
				float v = Vector3.Dot(ray.direction, q) / det;
				if (v < 0 || u + v > 1)
					continue;
				float dist = Vector3.Dot(ac, q) / det;
				if (dist < 0 || dist > maxDistance || (found && dist >= outDistance))
					continue;
				outCoord = uv.Length == vertices.Length ? uv[triangles[i]] * (1 - u - v) + uv[triangles[i + 1]] * u + uv[triangles[i + 2]] * v : Vector2.zero;
				outNormal = Vector3.Cross(ab, ac).normalized;
				if (Vector3.Dot(outNormal, ray.direction) > 0)
					outNormal = -outNormal;
				outDistance = dist;
				outTriangle = i / 3;
				found = true;
			}
			return found;
		}
	}
}
