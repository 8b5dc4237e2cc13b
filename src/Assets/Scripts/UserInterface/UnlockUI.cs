/*
 * Plays an unlock animation in which a holder showing an icon and a message appears at a start
 * rect's centre, grows, pauses, then flies to a target rect's centre while shrinking to nothing.
 * Start hides the holder at half scale. PlayUnlock is a coroutine: it fills in the content, posts
 * a sound, runs the background particles and stops them once the flight ends. The holder stays
 * active at zero scale until Hide deactivates it.
 */
using System.Collections;
using BeauRoutine;
using BeauRoutine.Extensions;
using Beaudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class UnlockUI : MonoBehaviour {
        [SerializeField] private Transform m_UnlockHolder;
        [SerializeField] private Transform m_Chip;
        [SerializeField] private Image m_Icon;
        [SerializeField] private TextMeshProUGUI m_Text;
        [SerializeField] private ParticleSystem[] m_Particles;
        private Vector3             m_OriginalPos;
        private Vector3             m_OriginalRot;
        private Routine             m_UnlockAnimRoutine;

        public Transform targetTransform;
        public Transform fromTransform;

        void Start() {
            m_OriginalPos = m_UnlockHolder.localPosition;
            m_OriginalRot = m_Chip.localEulerAngles;

            // This half scale applies only to the first play; later plays start from the zero
            // scale left by the previous flight.
            m_UnlockHolder.localScale = Vector3.one * 0.5f;
            m_UnlockHolder.gameObject.SetActive(false);
        }

        public IEnumerator PlayUnlock(RectTransform inStartRect, RectTransform inTarget, Sprite inIcon, string inMessage) {
            m_Icon.sprite = inIcon;
            m_Text.text   = inMessage;
            targetTransform = inTarget;

            // The sound is posted before the first yield, so it starts with the animation.
            AudioEngine.PostEvent(1892576183);

            // get local pos of start to UnlockParent
            Vector3 startLocalPosition = transform.InverseTransformPoint(inStartRect.TransformPoint(inStartRect.rect.center));
            // The point is in this object's local space, so it is the holder's own position only
            // while the holder is a direct child of this object.
            m_UnlockHolder.localPosition = startLocalPosition;
            m_UnlockHolder.gameObject.SetActive(true);
            // play the particles in the background
            foreach (var ps in m_Particles) {
                ps.Play();
            }

            // hold at the start position and scale up
            yield return Routine.Combine(m_UnlockHolder.MoveTo(startLocalPosition, 0.4f).Ease(Curve.BackIn),
                m_UnlockHolder.ScaleTo(1f, 0.7f).Ease(Curve.BackIn));

            // The combined wait ends after the longer 0.7 s scale, and this adds another 0.7 s at
            // full size before the flight.
            yield return 0.7f;

            // The target centre is read now rather than at the start, so a target that moved
            // during the first 1.4 s is still reached.
            Vector3 endLocalPositon = transform.InverseTransformPoint(inTarget.TransformPoint(inTarget.rect.center));
            // Axis.XY leaves the holder's z unchanged from the start position.
            yield return Routine.Combine(m_UnlockHolder.MoveTo(endLocalPositon, 0.6f, Axis.XY).Ease(Curve.QuadOut),
                m_UnlockHolder.ScaleTo(0f, 0.6f).Ease(Curve.Smoother));

            StopParticles();
        }
        

        private void StopParticles() {
            // stop the particles in the background
            foreach (var ps in m_Particles) {
                ps.Stop();
            }
        }

        public void Hide() {
            m_UnlockHolder.gameObject.SetActive(false);
        }
    }
}
