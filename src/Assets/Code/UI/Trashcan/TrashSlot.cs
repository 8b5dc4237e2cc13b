/*
 * Trash drop zone that shrinks and disposes of objects placed in it. Start wires a main AttachZone
 * and an optional quick zone. Both highlight the trash icon while something hovers, each has its
 * own attach rule, and an attach runs TryTrash. TryTrash disables the object's physics, plays the
 * trash sound and starts TrashAnim. TrashAnim shrinks the object inside a temporary scaler,
 * broadcasts Message.Trash, calls the object's Trash and destroys the scaler. Start must run
 * before anything is trashed, because it sets the default colors, audio object and messenger.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Beaudio;
using BeauCast;
using BeauRoutine;
using FilamentTutorial;
using UnityEngine;
using UnityEngine.UI;


namespace Lorbetor
{
    public class TrashSlot : MonoBehaviour
    {
        [SerializeField] private Color m_HighlightColor = Color.white;
        [SerializeField] private Color m_HighlightBackgroundColor = Color.white;
        [SerializeField] private GameObject m_TrashIcon = null;
        [SerializeField] private Image m_TrashSpriteIcon = null;
        [SerializeField] private Image m_TrashSpriteBackground = null;
        [SerializeField] private AudioEventID m_Trash = AudioEventID.Null;
        
        [SerializeField] private AttachZone m_AttachZone = null;
        [SerializeField] private AttachZone m_QuickTrash = null;

        
        /// <summary>
        /// Captured from the icon images in Start and restored when hovering ends or a trash is
        /// attempted.
        /// </summary>
        private Color m_DefaultColor;
        private Color m_DefaultBackgroundColor;

        private Messenger m_Messenger;

        private Routine m_TrashIconAnim;
        private AudioObject m_AudioObject;

        private bool m_Confirming;

        /// <summary>
        /// Broadcast on this object's Messenger, with the trashable as payload, just before its
        /// Trash is called.
        /// </summary>
        public static class Message
        {
            public static readonly MsgType<ITrashable> Trash = (MsgType<ITrashable>)MsgType.Declare<ITrashable>("TrashSlot.Trash")
                .Immediate().Discard();
        }

        private void Start()
        {
            m_AttachZone.onAttachObject += OnAttachTrashable;
            m_AttachZone.onDetachObject += OnDetachTrashable;
            m_AttachZone.canAttachDelegate = GetCanAttach;


            m_AttachZone.enabled = true;
            m_TrashIcon.SetActive(true);
            
            m_AttachZone.onObjectEnter += OnObjectEnter;
            m_AttachZone.onObjectExit += OnObjectExit;
            
            // The quick zone is optional and gets no detach handler.
            if (m_QuickTrash != null)
            {
                m_QuickTrash.onAttachObject += OnQuickAttachTrashable;
                m_QuickTrash.canAttachDelegate = GetQuickCanAttach;
                        
                m_QuickTrash.onObjectEnter += OnObjectEnter;
                m_QuickTrash.onObjectExit += OnObjectExit;
            }
            
            m_AudioObject = AudioObject.Require(this);

            m_DefaultColor = m_TrashSpriteIcon.color;
            m_DefaultBackgroundColor = m_TrashSpriteBackground.color;
            m_Messenger = Messenger.Require(this);
        }
        
        
        private void OnObjectEnter(Attachable inAttachle)
        {
            m_TrashSpriteIcon.color = m_HighlightColor;
            m_TrashSpriteBackground.color = m_HighlightBackgroundColor;
        }

        private void OnObjectExit(Attachable inAttachable)
        {
            // Keeps the highlight while the leaving object is now held by either zone or anything
            // still hovers over one. For example, an object passing from the quick zone into the
            // main one leaves the highlight on.
            if (inAttachable.activeZone != m_AttachZone && m_AttachZone.hoverObjectCount == 0 &&
                inAttachable.activeZone != m_QuickTrash)
            {
                if (m_QuickTrash == null || m_QuickTrash.hoverObjectCount == 0)
                {
                    m_TrashSpriteIcon.color = m_DefaultColor;
                    m_TrashSpriteBackground.color = m_DefaultBackgroundColor;
                }
            }
        }
        
        /// <summary>
        /// Same rule as GetCanAttach, except that a robot with more than one part is only taken
        /// while the main zone holds nothing.
        /// </summary>
        private bool GetQuickCanAttach(Attachable inAttachable)
        {
            Robot robot = inAttachable.GetComponent<Robot>();
            if (robot)
            {
                return !robot.isBroken &&
                    robot.throwable.followHand &&
                    (robot.parts.Count == 1 || m_AttachZone.attachedObject == null);
            }

            // RoBit objects are accepted even without an ITrashable, but TryTrash still refuses
            // them unless one is found.
            if (inAttachable.GetComponent<RoBit>())
            {
                return true;
            }
            
            return inAttachable.GetComponent<ITrashable>() != null;
        }

        private void OnQuickAttachTrashable(Attachable inShrinkable)
        {
            TryTrash(m_QuickTrash, inShrinkable, true);
        }
        
        private bool GetCanAttach(Attachable inAttachable)
        {
            Robot robot = inAttachable.GetComponent<Robot>();
            if (robot)
            {
                // A robot must be intact and following the hand.
                return !robot.isBroken && robot.throwable.followHand;
            }

            if (inAttachable.GetComponent<RoBit>())
            {
                return true;
            }
            
            return inAttachable.GetComponent<ITrashable>() != null;
        }

        private void OnAttachTrashable(Attachable inShrinkable)
        {
            TryTrash(m_AttachZone, inShrinkable, false);
        }

        private void OnDetachTrashable(Attachable inShrinkable, Hand inHand)
        {
            // If an object leaves the main zone during a confirmation, the open confirmation panel
            // is closed and the flag cleared.
            if (m_Confirming)
            {
                ConfirmPanel currentPanel = ConfirmPanelGetter.current;
                if (currentPanel != null)
                    currentPanel.Close();
                m_Confirming = false;   
            }
        }
        
        private void TryTrash(AttachZone inZone, Attachable inShrinkable, bool quickTrash)
        {
            ITrashable trashable = null;
            if (inShrinkable.grabbable is Throwable throwable)
            {
                // Every caught throwable is marked floating, whether or not it turns out to be
                // trashable.
                throwable.isFloating = true;
            }

            trashable = inShrinkable.GetComponent<ITrashable>();

            if (TryTrash(trashable, quickTrash))
            {
                // On success the Attachable is disabled and released from the zone that caught it.
                inShrinkable.enabled = false;
                inZone.TryDetachObject(null);
            }
        }

        public bool TryTrash(ITrashable trashable, bool quick)
        {
            // The highlight is cleared on every attempt, even one that is refused.
            m_TrashSpriteIcon.color = m_DefaultColor;
            m_TrashSpriteBackground.color = m_DefaultBackgroundColor;

            if (trashable != null && trashable.isTrashable)
            {
                trashable.OnWillTrash();
                // Physics is switched off before the animation so the object neither falls nor
                // collides while it shrinks.
                Rigidbody rb = (trashable as Component).GetComponent<Rigidbody>();
                if (rb)
                {
                    rb.detectCollisions = false;
                    rb.isKinematic = true;
                }
                
                AudioEngine.PostEvent(m_Trash, m_AudioObject);   

                Routine.Start(this, TrashAnim(trashable, quick));
                return true;
            }

            return false;
        }

        private IEnumerator TrashAnim(ITrashable trashable, bool quick)
        {
            Component component = trashable as Component;
            Transform parent = component.transform.parent;
            
            // A fresh scaler is made for each call, so several objects can be trashed at once.
            // Placing it at the object's trash anchor makes the object shrink around that point.
            Transform scaler = new GameObject("TrashScaler").transform;
            scaler.SetParent(transform, false);
            
            scaler.position = component.transform.TransformPoint(trashable.trashAnchor);
            scaler.localScale = Vector3.one;
            component.transform.SetParent(scaler);
            
            // Quick trashing shrinks in place to 0.1 scale over 0.4 seconds; the normal path also
            // pulls the object to the slot's origin in the same time.
            if (quick)
            {
                yield return scaler.ScaleTo(0.1f, 0.4f, Axis.XYZ).Ease(Curve.BackIn);
            }
            else
            {
                yield return Routine.Combine(
                    scaler.MoveTo(Vector3.zero, 0.4f, Axis.XYZ, Space.Self).Ease(Curve.BackIn),
                    scaler.ScaleTo(0.1f, 0.4f, Axis.XYZ).Ease(Curve.BackIn)
                );
            }

            // Listeners receive the message before the object's Trash runs.
            m_Messenger.Broadcast(Message.Trash, trashable);
            trashable.Trash();

            AudioEngine.PostEvent(-181952935);

            // Destroying the scaler also destroys whatever is still parented under it.
            Destroy(scaler.gameObject);
        }

        private IEnumerator ShowTrashIcon()
        {
            m_TrashIcon.SetActive(true);
            yield return m_TrashIcon.transform.ScaleTo(0.4f, 0.4f, Axis.XYZ).Ease(Curve.BackOut);
        }

        private IEnumerator hideTrashIcon()
        {
            yield return m_TrashIcon.transform.ScaleTo(0.01f, 0.2f, Axis.XYZ).Ease(Curve.BackIn);
            m_TrashIcon.SetActive(false);
        }
    }
}
