/*
 * Groups a humanoid's rigidbodies, colliders, hands and face behaviours, and switches its physics
 * between a kinematic preloaded state and live simulation. Mouth and eyes are built lazily by
 * Init, either in Awake or on first read through their properties, so they exist even when read
 * before Awake. Preloading makes every rigidbody kinematic and builds a RigidbodyState for each,
 * one per frame, reporting progress through the returned Future. EnterLiveMode and LeaveLiveMode
 * only walk those stored states, so they can run only after preloading has created them. The drag
 * and foot weight setters write straight to the referenced rigidbodies and colliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using Lorbetor.Humans.HumanTypes;

namespace Lorbetor.Humans {
    
    /// <summary>
    /// Humanoid grouping
    /// </summary>
    public class HumanBody : MonoBehaviour, IPreloader {
        #region Body parts
        
        [SerializeField] private HumanBodyRigidbodies m_Rigidbodies = null;
        [SerializeField] private HumanBodyColliders m_Colliders = default;
        [SerializeField] private HumanHands m_Hands = null;
        [SerializeField] private HumanConfigurables m_Config = null;
        
        /// <summary>
        /// Every rigidbody the preload routine visits; m_Caches is filled in parallel with it,
        /// index for index.
        /// </summary>
        [SerializeField, HideInInspector] private Rigidbody[] m_AllRigidbodies = null;

        /// <summary>
        /// Stays null until PreloadRoutine runs; entry i holds the state built from
        /// m_AllRigidbodies[i].
        /// </summary>
        private RigidbodyState[] m_Caches;


        #endregion

        public HumanBodyRigidbodies rigidbodies => m_Rigidbodies;
        
        public HumanHands hands => m_Hands;

        #region Body behaviors
        
        [SerializeField] private HumanFaceIO m_FaceRenderers = default;

        [SerializeField] private PhysicMaterial m_lowFrictionMaterial;
        [SerializeField] private PhysicMaterial m_highFrictionMaterial;

        public HumanMouth mouth
        {
            get
            {
                // Init returns at once if it has already run, so reading this before Awake builds
                // the face parts early without building them twice.
                if (!inited)
                {
                    Init();
                }
                
                return m_Mouth;
            }
        }

        public HumanEyes eyes
        {
            get
            {
                if (!inited)
                {
                    Init();
                }

                return m_Eyes;
            }
        }

        private const float k_HeavyFeetMass = 10.0f;
        private const float k_LightFeetMass = 1.0f;
        #endregion

        private bool inited = false;
        private HumanMouth m_Mouth;
        private HumanEyes m_Eyes;

        public void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (inited)
            {
                return;
            }

            // Set before construction, so a repeated call returns immediately even while the parts
            // are still being built.
            inited = true;
            m_Mouth = new HumanMouth
            (
                6,
                4,
                m_FaceRenderers.mouthRenderer,
                m_FaceRenderers.mouthAudioObject,
                m_Config.mouthAnimationData,
                m_Config
            );
            m_Eyes = new HumanEyes
            (
                6,
                4,
                m_FaceRenderers.eyesRenderer,
                m_Config.eyeAnimationData
            );
        }
        
        /// <summary>
        /// Appends, rather than replaces, one Release delegate per hand to the caller's list; the
        /// caller owns those delegates and decides when to invoke them.
        /// </summary>
        public void HideHeldItems(List<Action> outHandles)
        {
            // The pooled list is returned to its pool when the using block ends, so no reference
            // to it may be kept past this method.
            using (var list = PooledList<HumanHand>.Create())
            {
                m_Hands.GetHands(list);

                foreach (var hand in list)
                {
                    hand.HideHeldItem(out var handle);
                    outHandles.Add(handle.Release);
                }
            }
        }

        /// <summary>
        /// Applies the drag settings to the appropriate humanoid
        /// </summary>
        public void SetDrag(DragValues inValues)
        {
            HumanUtils.SetDrag(m_Rigidbodies.headRb, inValues.head);
            HumanUtils.SetDrag(m_Rigidbodies.backRb, inValues.back);
            HumanUtils.SetDrag(m_Rigidbodies.pelvisRb, inValues.pelvis);
            
            // Every appendage returned by GetAppendages gets the same appendages drag; head, back
            // and pelvis get their own values above.
            using (var list = PooledList<Rigidbody>.Create())
            {
                m_Rigidbodies.GetAppendages(list);

                foreach (var limb in list)
                {
                    HumanUtils.SetDrag(limb, inValues.appendages);
                }
            }
        }

        /// <summary>
        /// Adjusts how heavy this humanoid's feet are
        /// </summary>
        public void SetFeetHeavy(FootWeight weight)
        {
            // Only FootWeight.Heavy counts as heavy: Heavy gives mass 10 and the high friction
            // material, and any other value gives mass 1 and the low friction material.
            bool isHeavy = weight == FootWeight.Heavy;

            float desiredMass = weight == FootWeight.Heavy
                ? k_HeavyFeetMass
                : k_LightFeetMass;

            PhysicMaterial desiredMaterial = isHeavy
                ? m_highFrictionMaterial
                : m_lowFrictionMaterial;

            m_Rigidbodies.footLeftRb.mass = desiredMass;
            m_Rigidbodies.footRightRb.mass = desiredMass;

            m_Colliders.footLeftCol.material = desiredMaterial;
            m_Colliders.footRightCol.material = desiredMaterial;
        }

        /// <summary>
        /// Resets every stored state first, then restores the config's usual drag, so any drag set
        /// during live mode does not carry over.
        /// </summary>
        public void LeaveLiveMode()
        {
            foreach (var cache in m_Caches)
            {
                cache.Reset();
            }
            SetDrag(m_Config.usualDrag);
        }

        /// <summary>
        /// Activates every stored state with both flags false and leaves drag untouched.
        /// </summary>
        public void EnterLiveMode()
        {
            foreach (var cache in m_Caches)
            {
                cache.Activate(false, false);
            }
        }

        #region Preloading

        int IPreloader.preloadPriority => 0;

        /// <summary>
        /// Runs the routine on the given host and returns the future at once; callers learn of
        /// completion through the future.
        /// </summary>
        Future<bool> IPreloader.Preload(MonoBehaviour inHost)
        {
            Future<bool> future = new Future<bool>();
            Routine.Start(inHost, PreloadRoutine(future));
            return future;
        }

        private IEnumerator PreloadRoutine(Future<bool> future)
        {
            m_Caches = new RigidbodyState[m_AllRigidbodies.Length];
            for (int i = 0, count = m_Caches.Length; i < count; ++i)
            {
                // Progress is reported before each body is handled, so with 4 bodies it reads 0,
                // 0.25, 0.5 and 0.75 before Complete(true).
                future.SetProgress(i / (float) count);
                // The body is made kinematic before its RigidbodyState is constructed from it.
                m_AllRigidbodies[i].isKinematic = true;
                m_Caches[i] = new RigidbodyState(m_AllRigidbodies[i], false);
                // Handles one rigidbody per frame, spreading the setup across frames.
                yield return null;
            }

            future.Complete(true);
        }

        #endregion
    }
}
