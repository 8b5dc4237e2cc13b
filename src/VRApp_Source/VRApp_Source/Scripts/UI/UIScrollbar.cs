/*
 * Lets a VR hand drag a horizontal scrollbar or step it, writing the result to the ScrollRect's
 * horizontal normalized position. Pressing the interaction button while hovering attaches this
 * object to the hand. While attached, the hover sphere's position mapped into sliderArea's local
 * space sets the value until the button is released and the object detaches. Hovering tints the
 * handle, and each scrollbar value change sends a short haptic pulse to the attached hand.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Lorbetor
{
	[RequireComponent(typeof(Interactable), typeof(Scrollbar))]
	public class UIScrollbar : MonoBehaviour, IHoverToolProvider, IIncrementHandler, IHandHoverHandler, IHandAttachHandler
	{
		public RectTransform sliderArea;
		public float trackpadIncrement = 0.10f;
		public ScrollRect scrollView;
		
		[SerializeField]
		private Color m_HighlightedColor = Color.yellow;

		[SerializeField, HideInInspector]
		private Scrollbar m_Scrollbar;
		[SerializeField]
		private BoxCollider m_HandleCollider;
		
		[SerializeField]
		private ColorPropertyBlock m_HandleColor;

		private Vector3 m_Offset;
		private Hand m_Hand;

		private void OnValidate()
		{
			m_Scrollbar = GetComponent<Scrollbar>();
		}

		private void Awake()
		{
			m_Scrollbar.onValueChanged.AddListener(OnScrollbarChanged);
		}
		
		public void OnHandHoverBegin(Hand inHand)
		{
			m_HandleColor.color = m_HighlightedColor;
		}

		public void OnHandHoverEnd(Hand inHand)
		{
			m_HandleColor.color = Color.white;
		}

		/// <inheritdoc />
		public void HandHoverUpdate(Hand hand)
		{
			// A hand attaches only when no hand is attached yet.
			if (m_Hand == null && hand.GetStandardInteractionButtonDown())
			{
				hand.AttachObject(gameObject, Hand.AttachmentFlags.DetachFromOtherHand, "");
			}
		}

		public void OnAttachedToHand(Hand hand)
		{
			hand.HoverLock(null);

			m_Hand = hand;

			Vector3 hIntersectionPoint = hand.hoverSphereTransform.position;
			Vector3 lIntersectionPoint = sliderArea.InverseTransformPoint(hIntersectionPoint);

			// Offset from the grab point to the handle. HandAttachedUpdate adds its x, so grabbing
			// the handle near an edge moves it without a jump.
			m_Offset = m_Scrollbar.handleRect.localPosition - lIntersectionPoint;

			Bounds handleBounds = new Bounds(m_HandleCollider.center, m_HandleCollider.size);
			Vector3 localPoint = m_HandleCollider.transform.InverseTransformPoint(hIntersectionPoint);

			// A grab outside the handle jumps straight to the grab point with no offset. For
			// example, xMin -50, width 100 and x 0 give (0+50)/100 = 0.5.
			if (!handleBounds.Contains(localPoint))
			{
				m_Offset.x = 0;
				Rect r = sliderArea.rect;
				float val = (Mathf.Clamp(lIntersectionPoint.x, r.xMin, r.xMax) - r.xMin) / r.width;
				TrySetValue(hand, val);
			}
		}

		public void HandAttachedUpdate(Hand hand)
		{
			if (!hand.GetStandardInteractionButton())
			{
				hand.DetachObject(gameObject,false);
				return;
			}

			Vector3 intersectionPoint = sliderArea.InverseTransformPoint(hand.hoverSphereTransform.position);

			var handleRect = m_Scrollbar.handleRect.rect;
			
			float handleWidthOffset = handleRect.size.x*0.5f;

			Rect r = sliderArea.rect;
			// The track is narrowed by half a handle on each side so the handle's center stays
			// inside it. With width 100 and a 20-wide handle, the usable span is 80 units starting
			// at xMin+10.
			r.xMin += handleWidthOffset;
			r.xMax -= handleWidthOffset;

			float val = (Mathf.Clamp(intersectionPoint.x + m_Offset.x, r.xMin, r.xMax) - r.xMin) / r.width;

			TrySetValue(hand, val);
		}

		private void TrySetValue(Hand hand, float val)
		{
			// The value is clamped to 0..1 and then passed to MathUtil.RoundToNearest with a step
			// of 1/(numberOfSteps-1), for example 0.25 for 5 steps.
			val = MathUtil.RoundToNearest(Mathf.Clamp01(val), 1/(m_Scrollbar.numberOfSteps - 1f));

			if (scrollView.horizontalNormalizedPosition != val)
			{
				scrollView.horizontalNormalizedPosition = val;
			}
		}

		public void OnDetachedFromHand(Hand hand)
		{
			hand.HoverUnlock(null);
			m_Hand = null;
		}

		public void OnHandFocusAcquired(Hand inHand)
		{
		}

		public void OnHandFocusLost(Hand inHand)
		{
		}

		private void OnScrollbarChanged(float value)
		{
			if (m_Hand && m_Hand.input != null)
			{
				m_Hand.input.TriggerHapticPulse(0.02f);
			}
		}

		public VRTool GetHoverTool()
		{
			return new ScrollbarTool(this);
		}

		public void Increment()
		{
			// Moves one scrollbar step, which TrySetValue then clamps to 0..1.
			TrySetValue(m_Hand, scrollView.horizontalNormalizedPosition + (1f / (m_Scrollbar.numberOfSteps - 1)));
		}

		public void Decrement()
		{
			TrySetValue(m_Hand, scrollView.horizontalNormalizedPosition - (1f / (m_Scrollbar.numberOfSteps - 1)));
		}
	}
}
