/*
 * Hides a prop when it is vacuumed and restores it when live mode is turned off. StartVacuum
 * shrinks it and moves it to a target over 0.4 seconds, with physics and the collider off. Dusted
 * instead hides the mesh and plays its particles. The LiveModeChanged handler registered in Awake
 * resets the mesh, scale, collider, physics and particles.
 */
using BeauCast;
using BeauRoutine;
using System.Collections;
using UnityEngine;

namespace Lorbetor {
    public class Vacuumable : MonoBehaviour {

        public Collider objCollider;
        public ParticleSystem ps;
        private Rigidbody m_rb;
        private Messenger m_Messenger;
        private Routine m_anim;
        private void Awake() {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            m_rb = GetComponent<Rigidbody>();
        }

        public void StartVacuum(Transform pos) {
            // Replace stops any animation still running before starting the new one, so repeated
            // calls don't stack.
            m_anim.Replace(this, animateShrink(pos));
            objCollider.enabled = false;
            m_rb.isKinematic = true;
        }

        public void Dusted() {
            GetComponent<MeshRenderer>().enabled = false;
            objCollider.enabled = false;
            m_rb.isKinematic = true;
            //Since the particle system is a child of this gameobject, we can't disable it. Instead we have it play regardless, and once the component is enabled again it will unpause its particles.
            ps.Play();
        }

        private IEnumerator animateShrink(Transform pos) {
            yield return Routine.Combine(
                transform.ScaleTo(Vector3.zero, 0.4f).Ease(Curve.QuadIn),
                transform.MoveTo(pos, 0.4f, Axis.XYZ, Space.World).Ease(Curve.QuadIn)
            );
        }


        private void OnLiveModeChanged(bool inLive) {
            if (!inLive) {
                GetComponent<MeshRenderer>().enabled = true;
                // Resets scale to one, not to whatever scale the object had before.
                transform.localScale = Vector3.one;
                objCollider.enabled = true;
                m_rb.isKinematic = false;
                ps.Stop();
            }
        }
    }
}
