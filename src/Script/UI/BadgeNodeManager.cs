/*
 * Keeps the list of BadgeNode objects used for path lookups and owns a pool of NotificationBadge
 * instances that nodes borrow for call-to-action and fallback badges. Nodes that are serialized in
 * the scene get a back reference to this manager in Awake, and nodes added later go through
 * Register and Deregister. The pool is created lazily, so either Awake or the preloader can run
 * first. Preloading fills the pool one instance per step and reports its progress as it goes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public class BadgeNodeManager : MonoBehaviour, IPreloader
    {
        /// <summary>
        /// Find searches only these nodes. Awake gives every serialized entry its manager before
        /// any of them can ask for a pooled badge.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_Node")]
        private List<BadgeNode> m_Nodes = new List<BadgeNode>();
        [SerializeField]
        private Transform m_PoolRoot = null;
        [SerializeField]
        private NotificationBadge m_CallToActionPrefab = null;
        private PrefabPool<NotificationBadge> m_CallToActionPool = null;

        private ReadOnlyCollection<BadgeNode> m_NodesRO;
        /// <summary>
        /// A read-only view made once over m_Nodes, so later Register and Deregister calls show
        /// through it without building a new wrapper.
        /// </summary>
        public IReadOnlyList<BadgeNode> nodes => m_NodesRO ?? (m_NodesRO = new ReadOnlyCollection<BadgeNode>(m_Nodes));

        private void Awake()
        {
            EnsurePools();
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                m_Nodes[i].SetManager(this);
            }
        }

        /// <summary>
        /// Compares each node's full slash-joined path, so inPath must include every ancestor id.
        /// Destroyed entries are skipped, and null is returned when nothing matches.
        /// </summary>
        public BadgeNode Find(string inPath)
        {
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                var node = m_Nodes[i];
                if (node && node.path == inPath)
                {
                    return node;
                }
            }
            return null;
        }

        public void Register(BadgeNode inNode)
        {
            m_Nodes.Add(inNode);
            inNode.SetManager(this);
        }

        public void Deregister(BadgeNode inNode)
        {
            m_Nodes.Remove(inNode);
            inNode.SetManager(null);
        }
        /// <summary>
        /// Parents the pooled instance without keeping its old world pose, then copies the mount's
        /// world position and rotation so the badge sits on the node that asked for it.
        /// </summary>
        public NotificationBadge GetCallToActionBadge(Transform inMount, Transform inParent)
        {
            var badge = m_CallToActionPool.Alloc();
            badge.transform.SetParent(inParent, false);
            badge.transform.SetPositionAndRotation(inMount.position, inMount.rotation);
            return badge;
        }

        public void RecycleCallToActionBadge(NotificationBadge inBadge)
        {
            m_CallToActionPool.Free(inBadge);
        }

        private void EnsurePools()
        {
            if (m_CallToActionPool == null)
            {
                m_CallToActionPool = new PrefabPool<NotificationBadge>(16, m_CallToActionPrefab, m_PoolRoot, null, true, true);
            }
        }

        int IPreloader.preloadPriority { get { return 0; } }

        Future<bool> IPreloader.Preload(MonoBehaviour inHost)
        {
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        /// <summary>
        /// Each step prewarms one more instance and reports the fraction done. With a capacity of
        /// 16, step i = 3 prewarms to 4 and sets progress to 0.25. A capacity of zero runs no steps
        /// and completes at once with true.
        /// </summary>
        private IEnumerator PreloadImpl(Future<bool> inFuture)
        {
            EnsurePools();
            int totalCap = m_CallToActionPool.Capacity;
            float totalCapF = totalCap;
            yield return Async.For(0, m_CallToActionPool.Capacity, (i) =>
            {
                int curCapacity = i + 1;
                m_CallToActionPool.Prewarm(curCapacity);
                inFuture.SetProgress(curCapacity / totalCapF);
            }, AsyncFlags.HighPriority);
            inFuture.Complete(true);
        }
    }
}
