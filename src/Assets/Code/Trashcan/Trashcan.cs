/*
 * Lets a grabbable can swallow trashable objects and return itself to its TrashSlot. Trash checks
 * the object, then DeletePart reparents it under a child Scaler, turns its physics off, tweens the
 * Scaler outward and then back to the can's origin at zero scale, and finally calls the object's
 * Trash and posts an audio event. When the can is dropped, it either snaps back into its slot or,
 * with trash mode off, stays a free body. Start must run before Trash, because it creates the
 * Scaler.
 */
using System.Collections;
using Beaudio;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    public class Trashcan : MonoBehaviour, IOutOfBoundsHandler
    {
        /// <summary>
        /// Used as the duration in seconds of each of DeletePart's two tween phases, so a trashed
        /// object takes 1 second in total.
        /// </summary>
        private float speed = 0.5f;

        public GameObject enabledState;
        public GameObject disabledState;
        public TrashSlot trashSlot;
        
        /// <summary>
        /// Runtime only; Start resets it to true through EnableTrashState.
        /// </summary>
        [System.NonSerialized]
        public bool isEnabled = true;
        
        /// <summary>
        /// Filled in the editor by OnValidate and saved with the component, so it is ready at Start
        /// without a runtime lookup.
        /// </summary>
        [SerializeField, HideInInspector]
        private Throwable m_Throwable;
        
        /// <summary>
        /// Shared by every DeletePart call, which moves it and resets it to unit scale at the start
        /// of each call.
        /// </summary>
        private Transform m_Scaler;

        public Throwable throwable
        {
            get { return m_Throwable; }
        }
        
        private void OnValidate()
        {
            m_Throwable = GetComponent<Throwable>();
        }
        
        private void Start()
        {
            EnableTrashState();
            
            m_Throwable.onDrop += OnDetachFromHand;

            m_Scaler = new GameObject("Scaler").transform;
            m_Scaler.parent = transform;
        }

        public bool Trash(ITrashable trashable)
        {
            if (trashable != null && trashable.isTrashable)
            {
                trashable.OnWillTrash();
                Routine.Start(this, DeletePart(trashable));
                return true;
            }

            return false;
        }
        
        private IEnumerator  DeletePart(ITrashable trashable)
        {
            Component component = trashable as Component;
            
            // The Scaler is placed at the object's trash anchor in world space, so the object
            // shrinks around that point rather than around its pivot.
            m_Scaler.position = component.transform.TransformPoint(trashable.trashAnchor);
            m_Scaler.localScale = Vector3.one;
            component.transform.SetParent(m_Scaler);
            // Physics is switched off so the object neither falls nor collides while it is
            // animated.
            Rigidbody rb = component.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.detectCollisions = false;
                rb.isKinematic = true;
            }

            // Phase one moves 1.2 units along the can's local forward while shrinking to half the
            // can's local scale; phase two pulls back to the can's origin and down to zero scale.
            yield return Routine.Combine(
                m_Scaler.MoveTo(Vector3.forward * 1.2f, speed, Axis.XYZ, Space.Self)
                    .Ease(Curve.QuadOut),
                m_Scaler.ScaleTo(transform.localScale * 0.5f, speed, Axis.XYZ).Ease(Curve.QuadOut)
            );

            yield return Routine.Combine(
                m_Scaler.MoveTo(Vector3.zero, speed, Axis.XYZ, Space.Self).Ease(Curve.QuadIn),
                m_Scaler.ScaleTo(0, speed, Axis.XYZ).Ease(Curve.QuadIn)
            );

            trashable.Trash();

            AudioEngine.PostEvent(-181952935);
        }
        
        public void ToggleTrashState()
        {
            isEnabled = !isEnabled;
            disabledState.SetActive(!isEnabled);
        }

        private void OnDetachFromHand(Hand inHand)
        {
            // Reacts only once the Throwable reports it is no longer attached.
            if (m_Throwable.isAttached == false)
            {
                if (isEnabled)
                {
                    // With trash mode on, the can is locked back into its slot; with it off, it
                    // becomes a dynamic body and falls freely.
                    StartCoroutine(LateLock());
                }
                else
                {
                    m_Throwable.rigidbody.isKinematic = false;
                }
            }
        }

        private IEnumerator LateLock()
        {
            // Waits for the end of the frame in which the drop happened, so the lock is applied
            // after the rest of that frame's updates.
            yield return new WaitForEndOfFrame();
            LockTrash();
        }

        public void LockTrash()
        {
            // Made kinematic before reparenting so physics does not pull the can out of the slot.
            m_Throwable.rigidbody.isKinematic = true;
            transform.SetParent(trashSlot.transform);
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = new Vector3(0, 80, 0);
            transform.localScale = Vector3.one;
        }

        public void EnableTrashState()
        {
            disabledState.SetActive(false);
            isEnabled = true;
        }

        public void DisableTrashState()
        {
            disabledState.SetActive(true);
            isEnabled = false;
        }

        /// <summary>
        /// Out-of-bounds handling sends the can back into its slot through LockTrash.
        /// </summary>
        public void OnOutOfBounds()
        {
            if (transform.parent != trashSlot)
            {
                LockTrash();
            }
        }
    }
}
