/*
 * Decides whether an object touches the robot, either directly, by being held by a claw, or
 * through a chain of objects that carry this same component. Listeners added to the configured
 * colliders' objects report enter, exit and cancel events. These are counted per collider in
 * pooled trackers, alongside robot and neighbor totals. Each fixed step clears the neighbor flags
 * and lets listeners process occupants. The late fixed step then evaluates contact and raises
 * onContactChanged only when the result flips. Neighbor contact comes from a breadth-first search
 * shared through one static evaluator.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using BeauUtil;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor {
    /// <summary>
    /// Component which handles dynamic robot contact.
    /// </summary>
    [DisallowMultipleComponent]
    public class RobotContactDetector : MonoBehaviour, IClawGrabbable, IFixedUpdateHandler, ILateFixedUpdateHandler
    {
        /// <summary>
        /// Delegate for contact changing events.
        /// </summary>
        public delegate void ContactChangedDelegate(bool inbContact);

        #region Inspector

        /// <summary>
        /// When this array is empty, RegisterListeners falls back to this object's own non-trigger
        /// collider; if there is no such collider, nothing is tracked.
        /// </summary>
        [SerializeField] private Collider[] m_Colliders;
        [SerializeField] private bool m_SetCollidersManually;

        #endregion // Inspector

        // The set of objects currently in contact with the robot.
        [NonSerialized] private readonly List<Tracker> m_ContactSet = new List<Tracker>();
        // Colliders being tracked
        [NonSerialized] private List<CollisionListener> m_ColliderListeners;

        // Count of grabs
        [NonSerialized] private int m_GrabCount = 0;
        // Count of contacts with the robot
        [NonSerialized] private int m_RobotContactCount = 0;
        // Count of contacts with "Neighbors" - non-robot objects that themselves have RobotContactDetectors
        [NonSerialized] private int m_NeighborCount = 0;
        // Cached value for currently evaluated contact state.
        [NonSerialized] private bool m_ContactState = false;
        // Cached value for neighbor state
        [NonSerialized] private bool m_NeighborContactState = false;

        // Marked if we've already evaluated neighbors this frame
        [NonSerialized] private bool m_EvaluatedNeighborsThisFrame = false;

        // Cached neighbor evaluator
        private static readonly NeighborEvaluator s_CachedEvaluator = new NeighborEvaluator();

        /// <summary>
        /// Callback for changing robot contact.
        /// </summary>
        public event ContactChangedDelegate onContactChanged;

        private void OnEnable()
        {
            // RegisterListeners returns early once its list exists, and OnDisable keeps the
            // listeners, so disabling and re-enabling only toggles the update registrations. The
            // listeners are removed in OnDestroy.
            RegisterListeners();
            UpdateContract.RegisterFixedUpdate(this);
            UpdateContract.RegisterLateFixedUpdate(this);
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterFixedUpdate(this);
            UpdateContract.DeregisterLateFixedUpdate(this);
        }

        private void OnDestroy()
        {
            DeregisterListeners();
        }

        /// <summary>
        /// Returns if currently in contact.
        /// </summary>
        public bool InContact()
        {
            // This evaluates on demand, so calling it can raise onContactChanged outside the late
            // fixed step.
            return EvaluateContactState();
        }

        #region Listeners

        private void RegisterListeners()
        {
            if (m_ColliderListeners != null)
                return;

            // The list is created before the collider checks, so even when nothing gets registered
            // it is non-null. Later calls do not retry, and the fixed-step loop simply has no
            // listeners to process.
            m_ColliderListeners = new List<CollisionListener>();

            if (m_Colliders.Length == 0)
            {
                Collider thisCollider = GetComponent<Collider>();
                if (thisCollider != null && !thisCollider.isTrigger)
                {
                    m_Colliders = new Collider[] { thisCollider };
                }
                else
                {
                    return;
                }
            }

            using (var parents = PooledSet<GameObject>.Create()) {
                for (int i = 0; i < m_Colliders.Length; ++i)
                {
                    Collider col = m_Colliders[i];

                    Rigidbody body = col.attachedRigidbody;
                    // Listeners go on the attached rigidbody's object when there is one. The
                    // parents set keeps it to one listener per object even when several colliders
                    // share a body. Example: three colliders under one rigidbody add a single
                    // listener.
                    GameObject colListenerObj = ((object)body == null) ? col.gameObject : body.gameObject;

                    if (parents.Add(colListenerObj))
                    {
                        CollisionListener listener = colListenerObj.AddComponent<CollisionListener>();
                        listener.SetOccupantTracking(true);
                        m_ColliderListeners.Add(listener);

                        listener.onCollisionEnter.AddListener(OnListenerCollisionEnter);
                        listener.onCollisionExit.AddListener(OnListenerCollisionExit);
                        listener.onCollisionCancel.AddListener(OnListenerCollisionCancel);
                    }
                }
            }
        }

        private void DeregisterListeners()
        {
            if (m_ColliderListeners != null)
            {
                for (int i = m_ColliderListeners.Count - 1; i >= 0; --i)
                {
                    CollisionListener listener = m_ColliderListeners[i];
                    listener.onCollisionEnter.RemoveListener(OnListenerCollisionEnter);
                    listener.onCollisionExit.RemoveListener(OnListenerCollisionExit);
                    listener.onCollisionCancel.RemoveListener(OnListenerCollisionCancel);
                }

                m_ColliderListeners.Clear();
                m_ColliderListeners = null;
            }
        }

        #endregion // Listeners

        #region Contact Evaluation

        private bool EvaluateContactState()
        {
            // If we have any contacts with the robot, then immediately flag as having contacted the robot
            bool bNewContact = EvaluateSelf() || EvaluateNeighbors();
            // EvaluateSelf short-circuits the search: while this object is touching or held,
            // neighbors are not searched and its neighbor flags stay as the fixed step left them.
            // The event fires only on a change, so repeated evaluations within one step raise it
            // at most once per flip.
            if (bNewContact != m_ContactState)
            {
                m_ContactState = bNewContact;
                if (onContactChanged != null)
                {
                    onContactChanged(bNewContact);
                }
            }

            return m_ContactState;
        }

        private bool EvaluateSelf()
        {
            // Grabs count as contact even without any collision, so a held object reads as in
            // contact.
            return m_RobotContactCount > 0 || m_GrabCount > 0;
        }

        private bool EvaluateNeighbors()
        {
            // Neighbor propagation times out after one frame
            if (!m_EvaluatedNeighborsThisFrame)
            {
                // With no neighbors, the answer is false without a search, and the flag is set so
                // later calls in the same step reuse it.
                if (m_NeighborCount == 0)
                {
                    m_EvaluatedNeighborsThisFrame = true;
                    m_NeighborContactState = false;
                }
                else
                {
                    // Evaluate marks this detector and every neighbor it can reach as evaluated
                    // and writes one shared result into each, so the whole connected group is
                    // searched once per step.
                    s_CachedEvaluator.Evaluate(this);
                }
            }
            return m_NeighborContactState;
        }

        #endregion // Contact Evaluation

        #region Collider Callbacks

        private void OnListenerCollisionEnter(Collision inCollision)
        {
            Tracker tracker = null;
            Collider collider = inCollision.collider;

            // Check for a tracker first
            for (int i = m_ContactSet.Count - 1; i >= 0; --i)
            {
                Tracker potentialTracker = m_ContactSet[i];
                // Each collider has at most one tracker, and repeated enters for it only raise its
                // count.
                if (potentialTracker.IsTracking(collider))
                {
                    tracker = potentialTracker;
                    break;
                }
            }

            // If we are not tracking yet, create a new contact tracker
            if (tracker == null)
            {
                // TryAlloc returns null for colliders that are neither robot parts nor under
                // another detector, so unrelated contacts are never tracked or counted.
                tracker = Tracker.TryAlloc(collider);

                // Failed to track, ignore
                if (tracker == null)
                    return;

                // The robot and neighbor totals change only when a tracker is added or removed,
                // not on each contact, so they count distinct colliders.
                m_ContactSet.Add(tracker);
                if (tracker.IsRobot())
                    m_RobotContactCount++;
                if (tracker.IsNeighbor())
                    m_NeighborCount++;
            }

            // A new tracker starts at zero, so after this call its count is one.
            tracker.IncrementContactCount();
        }

        private void OnListenerCollisionExit(Collision inCollision)
        {
            Collider collider = inCollision.collider;
            for (int i = m_ContactSet.Count - 1; i >= 0; --i)
            {
                Tracker potentialTracker = m_ContactSet[i];
                if (potentialTracker.IsTracking(collider))
                {
                    // DecrementContactCount returns true once the count reaches zero. Until then
                    // the collider is still touching through another report and stays tracked.
                    // Example: two enters give a count of two; the first exit leaves one and
                    // breaks here, and the second exit removes the tracker.
                    if (!potentialTracker.DecrementContactCount())
                        break;

                    if (potentialTracker.IsRobot())
                        m_RobotContactCount--;
                    if (potentialTracker.IsNeighbor())
                        m_NeighborCount--;

                    // The totals are reduced before the tracker goes back to the pool, while its
                    // flags can still be read.
                    m_ContactSet.RemoveAt(i);
                    Tracker.Free(potentialTracker);
                    break;
                }
            }
        }

        private void OnListenerCollisionCancel(Collider inCollider)
        {
            for(int i = m_ContactSet.Count - 1; i >= 0; --i)
            {
                Tracker tracker = m_ContactSet[i];
                if (tracker.IsTracking(inCollider))
                {
                    // A cancel drops the tracker whatever its count, unlike an exit, which waits
                    // for the count to reach zero.
                    if (tracker.IsRobot())
                        m_RobotContactCount--;
                    if (tracker.IsNeighbor())
                        m_NeighborCount--;

                    m_ContactSet.RemoveAt(i);
                    Tracker.Free(tracker);
                    return;
                }
            }
        }

        #endregion // Collider Callbacks

        #region IClawGrabbable

        void IClawGrabbable.OnGrab(Claw inGrabber)
        {
            // Grabs and releases are counted, so overlapping grabs by several claws keep the
            // object in contact until every claw has released.
            m_GrabCount++;
        }

        void IClawGrabbable.OnRelease(Claw inGrabber)
        {
            m_GrabCount--;
        }

        #endregion // IClawGrabbable

        #region IFixedUpdateHandler & ILateFixedUpdateHandler

        void IFixedUpdateHandler.OnFixedUpdate()
        {
            // Clearing these first lets the late fixed step run a fresh neighbor search; until
            // that search runs, this detector reports no neighbor contact.
            m_EvaluatedNeighborsThisFrame = false;
            m_NeighborContactState = false;

            for (int i = m_ColliderListeners.Count - 1; i >= 0; --i)
            {
                m_ColliderListeners[i].ProcessOccupants();
            }
        }

        void ILateFixedUpdateHandler.OnLateFixedUpdate()
        {
            // Evaluation happens here, after the fixed-step reset, so each step ends with a
            // current contact state and any change event.
            EvaluateContactState();
        }

        #endregion // IFixedUpdateHandler

        #region Tracker

        /// <summary>
        /// One entry per touching collider: it holds the collider's contact count and records
        /// whether the collider is a robot part or sits under another detector. Instances come from
        /// a shared pool and go back to it.
        /// </summary>
        private class Tracker
        {
            Collider m_Collider;
            RobotContactDetector m_Neighbor;
            int m_ContactCount;
            bool m_IsRobot;

            private void Init(Collider inCollider, RobotContactDetector inNeighbor, bool inbIsRobot)
            {
                m_Collider = inCollider;
                m_Neighbor = inNeighbor;
                m_ContactCount = 0;
                m_IsRobot = inbIsRobot;
            }

            private void Clear()
            {
                m_Collider = null;
                m_Neighbor = null;
                m_ContactCount = 0;
                m_IsRobot = false;
            }

            /// <summary>
            /// Returns if the given collider is being tracked.
            /// </summary>
            public bool IsTracking(Collider inCollider)
            {
                // Compares references, so a tracker matches only the exact collider instance it
                // was created for.
                return UnityHelper.IsReferenceEquals(m_Collider, inCollider);
            }

            /// <summary>
            /// Returns if the contact is with this robot.
            /// </summary>
            public bool IsRobot()
            {
                return m_IsRobot;
            }

            /// <summary>
            /// Returns if the contact is with a neighbor robot.
            /// </summary>
            public bool IsNeighbor()
            {
                // TryAlloc sets a neighbor only for colliders that are not robot parts, so a
                // tracker is never both robot and neighbor.
                return !UnityHelper.IsReferenceNull(m_Neighbor);
            }

            /// <summary>
            /// Returns the tracked collider.
            /// </summary>
            public Collider GetCollider() { return m_Collider; }

            /// <summary>
            /// Returns the neighbor, if any.
            /// </summary>
            public RobotContactDetector GetNeighbor() { return m_Neighbor; }

            /// <summary>
            /// Increments the contact count.
            /// </summary>
            public void IncrementContactCount() { m_ContactCount++; }

            /// <summary>
            /// Decrements the contect count.
            /// </summary>
            public bool DecrementContactCount() { return --m_ContactCount <= 0; }

            #region Pool

            private static readonly DynamicPool<Tracker> s_Pool = new DynamicPool<Tracker>(32, Pool.DefaultConstructor<Tracker>(), true);

            public static Tracker TryAlloc(Collider inCollider)
            {
                Part part = inCollider.GetComponentInParent<Part>();
                // A collider counts as robot when a Part is found among its parents and that part
                // passes the currentRigidbody check. Only otherwise is the nearest
                // RobotContactDetector among its parents looked up.
                bool bIsRobot = !UnityHelper.IsReferenceNull(part) && part.currentRigidbody;
                RobotContactDetector neighbor = bIsRobot ? null : inCollider.GetComponentInParent<RobotContactDetector>();
                if (!bIsRobot && UnityHelper.IsReferenceNull(neighbor))
                    return null;

                // Init overwrites every field, so nothing left from an earlier use of a pooled
                // instance carries over.
                Tracker tracker = s_Pool.Alloc();
                tracker.Init(inCollider, neighbor, bIsRobot);
                return tracker;
            }

            public static void Free(Tracker inTracker)
            {
                s_Pool.Free(inTracker);
            }

            #endregion // Pool
        }

        #endregion // Tracker

        #region Neighbor Search

        /// <summary>
        /// Keeps a reusable queue and set so a search allocates nothing per call. Because there is
        /// a single static instance, one search must finish before another starts.
        /// </summary>
        private sealed class NeighborEvaluator
        {
            private readonly Queue<RobotContactDetector> m_NodeQueue;
            private readonly HashSet<RobotContactDetector> m_VisitedSet;
            private bool m_FoundContact;

            public NeighborEvaluator()
            {
                m_NodeQueue = new Queue<RobotContactDetector>(16);
                m_VisitedSet = new HashSet<RobotContactDetector>();
                m_FoundContact = false;
            }

            public void Evaluate(RobotContactDetector inContactDetector)
            {
                m_NodeQueue.Clear();
                m_VisitedSet.Clear();
                m_FoundContact = false;

                m_NodeQueue.Enqueue(inContactDetector);
                LocateNodes();
                // LocateNodes gathers the connected group and combines the members' own contact
                // with OR; Propagate then writes that single result to every member.
                Propagate();
            }

            private void LocateNodes()
            {
                RobotContactDetector node = null;
                while(m_NodeQueue.Count > 0)
                {
                    node = m_NodeQueue.Dequeue();
                    // Nodes already marked this step are skipped, which also keeps cycles between
                    // detectors from looping.
                    if (!node.m_EvaluatedNeighborsThisFrame)
                    {
                        node.m_EvaluatedNeighborsThisFrame = true;
                        m_VisitedSet.Add(node);
                        // The search keeps going after contact is found, so every member of the
                        // group is visited and receives the result.
                        m_FoundContact = m_FoundContact || node.EvaluateSelf();
                        
                        if (node.m_NeighborCount > 0)
                        {
                            for (int i = node.m_ContactSet.Count - 1; i >= 0; --i)
                            {
                                Tracker tracker = node.m_ContactSet[i];
                                if (tracker.IsNeighbor())
                                {
                                    RobotContactDetector neighbor = tracker.GetNeighbor();
                                    if (!neighbor.m_EvaluatedNeighborsThisFrame)
                                    {
                                        m_NodeQueue.Enqueue(neighbor);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            private void Propagate()
            {
                foreach(var node in m_VisitedSet)
                {
                    // Every visited node gets the same value, so all objects in a touching chain
                    // agree. Example: A touches B and B is held by a claw; evaluating A visits A
                    // and B, finds B's grab and marks both as in neighbor contact.
                    node.m_NeighborContactState = m_FoundContact;
                }
                m_VisitedSet.Clear();
                m_NodeQueue.Clear();
                m_FoundContact = false;
            }
        }

        #endregion // Neighbor Search
    }
}
