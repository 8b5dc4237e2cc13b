// Stand-in of Unity's Physics queries and contact data for running Lorbetor off the engine: there is no simulation; rays hit the colliders in the loaded scenes (a box collider's oriented box, a mesh collider's triangles, other shapes' world bounds), overlaps meet their world bounds; trigger messages are sent on the fixed step when bounds start, keep or stop meeting a trigger's; settings are kept.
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
		static private readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();

		/// <summary>The project's layer collision matrix: colliders on two layers that ignore each other send no trigger messages.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			var key = layer1 < layer2 ? (layer1, layer2) : (layer2, layer1);
			if (ignore)
				s_IgnoredLayers.Add(key);
			else
				s_IgnoredLayers.Remove(key);
		}

		static private bool LayersIgnored(Collider a, Collider b)
		{
			int la = a.gameObject.layer, lb = b.gameObject.layer;
			return s_IgnoredLayers.Contains(la < lb ? (la, lb) : (lb, la));
		}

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

		static private HashSet<Contact> s_Touching = new HashSet<Contact>();

		/// <summary>Two colliders that meet, with the bodies they belonged to then (a collider moved to another body is a new shape to PhysX).</summary>
		private struct Contact : System.IEquatable<Contact>
		{
			public Collider a, b;
			public Rigidbody bodyA, bodyB;

			public bool Equals(Contact other) { return a == other.a && b == other.b && bodyA == other.bodyA && bodyB == other.bodyB; }
			public override int GetHashCode() { return a.GetHashCode() ^ b.GetHashCode(); }
			public bool Lasts { get { return a && b && a.enabled && b.enabled && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy && a.attachedRigidbody == bodyA && b.attachedRigidbody == bodyB; } }
		}

		/// <summary>
		/// The trigger messages of a fixed step: OnTriggerEnter, OnTriggerStay and OnTriggerExit to both sides of each pair of enabled
		/// colliders, one a trigger, whose world bounds start, keep or stop meeting, with a Rigidbody on one side (not the same one), on layers that the layer matrix lets meet.
		/// As in Unity, a collider disabled, destroyed or moved to another body while inside sends no exit.
		/// </summary>
		static internal void StepTriggers()
		{
			List<Collider> colliders = new List<Collider>(Queried(AllLayers, QueryTriggerInteraction.Collide));
			HashSet<Contact> touching = new HashSet<Contact>();
			foreach (Collider trigger in colliders)
			{
				if (!trigger.isTrigger)
					continue;
				Bounds bounds = trigger.bounds;
				Rigidbody body = trigger.attachedRigidbody;
				foreach (Collider other in colliders)
				{
					Rigidbody otherBody = other.attachedRigidbody;
					if (other == trigger || body == otherBody || s_Ignored.Contains(PairOf(trigger, other)) || LayersIgnored(trigger, other) || !Overlap(bounds, other.bounds))
						continue;
					bool first = trigger.GetInstanceID() < other.GetInstanceID();
					touching.Add(first ? new Contact() { a = trigger, b = other, bodyA = body, bodyB = otherBody } : new Contact() { a = other, b = trigger, bodyA = otherBody, bodyB = body });
				}
			}
			foreach (Contact pair in touching)
				SendTrigger(pair, s_Touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (Contact pair in s_Touching)
				if (!touching.Contains(pair) && pair.Lasts)
					SendTrigger(pair, "OnTriggerExit");
			s_Touching = touching;
		}

		/// <summary>Whether two world bounds overlap: shapes that only touch (within 1e-4, as a ray on a surface is not inside) do not.</summary>
		static private bool Overlap(Bounds a, Bounds b)
		{
			for (int i = 0; i < 3; i++)
				if (a.min[i] >= b.max[i] - 1e-4f || b.min[i] >= a.max[i] - 1e-4f)
					return false;
			return true;
		}

		/// <summary>The message to each collider's object and its Rigidbody's, with the other collider; disabled behaviours get it too.</summary>
		static private void SendTrigger(Contact inPair, string inMessage)
		{
			StandIn.RaiseOnAll(inPair.a, inMessage, inPair.b);
			StandIn.RaiseOnAll(inPair.b, inMessage, inPair.a);
		}

		static internal void ForgetTriggers() { s_Touching.Clear(); }

		static private (int, int) PairOf(Collider a, Collider b)
		{
			int ia = a.GetInstanceID(), ib = b.GetInstanceID();
			return ia < ib ? (ia, ib) : (ib, ia);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hitInfo;
			return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}
		/// <summary>The nearest enabled collider on the layers whose world bounds the ray enters; like PhysX, a ray does not hit a shape it starts in.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			Ray ray = new Ray(origin, direction);
			foreach (Collider collider in Queried(layerMask, queryTriggerInteraction))
			{
				if (StartsIn(collider, origin))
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
			RaycastHit hitInfo;
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		/// <summary>Whether a ray from the point starts inside the collider's world bounds: a point on their surface (where a hand put on a hit stands) is not.</summary>
		static private bool StartsIn(Collider inCollider, Vector3 inOrigin)
		{
			Bounds bounds = inCollider.bounds;
			for (int i = 0; i < 3; i++)
				if (Mathf.Abs(inOrigin[i] - bounds.center[i]) >= bounds.extents[i] - 1e-4f)
					return false;
			return true;
		}

		/// <summary>The enabled colliders of the loaded scenes on the layers, less the triggers when the query ignores them.</summary>
		static private IEnumerable<Collider> Queried(int inLayerMask, QueryTriggerInteraction inTriggers)
		{
			foreach (Object obj in StandIn.FindAll(typeof(Collider), false))
			{
				Collider collider = (Collider) obj;
				if (collider.enabled && (inLayerMask & (1 << collider.gameObject.layer)) != 0 && !(collider.isTrigger && inTriggers == QueryTriggerInteraction.Ignore))
					yield return collider;
			}
		}

		/// <summary>Every enabled collider on the layers that the ray hits (in no order, as many as the array holds), as Raycast finds them.</summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int count = 0;
			foreach (Collider collider in Queried(layerMask, queryTriggerInteraction))
			{
				if (count >= results.Length)
					break;
				if (StartsIn(collider, ray.origin))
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

		/// <summary>The enabled colliders on the layers whose world bounds meet the oriented box (as many as the array holds).</summary>
		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default(Quaternion), int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3[] axes = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
			int count = 0;
			foreach (Collider collider in Queried(mask, queryTriggerInteraction))
				if (count < results.Length && BoxMeetsBounds(center, halfExtents, axes, collider.bounds))
					results[count++] = collider;
			return count;
		}
		/// <summary>The enabled colliders on the layers whose world bounds come within the radius of the position (as many as the array holds).</summary>
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int count = 0;
			foreach (Collider collider in Queried(layerMask, queryTriggerInteraction))
				if (count < results.Length && (collider.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
					results[count++] = collider;
			return count;
		}

		/// <summary>Separating axes between a box with the given axes and an axis-aligned one: they meet when no axis parts them.</summary>
		static private bool BoxMeetsBounds(Vector3 inCenter, Vector3 inHalfExtents, Vector3[] inAxes, Bounds inBounds)
		{
			Vector3[] world = { Vector3.right, Vector3.up, Vector3.forward };
			List<Vector3> tests = new List<Vector3>(world);
			tests.AddRange(inAxes);
			foreach (Vector3 a in inAxes)
				foreach (Vector3 w in world)
					tests.Add(Vector3.Cross(a, w));
			Vector3 between = inBounds.center - inCenter;
			foreach (Vector3 axis in tests)
			{
				if (axis.sqrMagnitude < 1e-8f)
					continue;
				float reach = 0;
				for (int i = 0; i < 3; i++)
					reach += Mathf.Abs(Vector3.Dot(inAxes[i], axis)) * inHalfExtents[i] + Mathf.Abs(axis[i]) * inBounds.extents[i];
				if (Mathf.Abs(Vector3.Dot(between, axis)) > reach)
					return false;
			}
			return true;
		}
	}
}
