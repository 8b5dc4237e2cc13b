/*
 * Builds lookup tables at preload so physics code can go from a hit Collider to its Prop, and from
 * a Rigidbody to the impact triggers on it. Preload hands PreloadImpl to BeauRoutine. PreloadImpl
 * walks the serialized scene arrays once, numbers each prop within its hash, and fills both
 * dictionaries before completing the future with true. GetPropWithCollider and GetImpactTriggers
 * only find entries after that has run.
 */
using Cooking;
using System.Collections;
using System.Collections.Generic;
using Impact.Triggers;
using UnityEngine;

namespace Lorbetor
{
    public class PropManager : MonoBehaviour, IPreloader, ICookable
    {
        [SerializeField, HideInInspector] private bool m_IsCooked = false;

        [SerializeField] private PropsDatabase m_Database = null;
        /// <summary>
        /// Read by PreloadImpl. Prop entries are dereferenced without a null check, while null
        /// trigger entries are skipped.
        /// </summary>
        [SerializeField, ReadOnly] private Prop[] m_PropsInScene = null;
        [SerializeField, ReadOnly] private ImpactCollisionTrigger3D[] m_CollisionTriggersInScene = null;
        [SerializeField, ReadOnly] private ImpactSlideAndRollTrigger3D[] m_SlideTriggersInScene = null;

        private Dictionary<Collider, Prop> m_PropDictionary = new Dictionary<Collider, Prop>();
        private Dictionary<Rigidbody, ImpactInfo> m_TriggerDictionary = new Dictionary<Rigidbody, ImpactInfo>();
        /// <summary>
        /// Per-hash counter holding the last number handed out; it is created fresh on each
        /// preload.
        /// </summary>
        private Dictionary<int, uint> m_RunTimeIDDictionary;

        public bool IsCooked
        {
            get
            {
                return m_IsCooked;
            }
        }

        public int preloadPriority { get { return 0; } }
        public BeauRoutine.Future<bool> Preload(MonoBehaviour inHost)
        {
            return BeauRoutine.Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private IEnumerator PreloadImpl(BeauRoutine.Future<bool> inFuture)
        {
            m_RunTimeIDDictionary = new Dictionary<int, uint>();
            foreach (Prop prop in m_PropsInScene)
            {
                // Props without metadata all share hash 0. Example: three props with the same hash
                // get 0, 1 and 2 in array order, so reordering the array changes their numbers.
                int hash = prop.metadata != null ? prop.hashId : 0;
                if (m_RunTimeIDDictionary.ContainsKey(hash))
                {
                    m_RunTimeIDDictionary[hash]++;
                }
                else
                {
                    m_RunTimeIDDictionary[hash] = 0;
                }
                prop.Init(m_RunTimeIDDictionary[hash]);
                foreach(Collider collider in prop.ColliderList)
                {
                    if (collider != null)
                    {
                        // Only colliders whose GameObject's scene reports a name are registered.
                        if (collider.gameObject.scene.name != null)
                        {
                            // A collider listed by two props stays with whichever comes first in
                            // array order.
                            if (!m_PropDictionary.ContainsKey(collider))
                            {
                                m_PropDictionary.Add(collider, prop);
                            }
                        }
                    }
                }
            }

            // Collision triggers are processed first so the slide loop below can merge into their
            // entries. Add throws if two collision triggers resolve to the same Rigidbody.
            foreach (ImpactCollisionTrigger3D trigger in m_CollisionTriggersInScene)
            {
                if (trigger)
                {
                    Rigidbody rBody = trigger.GetComponent<Rigidbody>();
                    if (rBody)
                    {
                        var impactReference = new ImpactInfo() { collisionTrigger = trigger };
                        m_TriggerDictionary.Add(rBody,  impactReference);
                    }
                    else
                    {
                        // A trigger with no Rigidbody on its GameObject is switched off, since no
                        // lookup could ever reach it.
                        trigger.Enabled = false;
                    }
                }
            }

            foreach (ImpactSlideAndRollTrigger3D trigger in m_SlideTriggersInScene)
            {
                if (trigger)
                {
                    Rigidbody rBody = trigger.GetComponent<Rigidbody>();
                    if (rBody)
                    {
                        if (!m_TriggerDictionary.TryGetValue(rBody, out ImpactInfo info))
                        {
                            info = new ImpactInfo() { slideTrigger = trigger };
                            m_TriggerDictionary.Add(rBody, info);
                        }
                        else
                        {
                            // ImpactInfo is a struct, so the value from TryGetValue is a copy. It
                            // must be stored back, or the slide trigger is lost.
                            info.slideTrigger = trigger;
                            m_TriggerDictionary[rBody] = info;
                        }
                    }
                    else
                    {
                        trigger.Enabled = false;
                    }
                }
            }
            // All the work finishes in the first step; yield break only makes this method an
            // iterator for BeauRoutine.
            inFuture.Complete(true);
            yield break;
        }

        public bool GetPropWithCollider(Collider inCollider, out Prop outProp)
        {
            return m_PropDictionary.TryGetValue(inCollider, out outProp);
        }

        /// <summary>
        /// outTrigger may hold only one of the two triggers, with the other field left null.
        /// </summary>
        public bool GetImpactTriggers(Rigidbody inRB, out ImpactInfo outTrigger)
        {
            return m_TriggerDictionary.TryGetValue(inRB, out outTrigger);
        }

        CookFlags ICookable.CookOptions(int inLayer)
        {
            return 0;
        }

        int ICookable.CookLayerMask()
        {
            return 1;
        }

        bool ICookable.IsCooked(int inLayer)
        {
            return m_IsCooked;
        }

        public void Cook(int inLayer)
        {
            
        }

        public struct ImpactInfo
        {
            public ImpactCollisionTrigger3D collisionTrigger;
            public ImpactSlideAndRollTrigger3D slideTrigger;
        }
    }
}
