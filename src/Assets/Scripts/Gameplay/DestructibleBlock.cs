/*
 * Turns a block into a one-shot breakable while the playspace is in live mode. Awake listens for
 * live-mode changes and prepares a particle copy parented to the block. Entering live mode arms
 * the block. A hit from a fast enough rigidbody then hides its renderer, collider and children,
 * removes its fixed joints, and plays a sound and the particles. Leaving live mode disarms the
 * block and restores everything.
 */
using UnityEngine;
using Beaudio;
using UnityEngine.Serialization;
using BeauCast;
using System;

namespace Lorbetor
{
    [Obsolete]
    public class DestructibleBlock : MonoBehaviour
    {
        #region Inspector

        [Header("Challenge")]
        public bool isRequiredToFinish = false;

        [Header("Properties")]
        [SerializeField, FormerlySerializedAs("breakAmount")] private float m_BreakVelocity = 6.0f;
        [SerializeField, FormerlySerializedAs("particles")] private ParticleSystem m_Particles = null;
        [SerializeField, FormerlySerializedAs("copyParentMaterial")] private bool m_UseParentMaterial = true;
        [SerializeField, FormerlySerializedAs("customMaterial")] private Material m_CustomMaterial = null;

        #endregion // Inspector

        /// <summary>
        /// m_Destructible is set only while in live mode, so collisions outside live mode are
        /// ignored.
        /// </summary>
        private Messenger m_Messenger; private bool m_Destructible;
        private ParticleSystem m_instantiatedParticles; private ParticleSystemRenderer m_PSRenderer;

        public bool isDestructible { get { return m_Destructible;} }

        private MeshRenderer m_Renderer; private Collider m_Collider;

        #region Unity Events

        

        private void Awake() {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            
            if (m_Particles && !m_instantiatedParticles) {
                // The particle copy's emitter shape takes the block's local scale, while its own
                // transform is reset to unit scale and zero offset under the block.
                m_instantiatedParticles = Instantiate(m_Particles, transform.position, Quaternion.identity);
                // scale shape
                var t = m_instantiatedParticles.shape;
                t.scale = transform.localScale;

                m_instantiatedParticles.transform.SetParent(transform);
                m_instantiatedParticles.transform.localScale = Vector3.one;
                m_instantiatedParticles.transform.localPosition = Vector3.zero;

                m_PSRenderer = m_instantiatedParticles.GetComponent<ParticleSystemRenderer>();
            }

            m_Renderer = GetComponent<MeshRenderer>();
            m_Collider = GetComponent<Collider>();
        }

        private void OnCollisionEnter(Collision collision) {
            if (collision.rigidbody && isDestructible) {
                // Compares the other body's squared speed, so the default of 6 breaks the block at
                // speeds above about 2.45.
                if (collision.rigidbody.velocity.sqrMagnitude > m_BreakVelocity) {
                    ExplodeBlock();
                }
            }
        }

        #endregion // Unity Events

        #region Blocks

        private void ExplodeBlock() {
            m_Renderer.enabled = false;
            m_Collider.enabled = false;
            // The particles are detached before the child loop below, which would otherwise
            // deactivate them along with the block's other children; the parent material is
            // preferred over the custom one.
            if (m_UseParentMaterial && m_PSRenderer) {
                m_PSRenderer.sharedMaterial = m_Renderer.material;
                m_instantiatedParticles.transform.SetParent(null);
                m_instantiatedParticles.transform.localScale = Vector3.one;
            }
            else if (m_CustomMaterial != null) {
                m_PSRenderer.sharedMaterial = m_CustomMaterial;
                m_instantiatedParticles.transform.SetParent(null);
                m_instantiatedParticles.transform.localScale = Vector3.one;
            }
            // Removing the fixed joints frees any body attached to this block.
            FixedJoint[] joints = GetComponents<FixedJoint>();
            foreach (FixedJoint j in joints) {
                Destroy(j);
            }
            for (int i = 0; i < transform.childCount; i++) {
                GameObject go = transform.GetChild(i).gameObject;
                if (go != null) {
                    go.SetActive(false);
                }
            }
            AudioEngine.PostEvent(GameAudio.Show.Challenge.TrapCompleted, AudioObject.Require(this));
            if (m_instantiatedParticles) {
                m_instantiatedParticles.Play();
            }
        }

        public void StartBlock() {
            m_Destructible = true;
        }

        /// <summary>
        /// Restores visibility, collision and children, and returns the particle copy to its place
        /// under the block so the next break starts from there.
        /// </summary>
        public void ResetBlock() {
            m_Destructible = false;
            m_Renderer.enabled = true;
            m_Collider.enabled = true;
            if (m_instantiatedParticles) {
                m_instantiatedParticles.Clear();
                m_instantiatedParticles.Stop();
                m_instantiatedParticles.transform.SetParent(transform);
                m_instantiatedParticles.transform.localScale = Vector3.one;
                m_instantiatedParticles.transform.localPosition = Vector3.zero;
            }
            for (int i = 0; i < transform.childCount; i++) {
                GameObject go = transform.GetChild(i).gameObject;
                if (go != null) {
                    go.SetActive(true);
                }
            }
        }
        #endregion // Blocks

        /// <summary>
        /// Called through the Messenger registered in Awake, so arming depends on the playspace
        /// broadcasting LiveModeChanged.
        /// </summary>
        private void OnLiveModeChanged(bool inMode) {
            if (inMode) {
                StartBlock();
            }
            else {
                ResetBlock();
            }
        }

    }
}
