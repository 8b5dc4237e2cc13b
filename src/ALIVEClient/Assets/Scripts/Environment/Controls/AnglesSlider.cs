/*
 * Drives a two-handle angle range control. The min value is kept in −180..0 degrees and the max
 * value in 0..180. Each value places its handle on a circle of m_Radius and sets a radial fill.
 * Input can come from VR hands (hover, then attach and drag while the button is held), from
 * desktop pointer hover and drag, and from increment, copy and paste tools. All of it passes
 * through shared hover and drag helpers that pick the nearest handle, and then through
 * TrySetValueAndInvoke, which clamps the value, moves the handle and fires the change events.
 * Copy, paste and increment read m_Hand's position to choose the min (left, x < 0) or max side, so
 * they need a hovering hand.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;

namespace Lorbetor
{
	public class AnglesSlider : MonoBehaviour, IHoverToolProvider, ICopyPasteHandler, IIncrementHandler, IHandHoverHandler, IHandAttachHandler, IBeginDragHandler,
		IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler {
        public UnityEvent onBeginEdit = new UnityEvent();
        public UnityEvent onEndEdit = new UnityEvent();

        /// <summary>
        /// Distance from the centre at which both handles are placed; dragging uses only the
        /// direction, so it does not affect the angle chosen.
        /// </summary>
        [SerializeField, FormerlySerializedAs("radius")] float m_Radius = 1f;

        [SerializeField, FormerlySerializedAs("minHandle")]
        Transform m_MinHandle;
        [SerializeField, FormerlySerializedAs("minRenderer")]
        Renderer m_MinRenderer;
		[SerializeField, FormerlySerializedAs("maxHandle")]
        Transform m_MaxHandle;
        [SerializeField, FormerlySerializedAs("maxRenderer")]
        Renderer m_MaxRenderer;

		[SerializeField, FormerlySerializedAs("minFill")]
        Image m_MinFill;
        [SerializeField, FormerlySerializedAs("maxFill")]
        Image m_MaxFill;

		[SerializeField] Material m_HandleMaterial;
		[SerializeField] Material m_HandleHighlightMaterial;

        public SliderEvent onMinValueChanged = new SliderEvent();
		public SliderEvent onMaxValueChanged = new SliderEvent();

		/// <summary>
		/// The min value is stored as a non-positive angle and the max as a non-negative one; every
		/// setter clamps to keep this.
		/// </summary>
		float m_MinValue = -45;
		float m_MaxValue = 45;
		float m_Increment = 1;

		/// <summary>
		/// The handle being dragged, or null when no drag is active; the mouse hover routine does
		/// not highlight while it is set.
		/// </summary>
		Transform m_ActiveHandle;
		/// <summary>
		/// Handle position minus grab point, captured when a drag begins; only the hand-attached
		/// update adds it back, so mouse drags ignore it.
		/// </summary>
		Vector2 m_Offset;
		/// <summary>
		/// Stops a button press during hover from attaching again while already attached.
		/// </summary>
		bool m_IsAttached;
		/// <summary>
		/// The first hand to hover; other hands are ignored until it leaves, and the copy, paste
		/// and increment handlers dereference it.
		/// </summary>
		Hand m_Hand;

		Routine m_HoverRoutine;

		public Transform minHandle { get { return m_MinHandle; } }
		public Transform maxHandle { get { return m_MaxHandle; } }
		public Image minFill { get { return m_MinFill; } }
		public Image maxFill { get { return m_MaxFill; } }
		public float minValue { get { return m_MinValue; }
			set {
				// The value is rounded to the increment and then clamped, without firing
				// onMinValueChanged; for example, −200 becomes −180.
				m_MinValue = Mathf.Clamp(MathUtil.RoundToNearest(value, m_Increment), -180, 0);
				UpdateMinHandle();
			} }
		public float maxValue { get { return m_MaxValue; }
			set {
				m_MaxValue = Mathf.Clamp(MathUtil.RoundToNearest(value, m_Increment), 0, 180);
				UpdateMaxHandle();
			} }
		public float increment { get { return m_Increment; }
			set {
				// Reassigning through the setters re-rounds both current values to the new
				// increment and moves both handles.
				m_Increment = value;
				minValue = m_MinValue;
				maxValue = m_MaxValue;
			} }
		
		#region Unity Events

		private void OnDisable()
		{
			// Drops the hovering hand and removes any highlight, so no handle stays highlighted
			// after re-enabling.
			m_Hand = null;
			if (m_MinRenderer) {
				m_MinRenderer.sharedMaterial = m_HandleMaterial;
			}
			if (m_MaxRenderer) {
				m_MaxRenderer.sharedMaterial = m_HandleMaterial;
			}
		}

		#endregion

		public void SetValuesWithoutNotify(float inMin, float inMax, float inIncrement, bool round = true)
		{
			// The increment is set before the values so their rounding uses the new step; no
			// change events are fired.
			m_Increment = inIncrement;
			SetMinValueWithoutNotify(inMin, round);
			SetMaxValueWithoutNotify(inMax, round);
		}

		public void SetMinValueWithoutNotify(float inValue, bool round = true) {
			// With round false, the exact value is kept but still clamped.
			float newValue = round ? MathUtil.RoundToNearest(inValue, m_Increment) : inValue;
			m_MinValue = Mathf.Clamp(newValue, -180, 0);
			UpdateMinHandle();
		}

		public void SetMaxValueWithoutNotify(float inValue, bool round = true) {
			float newValue = round ? MathUtil.RoundToNearest(inValue, m_Increment) : inValue;
			m_MaxValue = Mathf.Clamp(newValue, 0, 180);
			UpdateMaxHandle();
		}

		void UpdateMinHandle() {
			Vector2 vec = MathUtil.DegreeToVector2(m_MinValue) * m_Radius;
			// The x and y are swapped so placement matches the Atan2(x, y) angle used when
			// dragging: 0° points along +y and positive angles lean toward +x.
			m_MinHandle.localPosition = new Vector3(vec.y, vec.x);

			UpdateFill();
		}

		void UpdateMaxHandle() {
			Vector2 vec = MathUtil.DegreeToVector2(m_MaxValue) * m_Radius;
			m_MaxHandle.localPosition = new Vector3(vec.y, vec.x);

			UpdateFill();
		}

		void UpdateFill() {
			// Fills are fractions of a full circle: min −90 gives 0.25 and max 180 gives 0.5.
			m_MinFill.fillAmount = -m_MinValue / 360;
			m_MaxFill.fillAmount = m_MaxValue / 360;
		}

		#region IHandHoverHandler

		public void OnHandHoverBegin(Hand hand) {
			if (m_Hand == null) {
				m_Hand = hand;
				OnHoverBegin();
			}
		}

		public void OnHandHoverEnd(Hand hand) {
			if (m_Hand == hand) {
				m_Hand = null;
				OnHoverEnd();
			}
		}

		/// <summary>
		/// Called every Update() while a Hand is hovering over this object
		/// </summary>
		/// <param name="hand">The hand interacting with this object</param>
		public void HandHoverUpdate(Hand hand) {
			// A button press while hovering attaches the object to the hand; the drag then begins
			// in OnAttachedToHand, and this frame skips the highlight update.
			if (hand.GetStandardInteractionButtonDown() && !m_IsAttached) {
				hand.AttachObject(gameObject, Hand.AttachmentFlags.DetachFromOtherHand, "");

                return;
			}

			Vector3 handPos = transform.InverseTransformPoint(hand.hoverSphereTransform.position);
			OnHoverUpdate(handPos);
		}

		#endregion //IHandHoverHandler

		#region IHandAttachHandler

        public void OnAttachedToHand(Hand hand) {
			m_IsAttached = true;
            hand.HoverLock(null);

			// The drag starts at the hand's local position, which decides which handle is grabbed.
			var handPos = transform.InverseTransformPoint(hand.hoverSphereTransform.position);
			OnDragBegin(handPos);
		}

		/// <summary>
		/// Called every Update() while this GameObject is attached to the hand
		/// </summary>
		/// <param name="hand">The hand that the GameObject is attached to</param>
		public void HandAttachedUpdate(Hand hand) {
			if (hand.GetStandardInteractionButton()) {
				// Adding the stored offset keeps the grab point's relation to the handle instead
				// of snapping the direction to the raw hand position.
				var handPos = transform.InverseTransformPoint(hand.hoverSphereTransform.position) + (Vector3)m_Offset;
				OnDragUpdate(hand, handPos);
            } else {
                // Releasing the button detaches the object; the drag is finished in
                // OnDetachedFromHand.
                hand.DetachObject(gameObject, false);
            }
		}

		/// <summary>
		/// Called when this GameObject is detached from the hand
		/// </summary>
		/// <param name="hand">The hand that was previously attached to this GameObject</param>
		public void OnDetachedFromHand(Hand hand) {
            OnDragEnd();
			m_IsAttached = false;
            hand.HoverUnlock(null);
		}

        public void OnHandFocusAcquired(Hand inHand)
        {
        }

        public void OnHandFocusLost(Hand inHand)
        {
        }
		#endregion

		#region IPointerEnterHandler, IPointerExitHandler

		void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) {
			// Hand pointers reuse the hand hover path and switch the hand's tool to the increment
			// tool. Other pointers start a per-frame routine that highlights from the mouse
			// position.
			if (eventData.IsHandPointer())
			{
				VRHandBase hand = eventData.GetHand();
				OnHandHoverBegin(hand);
				hand.UI.tool = ((IHoverToolProvider)this).GetHoverTool();
            } else {
                // Replace stops any earlier hover routine, so only one runs at a time.
                m_HoverRoutine.Replace(this, HoverRoutine());
				OnHoverBegin();
			}
		}

		IEnumerator HoverRoutine() {
			while (true) {
				if (m_ActiveHandle == null) {
					Vector2 handPost;
					// A null camera converts the mouse position as for a screen-space overlay
					// canvas.
					RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Input.mousePosition, null, out handPost);
					OnHoverUpdate(handPost);
				}

				yield return null;
			}
		}

		void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
			if (eventData.IsHandPointer()) {
				VRHandBase hand = eventData.GetHand();
				VRPlayerContext activeContext = PlayerManager.vrPlayer.activeContext;
				// Restores the active context's default tool in place of the increment tool set on
				// enter.
				hand.UI.tool = activeContext.GetDefaultTool(hand);
				OnHandHoverEnd(hand);
			} else {
				m_HoverRoutine.Stop();
				OnHoverEnd();
			}
		}

		#endregion

		#region IBeginDragHandler, IDragHandler, IEndDragHandler

		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
			// Clears the hover highlight, because the drag takes over from hovering.
			OnHoverEnd();

			Vector2 handPost;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, eventData.position, eventData.pressEventCamera, out handPost);
			OnDragBegin(handPost);
		}

		void IDragHandler.OnDrag(PointerEventData eventData) {
			Vector2 handPost;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, eventData.position, eventData.pressEventCamera, out handPost);
			// No hand is passed, so mouse drags never trigger a haptic pulse.
			OnDragUpdate(null, handPost);
		}

		void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
			OnDragEnd();
		}

		#endregion

		void OnHoverBegin() {
		}

		void OnHoverUpdate(Vector2 handPos) {
			Renderer closest, other;
			GetRenderers(handPos, out closest, out other);

			if (closest != null) {
				closest.sharedMaterial = m_HandleHighlightMaterial;
			}
			if (other != null) {
				other.sharedMaterial = m_HandleMaterial;
			}
		}

		void OnHoverEnd() {
			if (m_MinRenderer != null) {
				m_MinRenderer.sharedMaterial = m_HandleMaterial;
			}
			if (m_MaxRenderer != null) {
				m_MaxRenderer.sharedMaterial = m_HandleMaterial;
			}
		}

		void OnDragBegin(Vector2 handPos) {
			// Picks the nearer handle by squared distance, with ties going to max. For example,
			// with a point at (0.5, 0.5), min at (−0.7, 0.7) gives 1.48 and max at (0.7, 0.7)
			// gives 0.08, so max is grabbed.
			m_ActiveHandle = (handPos - (Vector2)m_MinHandle.localPosition).sqrMagnitude < (handPos - (Vector2)m_MaxHandle.localPosition).sqrMagnitude ? m_MinHandle : m_MaxHandle;
			m_Offset = m_ActiveHandle.localPosition - (Vector3)handPos;

            if (onBeginEdit != null) {
                onBeginEdit.Invoke();
			}
		}

		void OnDragUpdate(Hand hand, Vector2 handPos) {
			Vector2 rot = handPos.normalized * m_Radius;

			// A min handle dragged into the right half is pinned to a direction just left of
			// vertical. Atan2(−0.0001, ±1) gives about −0.006° or about −180°, so it sticks at 0
			// or −180.
			if (m_ActiveHandle == m_MinHandle && rot.x > 0f) {
				rot = new Vector2(-0.0001f, rot.y < 0f ? -1f : 1f);
			} else if (m_ActiveHandle == m_MaxHandle && rot.y < 0f && rot.x < 0f) {
				rot = new Vector2(0f, rot.y < 0f ? -1f : 1f);
			}

			// Measures the angle from +y toward +x; for example, direction (0.7, 0.7) gives 45°,
			// which is then rounded to the increment.
			float newValue = MathUtil.RoundToNearest(Mathf.Atan2(rot.x, rot.y) * Mathf.Rad2Deg, m_Increment);
			TrySetValueAndInvoke(hand, m_ActiveHandle, newValue);
		}

		void OnDragEnd() {
			// Clearing the handle lets the mouse hover routine resume highlighting.
			m_ActiveHandle = null;
			if (onEndEdit != null) {
                onEndEdit.Invoke();
			}
		}

		void GetRenderers(Vector2 handPos, out Renderer closest, out Renderer other) {
			// Uses the same nearest-handle rule as OnDragBegin, so the highlighted handle is the
			// one a drag would grab.
			if ((handPos - (Vector2)m_MinHandle.localPosition).sqrMagnitude < (handPos - (Vector2)m_MaxHandle.localPosition).sqrMagnitude) {
				closest = m_MinRenderer;
				other = m_MaxRenderer;
			} else {
				closest = m_MaxRenderer;
				other = m_MinRenderer;
			}
		}

		/// <summary>
		/// Clamps but does not round, so callers round first. A null hand is allowed and only skips
		/// the haptic pulse.
		/// </summary>
		void TrySetValueAndInvoke(Hand hand, Transform handle, float angle) {
			if (handle == m_MinHandle) {
				float newValue = Mathf.Clamp(angle, -180, 0);
				// Events and haptics fire only when the clamped value changes, so frames that land
				// on the same step stay silent.
				if (m_MinValue != newValue) {
					m_MinValue = newValue;
					UpdateMinHandle();
					
					if (hand?.input != null) {
						hand.input.TriggerHapticPulse(0.02f);
					}

                    onMinValueChanged.Invoke(newValue);
				}
			} else {
				float newValue = Mathf.Clamp(angle, 0, 180);
				if (m_MaxValue != newValue) {
					m_MaxValue = newValue;
					UpdateMaxHandle();
					
					if (hand?.input != null) {
						hand.input.TriggerHapticPulse(0.02f);
					}

                    onMaxValueChanged.Invoke(newValue);
				}
			}
		}

		#region IHoverToolProvider

		VRTool IHoverToolProvider.GetHoverTool() {
			return new IncrementTool(this, this);
		}

		#endregion // IHoverToolProvider

		#region ICopyPasteHandler

		void ICopyPasteHandler.Copy()
		{
			// Without a numpad keyboard there is no pasteboard, and nothing is copied.
			Keyboard keyboard = Singleton<KeyboardManager>.I.GetKeyboard(Keyboard.Mode.Numpad);
			if (keyboard == null) {
				return;
			}

			Vector3 handPos = transform.InverseTransformPoint(m_Hand.hoverSphereTransform.position);
			// The left half copies min as a positive magnitude (−30 becomes "30"); the right half
			// copies max.
			if (handPos.x < 0) {
				keyboard.pasteboard = Mathf.Abs(m_MinValue).ToString();
			} else {
				keyboard.pasteboard = m_MaxValue.ToString();
			}
		}

		void ICopyPasteHandler.Paste()
		{
			Keyboard keyboard = Singleton<KeyboardManager>.I.GetKeyboard(Keyboard.Mode.Numpad);
			if (keyboard == null) {
				return;
			}

			Vector3 handPos = transform.InverseTransformPoint(m_Hand.hoverSphereTransform.position);
			float newValue;
			// Unparsable text is ignored. The magnitude is used, so pasting "45" or "−45" on the
			// left sets min to −45.
			if (float.TryParse(keyboard.pasteboard, out newValue)) {
				newValue = MathUtil.RoundToNearest(Mathf.Abs(newValue), m_Increment);
				if (handPos.x < 0) {
					TrySetValueAndInvoke(m_Hand, m_MinHandle, -newValue);
				} else {
					TrySetValueAndInvoke(m_Hand, m_MaxHandle, newValue);
				}
			}
		}

		#endregion // ICopyPasteHandler

		void IIncrementHandler.Increment() {
			var handPos = transform.InverseTransformPoint(m_Hand.hoverSphereTransform.position);
			if (handPos.x < 0) {
				// Increment moves min toward 0 and max toward 180; for example, min −30 with step
				// 5 becomes −25. At a clamp limit the value does not change, so no event fires.
				TrySetValueAndInvoke(m_Hand, m_MinHandle, MathUtil.RoundToNearest(m_MinValue + m_Increment, m_Increment));
            } else {
				TrySetValueAndInvoke(m_Hand, m_MaxHandle, MathUtil.RoundToNearest(m_MaxValue + m_Increment, m_Increment));
            }
		}

        void IIncrementHandler.Decrement() {
            var handPos = transform.InverseTransformPoint(m_Hand.hoverSphereTransform.position);
            if (handPos.x < 0) {
                // Decrement moves min toward −180 and max toward 0.
                TrySetValueAndInvoke(m_Hand, m_MinHandle, MathUtil.RoundToNearest(m_MinValue - m_Increment, m_Increment));
            } else {
                TrySetValueAndInvoke(m_Hand, m_MaxHandle, MathUtil.RoundToNearest(m_MaxValue - m_Increment, m_Increment));
            }
        }

        /// <summary>
        /// Serializable so the float event's listeners can be set in the inspector.
        /// </summary>
        [Serializable]
        public sealed class SliderEvent : UnityEvent<float>
        { }
    }
}
