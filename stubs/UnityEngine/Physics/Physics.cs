// Stand-in of Unity's Physics queries and contact data for running Lorbetor off the engine: there is no simulation; rays hit the colliders in the loaded scenes (their world bounds, a mesh collider's triangles), other queries hit nothing; settings are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		private Collider m_Collider;
		private Vector3 m_Point;
		private Vector3 m_Normal;
		private float m_Distance;
		private int m_FaceID;
		private Vector2 m_UV;

		internal RaycastHit(Collider inCollider, Vector3 inPoint, Vector3 inNormal, float inDistance)
			: this(inCollider, inPoint, inNormal, inDistance, -1, Vector2.zero) { }

		internal RaycastHit(Collider inCollider, Vector3 inPoint, Vector3 inNormal, float inDistance, int inFaceID, Vector2 inUV)
		{
			m_Collider = inCollider;
			m_Point = inPoint;
			m_Normal = inNormal;
			m_Distance = inDistance;
			m_FaceID = inFaceID;
			m_UV = inUV;
		}

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		/// <summary>The triangle hit on a mesh collider; -1 for hits on other shapes.</summary>
		public int triangleIndex { get { return m_FaceID; } }
		public Vector2 textureCoord { get { return m_UV; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_This;
		internal float m_Separation;

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider thisCollider { get { return m_This; } }
		public float separation { get { return m_Separation; } }
	}

	/// <summary>What a collision message carries; made by whoever raises the message.</summary>
	public class Collision
	{
		private readonly Collider m_Collider;
		private readonly ContactPoint[] m_Contacts;

		public Collision(Collider inCollider, Vector3 inRelativeVelocity, Vector3 inImpulse, params ContactPoint[] inContacts)
		{
			m_Collider = inCollider;
			relativeVelocity = inRelativeVelocity;
			impulse = inImpulse;
			m_Contacts = inContacts ?? new ContactPoint[0];
		}

		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
		public Vector3 relativeVelocity { get; private set; }
		public Vector3 impulse { get; private set; }
		public ContactPoint[] contacts { get { return m_Contacts; } }
		public int contactCount { get { return m_Contacts.Length; } }
		public ContactPoint GetContact(int index) { return m_Contacts[index]; }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		static private readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool autoSyncTransforms { get; set; }
		public static int defaultSolverIterations { get; set; } = 6;

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null)
				return;
			var key = PairOf(collider1, collider2);
			if (ignore)
				s_Ignored.Add(key);
			else
				s_Ignored.Remove(key);
		}

		static private (int, int) PairOf(Collider a, Collider b)
		{
			int ia = a.GetInstanceID(), ib = b.GetInstanceID();
			return ia < ib ? (ia, ib) : (ib, ia);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}
		/// <summary>The nearest enabled collider on the layers whose world bounds the ray enters; like PhysX, a ray does not hit a shape it starts in.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			Ray ray = new Ray(origin, direction);
			foreach (Object obj in StandIn.FindAll(typeof(Collider), false))
			{
				Collider collider = (Collider) obj;
				if ((layerMask & (1 << collider.gameObject.layer)) == 0 || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
					continue;
				if (collider.bounds.Contains(origin))
					continue;
				RaycastHit hit;
				if (collider.Raycast(ray, out hit, found ? hitInfo.distance : maxDistance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		/// <summary>Every enabled collider on the layers that the ray hits (in no order, as many as the array holds), as Raycast finds them.</summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int count = 0;
			foreach (Object obj in StandIn.FindAll(typeof(Collider), false))
			{
				if (count >= results.Length)
					break;
				Collider collider = (Collider) obj;
				if ((layerMask & (1 << collider.gameObject.layer)) == 0 || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
					continue;
				if (collider.bounds.Contains(ray.origin))
					continue;
				RaycastHit hit;
				if (collider.Raycast(ray, out hit, maxDistance))
					results[count++] = hit;
			}
			return count;
		}
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default(Quaternion), int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}
	}
}
