/*
 * While live mode is on, sets every active renderer under a rigidbody touching this trigger to
 * transparentMaterial. The saved shared materials are put back once all of that body's colliders
 * have left, or when live mode ends. Each rigidbody keys a CachedRenderers entry that holds the
 * original material arrays and the colliders currently inside, so a body with several colliders
 * stays transparent until the last one exits. A renderer already saved under another body is
 * skipped, so its originals are never overwritten by the transparent copy. The trigger is enabled
 * in Start from Playspace.liveMode and then follows each live-mode change.
 */
using BeauCast;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

namespace Lorbetor {
    public class TransparentCollider : MonoBehaviour {

        public Material transparentMaterial;

        private Collider m_Trigger;
        private Dictionary<Rigidbody, CachedRenderers> m_Caches = new Dictionary<Rigidbody, CachedRenderers>();

        private Messenger m_Messenger;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            
            m_Trigger = GetComponent<Collider>();
        }

        private void Start() 
        {
            if(m_Trigger) {
                m_Trigger.enabled = Playspace.liveMode;
            }
        }

        private void OnLiveModeChanged(bool inLive) {
            if(m_Trigger) {
                this.m_Trigger.enabled = inLive;
            }

            if(!inLive) {
                foreach(var kvp in m_Caches) {
                    kvp.Value.ResetMaterials();
                }
                m_Caches.Clear();
            }
        }

        /// <summary>
        /// Static scratch lists are reused across calls to avoid allocating on every entry; their
        /// contents are valid only within one OnTriggerEnter.
        /// </summary>
        private static List<Material> s_TmpMaterials = new List<Material>();
        private static List<Renderer> s_TmpRenderers = new List<Renderer>();

        private void OnTriggerEnter(Collider col)
        {
            if(!col.isTrigger) {
                Rigidbody key = col.attachedRigidbody;
                // A body already cached only gets the extra collider counted; its renderers are
                // not touched again.
                if(m_Caches.TryGetValue(key, out var materials)) {
                    materials.colliders.Add(col);
                } else {
                    // Passing false leaves out inactive children, so renderers that are hidden at
                    // entry keep their materials.
                    key.GetComponentsInChildren(false, s_TmpRenderers);

                    materials = new CachedRenderers();
                    materials.colliders.Add(col);

                    foreach(var renderer in s_TmpRenderers) {
                        if(!IsRendererCached(renderer)) {
                            s_TmpMaterials.Clear();
                            renderer.GetSharedMaterials(s_TmpMaterials);

                            // The original array is copied here before the scratch list is
                            // overwritten below.
                            materials.materials.Add(renderer, s_TmpMaterials.ToArray());

                            // With several slots, each one is replaced and the whole array is
                            // assigned. With one slot or none, sharedMaterial is set directly.
                            if(s_TmpMaterials.Count > 1) {
                                for(int i = 0; i < s_TmpMaterials.Count; i++) {
                                    if (s_TmpMaterials[i] != transparentMaterial) {
                                        s_TmpMaterials[i] = transparentMaterial;
                                    }
                                }

                                renderer.sharedMaterials = s_TmpMaterials.ToArray();
                            } else {
                                renderer.sharedMaterial = transparentMaterial;
                            }
                        }
                    }

                    m_Caches.Add(key, materials);
                }
            }
        }

        /// <summary>
        /// Scans every cached body, so a renderer nested under two entering rigidbodies is saved
        /// only once, under the first.
        /// </summary>
        private bool IsRendererCached(Renderer inRenderer)
        {
            foreach(var kvp in m_Caches) {
                if (kvp.Value.materials.ContainsKey(inRenderer)) {
                    return true;
                }
            }
            return false;
        }

        private void OnTriggerExit(Collider col)
        {
            // A body with two colliders inside stays transparent until both have exited.
            if(!col.isTrigger && m_Caches.TryGetValue(col.attachedRigidbody, out var materials)) {
                materials.colliders.Remove(col);
                if (materials.colliders.Count == 0)
                {
                    materials.ResetMaterials();
                    m_Caches.Remove(col.attachedRigidbody);
                }
            }
        }

        private class CachedRenderers {
            public Dictionary<Renderer, Material[]> materials = new Dictionary<Renderer, Material[]>();
            public List<Collider> colliders = new List<Collider>();

            /// <summary>
            /// Puts each renderer's saved array back as its sharedMaterials, undoing the
            /// transparent swap.
            /// </summary>
            public void ResetMaterials()
            {
                foreach(var kvp in materials.Keys) {
                    kvp.sharedMaterials = materials[kvp];
                }
            }
        }
    }

}
