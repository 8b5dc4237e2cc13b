/*
 * Tracks what a VR hand hovers over and what it holds, and forwards per-frame input to those
 * objects. Each update the hand overlaps a sphere, picks the best Interactable by layer and then
 * distance, and drives begin, update and end calls on that target's IHandHoverHandler components.
 * Held objects form a stack in which only the last entry has focus and gets HandAttachedUpdate;
 * attaching and detaching fire IHandAttachHandler callbacks before the hand's own events. Hover
 * locking freezes the hovered target, and attachment locking drops every held object and refuses
 * new ones.
 */
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using BeauPools;
using UnityEngine;
using UnityEngine.Serialization;
using UpdateDispatching;
using Filament.Utils;

namespace Lorbetor
{
    public class Hand : MonoBehaviour, IUpdateHandler
    {
	    #region Types

	    /// <summary>
	    /// Flags are tested one by one with masked equality, so they combine freely; for example
	    /// SnapOnAttach | ParentToHand is 1 | 8 = 9, and 9 &amp; DetachOthers (2) is 0, so objects
	    /// already held stay attached.
	    /// </summary>
	    [System.Flags]
	    public enum AttachmentFlags : int
	    {
		    SnapOnAttach = (1 << 0),                 // The object should snap to the position of the specified attachment point on the hand. Defaults to the root of the hand.
		    DetachOthers = (1 << 1),                 // Other objects attached to this hand will be detached.
		    DetachFromOtherHand = (1 << 2),          // This object will be detached from the other hand.
		    ParentToHand = (1 << 3),                 // The object will be parented to the hand.
	    }

		/// <summary>
		/// One stack entry per held object. handlers is filled from the object's IHandAttachHandler
		/// components at attach time, and isParentedToHand tells DetachObject whether reparenting
		/// must be undone.
		/// </summary>
		public struct AttachedObject {
			public GameObject attachedObject;
            public Transform originalParent;
            public PooledList<IHandAttachHandler> handlers;
            public bool isParentedToHand;
        }

	    #endregion // Types

        #region Attachment Settings

        /// <summary>
        /// All four bits set, value 15; callers that pass their own value, such as 0, get none of
        /// this behavior.
        /// </summary>
        public const AttachmentFlags defaultAttachmentFlags = AttachmentFlags.SnapOnAttach
                                                          | AttachmentFlags.DetachOthers
                                                          | AttachmentFlags.DetachFromOtherHand
                                                          | AttachmentFlags.ParentToHand;

        #endregion // Attachment Settings

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field names when existing scenes
        /// and prefabs load.
        /// </summary>
        [SerializeField, FormerlySerializedAs("hoverSphereRadius")]
        private float m_HoverSphereRadius = 0.05f;
        [SerializeField, FormerlySerializedAs("hoverLayerMask")]
        private LayerMask m_HoverLayerMask = -1;

        /// <summary>
        /// May be left unassigned; the hoverSphereTransform getter then falls back to the hand's
        /// own transform.
        /// </summary>
        [SerializeField]
        protected Transform m_HoverSphereTransform;
        [SerializeField]
        private VelocityEstimator m_HoverSphereVelocityEstimator;
        [SerializeField, FormerlySerializedAs("tooltipUI")]
        private TooltipUI m_TooltipUI;

		/// <summary>
		/// Not serialized; assigned at runtime through the protected input setter.
		/// </summary>
		private VRHandInputDevice m_Input;

        /// <summary>
        /// Stack of held objects whose last element is the focused top. Entries whose GameObject
        /// was destroyed are only pruned when CleanUpAttachedObjectStack runs.
        /// </summary>
        protected List<AttachedObject> m_AttachedObjects = new List<AttachedObject>();
        /// <summary>
        /// Child created by EnsureAttachParent. ParentToHand puts objects under it, and
        /// SnapOnAttach then zeroes their pose relative to it.
        /// </summary>
        protected Transform m_AttachParent;
        protected ReadOnlyCollection<AttachedObject> m_AttachedObjectsReadOnly;

        private bool m_AttachmentLocked = false;

        /// <summary>
        /// Falls back to, and caches, the hand's own transform, so hover queries, grab anchors and
        /// the gizmo always have a point.
        /// </summary>
        public Transform hoverSphereTransform
        {
            get
            {
                if (m_HoverSphereTransform == null)
                {
                    m_HoverSphereTransform = this.transform;
                }

                return m_HoverSphereTransform;
            }
        }

        public VelocityEstimator hoverSphereVelocityEstimator {
            get { return m_HoverSphereVelocityEstimator; }
        }

        public float hoverSphereRadius {
            get { return m_HoverSphereRadius; }
        }

        public LayerMask hoverLayerMask {
            get { return m_HoverLayerMask; }
            set { m_HoverLayerMask = value; }
        }
        
        public TooltipUI tooltipUI {
            get { return m_TooltipUI; }
        }

        /// <summary>
        /// Each event fires after the matching per-component handler calls for the same change, so
        /// listeners see handlers already notified.
        /// </summary>
        public delegate void HandDelegate(Hand inHand);
        public event HandDelegate onInitialized;
        public event HandDelegate onHoverBegin;
        public event HandDelegate onHoverEnd;
        public event HandDelegate onAttach;
        public event HandDelegate onDetach;
        
		public bool initialized { get; protected set; }

        public virtual VRHandInputDevice input {
            get { return m_Input; }
            protected set { m_Input = value; }
        }

        /// <summary>
        /// Only the Hand category maps to this device; any other category returns null, which
        /// callers must handle.
        /// </summary>
        public virtual InputDevice GetControllerInput (TransmitterCategory inCategory) {
            switch (inCategory) {
                case TransmitterCategory.Hand: {
                    return m_Input;
                }

                default: {
                    return null;
                }
            }
        }

        /// <summary>
        /// When this shared flag is set, standardInteractions is false and all three button getters
        /// report false.
        /// </summary>
        public SharedFlag standardInteractionsDisabled { get; private set; } = new SharedFlag();
        public bool standardInteractions {
            get { return !standardInteractionsDisabled.value; }
        }

        /// <summary>
        /// Runtime only: never saved with the component, so it starts as None after every load.
        /// </summary>
        [System.NonSerialized]
        private TransmitterID m_CachedTransmitterID = TransmitterID.None;

        public TransmitterID cachedTransmitterID {
            get { return m_CachedTransmitterID; }
            set { m_CachedTransmitterID = value; }
        }

        /// <summary>
        /// The wrapper is created once over the live list, so it reflects later attaches and
        /// detaches rather than a snapshot.
        /// </summary>
        public ReadOnlyCollection<AttachedObject> attachedObjects
        {
            get
            {
                if (m_AttachedObjectsReadOnly == null)
                {
                    m_AttachedObjectsReadOnly = new ReadOnlyCollection<AttachedObject>(m_AttachedObjects);
                }

                return m_AttachedObjectsReadOnly;
            }
        }

        public bool attachmentLocked
        {
            // Locking detaches everything first, always taking index 0 because each DetachObject
            // removes that entry; while locked, AttachObject returns at once. Unlocking restores
            // nothing.
            set
			{
	            if (value)
	            {
		            while (m_AttachedObjects.Count > 0)
		            {
			            DetachObject(m_AttachedObjects[0].attachedObject);
		            }
	            }

                m_AttachmentLocked = value;
            }
            get { return m_AttachmentLocked; }
        }

        public bool hoverLocked { get; private set; } = false;

        private Interactable m_HoveringInteractable;
        public Interactable hoveringInteractable
        {
            // On a real change the old target's handlers get OnHandHoverEnd, then the new target's
            // IHandHoverHandler components are collected and get OnHandHoverBegin. The same value
            // is ignored, and hoverLocked is not checked here, which is how HoverLock can force a
            // target.
            set
            {
                if (m_HoveringInteractable != value)
                {
                    if (m_HoveringInteractable != null)
                    {
                        for (int i = 0; i < m_HoverHandlers.Count; ++i)
                        {
                            m_HoverHandlers[i].OnHandHoverEnd(this);
                        }

                        TryInvokeEvent(onHoverEnd);
                    }

                    m_HoveringInteractable = value;
                    // Cleared before refilling so the old target's handlers never receive updates
                    // meant for the new one, and a null target leaves the list empty.
                    m_HoverHandlers.Clear();

					if (m_HoveringInteractable != null)
					{
						m_HoveringInteractable.GetComponents(m_HoverHandlers);

						for (int i = 0; i < m_HoverHandlers.Count; ++i)
						{
							m_HoverHandlers[i].OnHandHoverBegin(this);
						}

                        TryInvokeEvent(onHoverBegin);
					}
                }
            }
            get { return m_HoveringInteractable; }
        }
        
        public virtual bool isEmpty
        {
            // Counts raw entries without pruning, so it can include objects destroyed since the
            // last cleanup.
            get { return m_AttachedObjects.Count == 0; }
        }

        public GameObject currentAttachedObject
        {
            get
            {
                // Pruning first guarantees the returned top object is alive or null.
                CleanUpAttachedObjectStack();
                if (m_AttachedObjects.Count > 0)
                {
                    return m_AttachedObjects[m_AttachedObjects.Count - 1].attachedObject;
                }

                return null;
            }
        }

        public Transform GetAttachmentTransform()
        {
            return m_AttachParent;
        }

		public bool IsAttached(GameObject inObject)
		{
			for (int i = 0; i < m_AttachedObjects.Count; ++i)
			{
				if (m_AttachedObjects[i].attachedObject == inObject)
				{
					return true;
				}
			}

			return false;
		}

        // attaches the object to the hand
        public virtual void AttachObject(GameObject objectToAttach, AttachmentFlags flags = defaultAttachmentFlags,
            string attachmentPoint = "")
        {
            // The steps below run in a fixed order: prune, remove any earlier entry for this
            // object, optionally drop the others, take focus from the old top, push the new entry,
            // then notify, fire onAttach and refresh hover.
            if (attachmentLocked)
            {
                return;
            }
            // Also created here in case an attach happens before Awake has run.
            EnsureAttachParent();

            // Make sure top object on stack is non-null
            CleanUpAttachedObjectStack();

            // Detach the object if it is already attached so that it can get re-attached at the top of the stack
            DetachObject(objectToAttach);

            // With flags 0, as Grabbable passes, nothing is detached and the new object stacks
            // above any existing ones.
            if ((flags & AttachmentFlags.DetachOthers) == AttachmentFlags.DetachOthers)
            {
                // Only one object can be attached at a time
                while (m_AttachedObjects.Count > 0)
                {
                    DetachObject(m_AttachedObjects[0].attachedObject);
                }
            }

            // Call this to let other scripts we've detached know we are no longer listening for input
            if (currentAttachedObject)
            {
                // The old top loses focus before the push; once the new entry is added it is no
                // longer last and stops receiving HandAttachedUpdate.
                var handlers = m_AttachedObjects[m_AttachedObjects.Count - 1].handlers;
                for (int i = 0; i < handlers.Count; ++i)
                {
                    handlers[i].OnHandFocusLost(this);
                }
            }

            AttachedObject attachedObject = new AttachedObject();
            attachedObject.attachedObject = objectToAttach;
            // Captured before any reparenting so DetachObject can put the object back where it
            // was.
            attachedObject.originalParent = objectToAttach.transform.parent;
            // Returned to its pool by Dispose in CleanUpAttachedObjectStack when the object has
            // been destroyed.
            attachedObject.handlers = PooledList<IHandAttachHandler>.Create();
            objectToAttach.GetComponents(attachedObject.handlers);

            if ((flags & AttachmentFlags.ParentToHand) == AttachmentFlags.ParentToHand)
            {
                objectToAttach.transform.parent = GetAttachmentTransform();
                attachedObject.isParentedToHand = true;
            }
            else
            {
                attachedObject.isParentedToHand = false;
            }
            // Pushed before snapping and callbacks, so OnAttachedToHand already sees this object
            // as currentAttachedObject.
            m_AttachedObjects.Add(attachedObject);

            // Zeroes the local pose: with ParentToHand the object lands exactly on the attach
            // parent; without it the zero is relative to the object's own parent.
            if ((flags & AttachmentFlags.SnapOnAttach) == AttachmentFlags.SnapOnAttach)
            {
                objectToAttach.transform.localPosition = Vector3.zero;
                objectToAttach.transform.localRotation = Quaternion.identity;
            }

            for (int i = 0; i < attachedObject.handlers.Count; ++i)
            {
                attachedObject.handlers[i].OnAttachedToHand(this);
            }
            
            TryInvokeEvent(onAttach);

			// Re-evaluates hover so the newly held interactable is excluded; it returns
			// immediately if a handler just hover-locked the hand.
			UpdateHovering();
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void TryInvokeEvent(HandDelegate inEvent) {
            if (inEvent != null) {
                inEvent(this);
            }
        }

        /// <summary>
        /// Events can only be raised inside their declaring class, so subclasses call this to raise
        /// onInitialized.
        /// </summary>
        protected void TryInvokeInitialized() {
            if (onInitialized != null) {
                onInitialized(this);
            }
        }

        // detach it from the hand
        public void DetachObject(GameObject objectToDetach, bool restoreOriginalParent = true)
        {
            // Pruning first keeps the index search and prevTopObject in step with live objects; an
            // object not in the stack only triggers this cleanup.
            CleanUpAttachedObjectStack();
            int index = m_AttachedObjects.FindIndex(l => l.attachedObject == objectToDetach);
            if (index != -1)
            {
                // Kept so focus is handed over only when the top actually changes.
                GameObject prevTopObject = currentAttachedObject;
                Transform parentTransform = null;

                //Reset all parenting information
                if (m_AttachedObjects[index].isParentedToHand)
                {
	                // When restoreOriginalParent is false, the parent becomes null, leaving the
	                // object at the scene root instead of under its old parent; entries not
	                // parented to the hand are never reparented.
	                if (restoreOriginalParent)
	                {
		                parentTransform = m_AttachedObjects[index].originalParent;
	                }

                    m_AttachedObjects[index].attachedObject.transform.parent = parentTransform;

                    //And set it to active in case someone has tried disabling the object
                    //We need everything to be active so that the attachments always remain in our wanted hierarchy
                    m_AttachedObjects[index].attachedObject.SetActive(true);
                }

                // Call this to let other scripts we've detached know we are no longer listening for input
                for (int i = 0; i < m_AttachedObjects[index].handlers.Count; ++i)
                {
                    // Handlers run while the entry is still in the stack, so Grabbable's removal
                    // logic sees the hand before it is gone.
                    m_AttachedObjects[index].handlers[i].OnDetachedFromHand(this);
                }

                m_AttachedObjects.RemoveAt(index);

                TryInvokeEvent(onDetach);

                // Call this to let other scripts we know we are listening for input
                GameObject newTopObject = currentAttachedObject;
                // Focus is reacquired only when the removal exposed a different top; removing a
                // buried entry leaves the top unchanged and fires nothing.
                if (newTopObject != null && newTopObject != prevTopObject)
                {
                    newTopObject.SetActive(true);
                    var handlers = m_AttachedObjects[m_AttachedObjects.Count - 1].handlers;
                    for (int i = 0; i < handlers.Count; ++i)
                    {
                        handlers[i].OnHandFocusAcquired(this);
                    }
                }
            }

            // Prunes again, which covers objects destroyed during the callbacks above.
            CleanUpAttachedObjectStack();
        }

        // Cleans up attached objects and removes them from this hand if their associated GameObject has been destroyed.
        private void CleanUpAttachedObjectStack()
        {
            // Walks backward so RemoveAt never shifts an unvisited entry past the index.
            for (int i = m_AttachedObjects.Count - 1; i >= 0; i--)
            {
                if (m_AttachedObjects[i].attachedObject == null)
                {
                    m_AttachedObjects[i].handlers.Dispose();
                    m_AttachedObjects.RemoveAt(i);
                }
            }
        }

        protected virtual void Awake ()
        {
        	EnsureAttachParent();
        }

        protected void EnsureAttachParent()
        {
            if (m_AttachParent == null)
            {
                // SetParent keeps the world pose by default, so the child keeps world scale one
                // while its position and rotation are then zeroed locally.
                m_AttachParent = new GameObject("AttachParent").transform;
                m_AttachParent.localScale = Vector3.one;
                m_AttachParent.SetParent(transform);
                m_AttachParent.localPosition = Vector3.zero;
                m_AttachParent.localRotation = Quaternion.identity;
            }
        }

        protected virtual void UpdateHovering()
        {
            // While locked, the forced target stays put and no overlap query runs.
            if (hoverLocked)
            {
                return;
            }

            float closestDistance = float.MaxValue;
            int highestLayer = 0;
            Interactable closestInteractable = null;

            int overlapCount;
            HoverOverlap(out overlapCount);

            // Iterate through all overlapping Colliders
            for (int colliderIndex = 0; colliderIndex < overlapCount; ++colliderIndex)
            {
                Collider collider = m_OverlapColliders[colliderIndex];
                Interactable contacting = collider.GetBehaviourInParent<Interactable>(true);
                // Only enabled Interactables found on the collider or its parents count.
                if (contacting == null || !contacting.enabled)
                    continue;

                // Don't let hover an interactable being held
                if (m_AttachedObjects.FindIndex(
                        l => l.attachedObject == contacting.gameObject) != -1)
                {
                    continue;
                }

                // Colliders above the active stack take priority.
                // If multiple Colliders are at the same stack position only run the 
                //  Logic for the one closest to the hand.
                int layer = collider.gameObject.layer;
                float distance = (contacting.transform.position - hoverSphereTransform.position).sqrMagnitude; // Taking Y into account as well!
                // A higher layer number always wins, and distance only breaks ties; for example a
                // layer 5 hit at squared distance 0.04 beats a layer 0 hit at 0.0001. Layer 0
                // candidates are compared against float.MaxValue, so the nearest one is still
                // chosen.
                if (highestLayer < layer || (layer == highestLayer && distance < closestDistance))
                {
                    highestLayer = layer;
                    closestDistance = distance;
                    closestInteractable = contacting;
                }
            }

            // Goes through the setter, so callbacks fire only on a change; finding nothing ends
            // the current hover.
            hoveringInteractable = closestInteractable;
        }

        /// <summary>
        /// Ranks raycast hits like UpdateHovering, by the Interactable's layer number and then hit
        /// distance, skipping objects this hand holds. If nothing qualifies, outInteractable is
        /// null and outDistance stays inMaxDist.
        /// </summary>
        public void InteractableRaycast(Ray inRay, float inMaxDist, int inMask, RaycastHit[] outHits, out Interactable outInteractable, out int outCount, out float outDistance)
        {
            int closestActiveStack = 0;
            outDistance = inMaxDist;

            // Trigger colliders count too, and hits beyond the array's length are dropped.
            outCount = Physics.RaycastNonAlloc(inRay, outHits, inMaxDist, inMask, QueryTriggerInteraction.Collide);
            outInteractable = null;

            int vrUILayer = Layers.vrUI;

            for (int i = 0; i < outCount; ++i) {
                RaycastHit hit = outHits[i];
                GameObject collider = hit.collider.gameObject;

                Interactable contacting = collider.GetBehaviourInParent<Interactable>(false);

                if (contacting == null)
                    continue;

                if (m_AttachedObjects.FindIndex(
                        l => l.attachedObject == contacting.gameObject) != -1)
                    continue;

                float hitDistance = hit.distance;

                int layer = contacting.gameObject.layer;
                // UI hits are treated as layer 0, the lowest priority.
                if (layer == vrUILayer)
                    layer = 0;

                // Unless the setting is on, a frozen hit is promoted to the frozenRod layer while
                // the active player is painting, on desktop or VR, which changes how it ranks.
                if (!GameSettings.properties.showRodXRays.Value) {
                    if (layer == Layers.frozen || collider.layer == Layers.frozen) {
                        DesktopTool activeDesktopTool = PlayerManager.desktopPlayer.tool;

                        bool shouldCountAsRodInteractable = (Platform.mode == PlatformMode.Desktop && activeDesktopTool != null && activeDesktopTool.toolType == DesktopTool.ToolType.Paint) ||
                                                            (Platform.mode == PlatformMode.VR && PlayerManager.vrPlayer.toolMode == VRToolMode.Paint);

                        if (shouldCountAsRodInteractable) {
                            layer = Layers.frozenRod;
                        }
                    }
                }

                // The loop keeps the best hit itself because the non-allocating raycast does not
                // return hits sorted by distance.
                if (closestActiveStack < layer || (layer == closestActiveStack && hitDistance < outDistance)) {
                    closestActiveStack = layer;
                    outInteractable = contacting;
                    outDistance = hitDistance;
                }
            }
        }

        /// <summary>
        /// The radius follows only the x component of the hand's lossy scale; for example 0.05 at
        /// scale 2 probes 0.1.
        /// </summary>
        public virtual Collider[] HoverOverlap(out int oCount)
        {
            // Find the scale of the Player Object to drag with this handObject down with when shrinking or growing
            float scale = this.transform.lossyScale.x;

            // Using OverlapSphereNonAlloc to reduce garbage collection costs for the many overlap comparisons that happen
            float scaledHoverRadius = hoverSphereRadius * scale;
            // At most the array's length of colliders, sixteen, is returned, and the rest are
            // ignored.
            oCount = Physics.OverlapSphereNonAlloc(hoverSphereTransform.position, scaledHoverRadius,
                m_OverlapColliders, hoverLayerMask.value);

            return m_OverlapColliders;
        }

        private List<IHandHoverHandler> m_HoverHandlers = new List<IHandHoverHandler>();
        protected Collider[] m_OverlapColliders = new Collider[16];

        /// <summary>
        /// Per-frame work comes from the UpdateContract registration, not from an Update method.
        /// </summary>
        protected virtual void OnEnable()
        {
            UpdateContract.RegisterUpdate(this);
        }

        protected virtual void OnDisable ()
        {
            UpdateContract.DeregisterUpdate(this);
            
            // Clearing the target ends hover on its handlers and drops any hover lock, so a
            // re-enabled hand starts unlocked.
            if (hoveringInteractable) {
                hoveringInteractable = null;
                hoverLocked = false;
            }
        }
        
        /// <summary>
        /// Hover is refreshed first, then only the top held object gets HandAttachedUpdate, then
        /// the hovered target's handlers get HandHoverUpdate.
        /// </summary>
        public void OnUpdate()
        {
			UpdateHovering();

            if (currentAttachedObject)
            {
                var handlers = m_AttachedObjects[m_AttachedObjects.Count - 1].handlers;
                for (int i = 0; i < handlers.Count; ++i)
                {
                    handlers[i].HandAttachedUpdate(this);
                }
            }

			if (hoveringInteractable)
			{
				// Count is re-read each pass: if a handler attaches here, HoverLock(null) clears
				// m_HoverHandlers and the loop stops early.
				for (int i = 0; i < m_HoverHandlers.Count; ++i)
				{
					m_HoverHandlers[i].HandHoverUpdate(this);
				}
			}
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.5f, 1, 0.5f, 0.9f);
            Gizmos.DrawWireSphere(hoverSphereTransform ? hoverSphereTransform.position : transform.position, hoverSphereRadius);
        }

        public void HoverLock(Interactable interactable)
        {
            // The lock is set before assigning, and UpdateHovering then skips itself, so the
            // target holds until HoverUnlock; HoverLock(null) ends hover and holds nothing.
            hoverLocked = true;
            hoveringInteractable = interactable;
        }

        public void HoverUnlock(Interactable interactable)
        {
            // Unlocks only when the argument is the current target, so Grabbable's
            // HoverUnlock(null) succeeds only while nothing is hovered.
            if (hoveringInteractable == interactable)
            {
                hoverLocked = false;
            }
        }

        public virtual bool GetStandardInteractionButtonDown () {
            // False when there is no input device or standard interactions are disabled, so
            // callers need no null check.
            return input != null && (standardInteractions && input.GetTriggerDown());
        }
        
        public virtual bool GetStandardInteractionButtonUp () {
            return input != null && (standardInteractions && input.GetTriggerUp());
        }
        
        public virtual bool GetStandardInteractionButton () {
            return input != null && (standardInteractions && input.GetTrigger());
        }

        /// <summary>
        /// No-op in this class; overrides may react to transmitter and paint-mode changes.
        /// </summary>
        public virtual void TransmitterActivated(Transmitter inTransmitter)
        { }

        public virtual void TransmitterDeactivated(Transmitter inTransmitter)
        { }

        public virtual void PaintModeActivated(PaintTool.PaintMode inPaintMode, PaintThemeManager inManager)
        { }

        public virtual void PaintToolModeDeactivated()
        { }
    }
}
