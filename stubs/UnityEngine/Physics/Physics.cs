// Stand-in of Unity's Physics queries and contact data for running Lorbetor off the engine: there is no simulation; rays hit the colliders in the loaded scenes (a box collider's oriented box, a mesh collider's triangles, other shapes' world bounds), overlaps meet their world bounds; trigger and collision messages are sent on the fixed step when bounds start, keep or stop meeting (collisions carry the bodies' velocities or moves); settings are kept.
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
		/// <summary>
		/// Unity's RaycastHit.transform gives the hit Rigidbody's transform when the collider has
		/// one; this stub always gives the collider's own transform, which differs for a collider
		/// on a child of the body.
		/// </summary>
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
	}

	/// <summary>
	/// Unlike Unity's ContactPoint, this one offers no otherCollider and no impulse; point, normal,
	/// thisCollider and separation are all it carries.
	/// </summary>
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

	/// <summary>What a collision message carries: the other side's collider, the velocities, the impulse and the contacts.</summary>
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
		/// <summary>
		/// Unity's Collision.transform and gameObject give the other side's Rigidbody object when
		/// it has one, and the collider's only otherwise; here both always follow the collider, so
		/// a collider on a child of the body reports the child.
		/// </summary>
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

		/// <summary>The project's layer collision matrix: colliders on two layers that ignore each other send no trigger or collision messages.</summary>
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
		static private HashSet<Object> s_MadeLive = new HashSet<Object>();
		static private HashSet<Object> s_MadeDynamic = new HashSet<Object>();
		static private Dictionary<Rigidbody, Vector3> s_Positions = new Dictionary<Rigidbody, Vector3>();

		/// <summary>Two colliders that meet, with the bodies they belonged to then (a collider moved to another body is a new shape to PhysX), and whether they collide (neither is a trigger).</summary>
		private struct Contact : System.IEquatable<Contact>
		{
			public Collider a, b;
			public Rigidbody bodyA, bodyB;
			public bool collides;

			public bool Equals(Contact other) { return a == other.a && b == other.b && bodyA == other.bodyA && bodyB == other.bodyB && collides == other.collides; }
			public override int GetHashCode() { return a.GetHashCode() ^ b.GetHashCode(); }
			public bool Lasts { get { return a && b && a.enabled && b.enabled && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy && a.attachedRigidbody == bodyA && b.attachedRigidbody == bodyB && Detects(bodyA) && Detects(bodyB); } }
			public bool MadeLiveIn(HashSet<Object> inMadeLive) { return inMadeLive.Contains(a) || inMadeLive.Contains(b) || (bodyA && inMadeLive.Contains(bodyA)) || (bodyB && inMadeLive.Contains(bodyB)); }
		}

		/// <summary>A collider enabled or activated, or a body made dynamic or whose detectCollisions is turned on: its pairs that meet at the next fixed step start then, even those that met before.</summary>
		static internal void MadeLive(Object inColliderOrBody) { s_MadeLive.Add(inColliderOrBody); }

		/// <summary>A body made dynamic: PhysX filters its pairs again, so those that met before are lost (exit) and found (enter) at the next fixed step.</summary>
		static internal void MadeDynamic(Rigidbody inBody) { MadeLive(inBody); s_MadeDynamic.Add(inBody); }

		static private bool Detects(Rigidbody inBody) { return !inBody || inBody.detectCollisions; }

		/// <summary>
		/// The contact messages of a fixed step, to both sides of each pair of enabled colliders whose world bounds start, keep or stop meeting,
		/// on bodies that detect collisions, a Rigidbody on one side (not the same one), on layers that the layer matrix lets meet:
		/// OnTriggerEnter, OnTriggerStay and OnTriggerExit where one is a trigger; OnCollisionEnter, OnCollisionStay and OnCollisionExit
		/// where neither is and one's body is not kinematic, unless a joint between the two bodies leaves its collision off.
		/// As in Unity, a collider disabled, destroyed or moved to another body while inside sends no exit.
		/// </summary>
		static internal void StepTriggers()
		{
			HashSet<Object> madeLive = s_MadeLive, madeDynamic = s_MadeDynamic;
			s_MadeLive = new HashSet<Object>();
			s_MadeDynamic = new HashSet<Object>();
			List<Collider> colliders = new List<Collider>();
			foreach (Collider collider in Queried(AllLayers, QueryTriggerInteraction.Collide))
				if (Detects(collider.attachedRigidbody))
					colliders.Add(collider);
			Bounds[] bounds = colliders.ConvertAll((c) => c.bounds).ToArray();
			Rigidbody[] bodies = colliders.ConvertAll((c) => c.attachedRigidbody).ToArray();
			HashSet<Contact> touching = new HashSet<Contact>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					bool collides = !a.isTrigger && !b.isTrigger;
					if (bodies[i] == bodies[j] || (collides && !Moves(bodies[i]) && !Moves(bodies[j])) || !Overlap(bounds[i], bounds[j])
						|| s_Ignored.Contains(PairOf(a, b)) || LayersIgnored(a, b) || (collides && Jointed(bodies[i], bodies[j])))
						continue;
					bool first = a.GetInstanceID() < b.GetInstanceID();
					touching.Add(first ? new Contact() { a = a, b = b, bodyA = bodies[i], bodyB = bodies[j], collides = collides }
						: new Contact() { a = b, b = a, bodyA = bodies[j], bodyB = bodies[i], collides = collides });
				}
			}
			foreach (Contact pair in touching)
			{
				bool was = s_Touching.Contains(pair);
				if (was && pair.MadeLiveIn(madeDynamic))
					Send(pair, "Exit");
				Send(pair, was && !pair.MadeLiveIn(madeLive) ? "Stay" : "Enter");
			}
			foreach (Contact pair in s_Touching)
				if (!touching.Contains(pair) && pair.Lasts)
					Send(pair, "Exit");
			s_Touching = touching;
			s_Positions = new Dictionary<Rigidbody, Vector3>();
			foreach (Rigidbody body in bodies)
				if (body)
					s_Positions[body] = body.position;
		}

		static private bool Moves(Rigidbody inBody) { return inBody && !inBody.isKinematic; }

		/// <summary>Whether a joint joins the two bodies with its collision left off.</summary>
		static private bool Jointed(Rigidbody inA, Rigidbody inB)
		{
			foreach (Rigidbody body in new[] { inA, inB })
				if (body)
					foreach (Joint joint in body.GetComponents<Joint>())
						if (!joint.enableCollision && joint.connectedBody == (body == inA ? inB : inA))
							return true;
			return false;
		}

		/// <summary>Whether two world bounds overlap: shapes that only touch (within 1e-4, as a ray on a surface is not inside) do not.</summary>
		static private bool Overlap(Bounds a, Bounds b)
		{
			for (int i = 0; i < 3; i++)
				if (a.min[i] >= b.max[i] - 1e-4f || b.min[i] >= a.max[i] - 1e-4f)
					return false;
			return true;
		}

		/// <summary>The message to each collider's object and its Rigidbody's, with the other collider (or the collision with it); disabled behaviours get it too.</summary>
		static private void Send(Contact inPair, string inPhase)
		{
			if (!inPair.collides)
			{
				StandIn.RaiseOnAll(inPair.a, "OnTrigger" + inPhase, inPair.b);
				StandIn.RaiseOnAll(inPair.b, "OnTrigger" + inPhase, inPair.a);
				return;
			}
			bool exit = inPhase == "Exit";
			StandIn.RaiseOnAll(inPair.a, "OnCollision" + inPhase, CollisionWith(inPair.a, inPair.bodyA, inPair.b, inPair.bodyB, exit));
			StandIn.RaiseOnAll(inPair.b, "OnCollision" + inPhase, CollisionWith(inPair.b, inPair.bodyB, inPair.a, inPair.bodyA, exit));
		}

		/// <summary>
		/// The collision as one side meets it: the other side's velocity less its own (a body's move since the last fixed step where
		/// the game moved it, else its velocity), the impulse that stops that velocity between the two masses (a kinematic or static side's
		/// is endless), and one contact at the middle of the bounds' overlap, its normal towards this side along the axis of least overlap.
		/// </summary>
		static private Collision CollisionWith(Collider inThis, Rigidbody inThisBody, Collider inOther, Rigidbody inOtherBody, bool inExit)
		{
			Vector3 relative = VelocityOf(inOtherBody) - VelocityOf(inThisBody);
			// Unity reports the impulse its solver applied; here it is the relative velocity times
			// the pair's reduced mass: two dynamic 2 kg bodies give inverseMass 1/2 + 1/2 = 1, so
			// closing at 4 m/s gives an impulse of 4.
			float inverseMass = (Moves(inThisBody) ? 1f / inThisBody.mass : 0f) + (Moves(inOtherBody) ? 1f / inOtherBody.mass : 0f);
			Vector3 impulse = inverseMass > 0 ? relative / inverseMass : Vector3.zero;
			if (inExit)
				return new Collision(inOther, relative, Vector3.zero);

			Bounds mine = inThis.bounds, theirs = inOther.bounds;
			Vector3 min = Vector3.Max(mine.min, theirs.min), max = Vector3.Min(mine.max, theirs.max);
			int axis = 0;
			for (int i = 1; i < 3; i++)
				if (max[i] - min[i] < max[axis] - min[axis])
					axis = i;
			Vector3 normal = Vector3.zero;
			normal[axis] = mine.center[axis] >= theirs.center[axis] ? 1f : -1f;
			// Separation is minus the bounds' overlap on the chosen axis, not a gap between real
			// surfaces as in Unity: this side spanning y 0 to 1 and the other 0.7 to 2, with y the
			// thinnest overlap, gives separation -0.3 and, this centre being lower, normal
			// (0,-1,0).
			ContactPoint contact = new ContactPoint() { m_Point = (min + max) * 0.5f, m_Normal = normal, m_This = inThis, m_Separation = min[axis] - max[axis] };
			return new Collision(inOther, relative, impulse, contact);
		}

		/// <summary>A body's velocity: its move since the last fixed step where the game moved it, else the velocity set on it; none for a static collider.</summary>
		static private Vector3 VelocityOf(Rigidbody inBody)
		{
			if (!inBody)
				return Vector3.zero;
			Vector3 last;
			if (s_Positions.TryGetValue(inBody, out last) && last != inBody.position)
				return (inBody.position - last) / Time.fixedDeltaTime;
			return inBody.isKinematic ? Vector3.zero : inBody.velocity;
		}

		static internal void ForgetTriggers()
		{
			s_Touching.Clear();
			s_MadeLive.Clear();
			s_MadeDynamic.Clear();
			s_Positions.Clear();
		}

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
				// UseGlobal counts as Collide here, so triggers are hit; Unity instead follows
				// Physics.queriesHitTriggers, which is true by default but can be turned off.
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
