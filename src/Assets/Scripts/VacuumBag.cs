/*
 * Captures small props that enter its trigger and stores them for the vacuum to release later. A
 * prop qualifies when its body's mass and measured volume are within the thresholds. It is then
 * made kinematic, its collider disabled, and it is shrunk into the bag over m_Duration before
 * being deactivated. Captured bodies go on a stack, with their restore data in a dictionary.
 * SpitOutProp releases the most recent one by growing it back out 2.5 units along the bag's right
 * axis, while EmptyBag returns every stored prop to its original place.
 */
using Beaudio;
using BeauRoutine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor {
    public class VacuumBag : MonoBehaviour {
        /// <summary>
        /// Per-body restore data; DObjs is filled only when the volume came from the whole prop
        /// rather than from one of its pieces.
        /// </summary>
        private struct VacuumInfo {
            public Vector3 OGPos;
            public Vector3 OGScale;
            public Collider col;
            public DestructibleObject DObjs;
        }

        [SerializeField]
        [Tooltip("Objects must be below or at both thresholds to be sucked up")]
        private float m_VolumeThreshold = 20;
        [SerializeField]
        [Tooltip("Objects must be below or at both thresholds to be sucked up")]
        private float m_MassThreshold = 1;
        /// <summary>
        /// Capture order; popping releases the last-in prop first.
        /// </summary>
        private Stack<Rigidbody> m_VacuumedObjs = new Stack<Rigidbody>();
        [SerializeField]
        private float m_Duration = 0.15f;
        [SerializeField]
        private bool m_Debug;
        /// <summary>
        /// Holds an entry from capture until the body has fully grown back out or been reset; while
        /// the entry exists, that body can't be captured again.
        /// </summary>
        private Dictionary<Rigidbody, VacuumInfo> m_VacuumInfo = new Dictionary<Rigidbody, VacuumInfo>();
        [SerializeField]
        private Vacuum vacuum;

        /// <summary>
        /// Supplies the vacuum's audio object, so this class and Vacuum post through the same one.
        /// </summary>
        void Awake() {
            vacuum.m_AudioObject = AudioObject.Require(vacuum);
        }

        private void OnTriggerEnter(Collider col) {
            var rb = col.attachedRigidbody;
            // Rejects triggers, bodies already held, bodies over the mass threshold, and colliders
            // that don't belong to a vacuumable prop.
            if (rb && !col.isTrigger && !m_VacuumInfo.ContainsKey(rb) && rb.mass <= m_MassThreshold && Playspace.propManager.GetPropWithCollider(col, out Prop p) && !p.metadata.notVacuumable) {
                float volume = 0;
                bool piecesIterFailed = true;
                // If the body is one piece of a multi-piece prop, volume is that collider's
                // bounds; otherwise it is the whole prop's bounds. For example, a 2×2×2 prop has
                // volume 8, under the default threshold of 20.
                if (p.RigidBodyManager.TryGetRefs(out var refs) && refs.pieces != null) {
                    foreach (var pieces in refs.pieces) {
                        if (pieces.HasRB(rb)) {
                            piecesIterFailed = false;
                            volume = col.bounds.size.x * col.bounds.size.y * col.bounds.size.z;
                            break;
                        }
                    }
                }
                if (piecesIterFailed) {
                    volume = p.bounds.size.x * p.bounds.size.y * p.bounds.size.z;
                }
                if (volume <= m_VolumeThreshold) {
                    vacuum.m_AudioObject.PostEvent(1258939287);
                    m_VacuumedObjs.Push(rb);
                    VacuumInfo obj = new VacuumInfo();
                    obj.col = col;
                    obj.OGPos = p.originalPosition;
                    obj.OGScale = rb.transform.localScale;
                    if (piecesIterFailed) {
                        obj.DObjs = p.GetComponent<DestructibleObject>();
                    }
                    m_VacuumInfo[rb] = obj;
                    rb.isKinematic = true;
                    col.enabled = false;
                    Routine.Start(Shrink(rb));
                }
            }
        }

        /// <summary>
        /// Shrinks to zero while moving to the bag. t reaches 1 after m_Duration seconds and Lerp
        /// clamps it, so the last frame lands exactly at zero scale before the object is
        /// deactivated.
        /// </summary>
        IEnumerator Shrink(Rigidbody inRB) {
            bool shrink = true;
            float t = 0;
            var startScale = inRB.transform.localScale;
            var startPos = inRB.transform.position;
            while (shrink) {
                t += Time.deltaTime / m_Duration;
                var velLerp = Vector3.Lerp(startScale, Vector3.zero, t);
                inRB.transform.localScale = velLerp;
                var posLerp = Vector3.Lerp(startPos, transform.position, t);
                inRB.transform.position = posLerp;
                if (t >= 1f) {
                    shrink = false;
                    inRB.gameObject.SetActive(false);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Starts at the bag's current position and heads for a point that tracks the bag, 2.5
        /// units along its right axis. At the end it restores physics and the collider and removes
        /// the entry, which allows recapture.
        /// </summary>
        IEnumerator Grow(Rigidbody inRB) {
            bool grow = true;
            float t = 0;
            
            var finalScale = m_VacuumInfo[inRB].OGScale;
            var startPos = transform.position;
            while (grow) {
                t += Time.deltaTime / m_Duration;
                var velLerp = Vector3.Lerp(Vector3.zero, finalScale, t);
                inRB.transform.localScale = velLerp;
                var posLerp = Vector3.Lerp(startPos, transform.position + transform.right * 2.5f, t);
                inRB.transform.position = posLerp;
                if (t >= 1f) {
                    grow = false;
                    inRB.isKinematic = false;
                    m_VacuumInfo[inRB].col.enabled = true;
                    m_VacuumInfo.Remove(inRB);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Broken destructible props are put back at their original place but left inactive. The
        /// call then recurses to the next one, so at most one prop emerges per call.
        /// </summary>
        public void SpitOutProp() {
            if (m_VacuumedObjs.Count > 0) {
                Rigidbody obj = m_VacuumedObjs.Pop();
                DestructibleObject dObj = m_VacuumInfo[obj].DObjs;
                if (dObj && dObj.isBroken) {
                    ResetProp(obj, false);
                    m_VacuumInfo.Remove(obj);
                    SpitOutProp();
                    return;
                }
                obj.transform.position = transform.position;
                obj.gameObject.SetActive(true);
                vacuum.m_AudioObject.PostEvent(-410588758);
                Routine.Start(Grow(obj));
            }
        }
        public bool HasPropsInside() {
            return m_VacuumedObjs.Count > 0;
        }
        /// <summary>
        /// Restores and reactivates every stored body, then clears both collections.
        /// </summary>
        public void EmptyBag() {
            foreach (Rigidbody rb in m_VacuumedObjs) {
                ResetProp(rb);
            }
            m_VacuumedObjs.Clear();
            m_VacuumInfo.Clear();
        }

        /// <summary>
        /// Puts a body back at the prop's original position and its captured scale, and re-enables
        /// physics and the collider.
        /// </summary>
        private void ResetProp(Rigidbody inRB, bool inEnableObject = true) {
            VacuumInfo info = m_VacuumInfo[inRB];
            inRB.transform.localScale = info.OGScale;
            inRB.transform.position = info.OGPos;
            info.col.enabled = true;
            inRB.isKinematic = false;
            inRB.gameObject.SetActive(inEnableObject);
        }
    }
}
