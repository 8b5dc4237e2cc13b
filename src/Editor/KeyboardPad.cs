/*
 * Runs a VR keypad that hands type on by hovering. Each hovering hand gets a TypingHand. The first
 * hand to arrive starts UpdateRoutine and the last to leave stops it. Every frame the routine
 * picks a cursor for each hand: its hover sphere, or a shared trackpad cursor driven by the
 * touchpad axis on hands without a joystick. It then finds the key under or nearest that cursor,
 * highlights it, and raises onKeyDown on a press or on auto-repeat while held. Only one hand owns
 * the trackpad cursor at a time, and the trackpadHand setter locks and unlocks that hand's hover.
 */
using BeauRoutine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    [RequireComponent(typeof(Interactable))]
    public class KeyboardPad : MonoBehaviour, IHandHoverHandler
    {
        public delegate void OnKeyDelegate(KeyboardKey inKey);
        public delegate void OnHoverBeginDelegate();

        public event OnKeyDelegate onKeyDown;
        public event OnHoverBeginDelegate onHoverBegin;

        /// <summary>
        /// Per-hand typing state. startedInside is true only after a press began on the current
        /// key, and it is cleared whenever the hand moves to another key, so held repeats only fire
        /// on the key where the press started.
        /// </summary>
        private class TypingHand
        {
            public VRHandBase hand;
            public bool startedInside;
            private KeyboardKey m_CurrentKey;
            public KeyboardKey currentKey
            {
                get { return m_CurrentKey; }
                set
                {
                    // Each hand keeps one highlighted key: the old key is unhighlighted before the
                    // new one is lit, and entering a key gives a short haptic pulse.
                    if(value != m_CurrentKey)
                    {
                        if (m_CurrentKey)
                        {
                            m_CurrentKey.isHighlighted = false;
                        }

                        m_CurrentKey = value;

                        if (m_CurrentKey)
                        {
                            m_CurrentKey.isHighlighted = true;
                            if (hand.input != null) {
                                hand.input.TriggerHapticPulse(0.02f);
                            }
                        }
                    }
                }
            }
        }

        private List<TypingHand> m_Hands = new List<TypingHand>();

        [SerializeField]
        private KeyboardKey[] m_Keys;

        [SerializeField, HideInInspector]
        private Interactable m_Interactable;

        [SerializeField, HideInInspector]
        private Collider m_Collider;

        [SerializeField]
        private RectTransform m_KeysTransform;

        [SerializeField]
        private Transform m_TrackpadCursor;

        private Routine m_Routine;

        private VRHandBase m_TrackpadHand;

        public bool interactable
        {
            get { return m_Collider.enabled; }
            set { m_Collider.enabled = value; }
        }

        /// <summary>
        /// Taking ownership locks the hand's hover on this Interactable and hides its sphere so
        /// only the trackpad cursor shows. Releasing undoes both, and the cursor is shown only
        /// while some hand owns it.
        /// </summary>
        private VRHandBase trackpadHand  {
            get { return m_TrackpadHand; }
            set
            {
                if(value != m_TrackpadHand)
                {
                    if (m_TrackpadHand != null)
                    {
                        m_TrackpadHand.HoverUnlock(m_Interactable);
                        m_TrackpadHand.UI.SetSphereVisible(true);
                    }

                    m_TrackpadHand = value;
                    m_TrackpadCursor.gameObject.SetActive(m_TrackpadHand != null);

                    if (m_TrackpadHand != null)
                    {
                        m_TrackpadHand.UI.SetSphereVisible(false);
                        m_TrackpadHand.HoverLock(m_Interactable);
                    }
                }
            }
        }

        private void OnValidate()
        {
            // Caches every KeyboardKey under this object plus the Interactable and Collider on it;
            // these are the keys the routine searches.
            m_Keys = GetComponentsInChildren<KeyboardKey>();
            m_Interactable = GetComponent<Interactable>();
            m_Collider = GetComponent<Collider>();
        }

        private void Awake()
        {
            m_TrackpadCursor.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Releases the trackpad lock, unhighlights every key and drops all hands, so the next
            // hover after re-enabling starts from an empty state.
            trackpadHand = null;
            for (int i = 0; i < m_Hands.Count; ++i)
            {
                m_Hands[i].currentKey = null;
            }
            m_Hands.Clear();

            m_Routine.Stop();
        }

        public void OnHandHoverBegin(Hand inHand)
        {
            m_Hands.Add(new TypingHand() { hand = inHand as VRHandBase });
            // Only the first hovering hand raises onHoverBegin and starts the routine; later hands
            // join the list the running routine already walks.
            if (m_Hands.Count == 1)
            {
                if (onHoverBegin != null)
                {
                    onHoverBegin();
                }

                m_Routine.Replace(this, UpdateRoutine());
            }
        }

        public void OnHandHoverEnd(Hand inHand)
        {
            VRHandBase vrHand = inHand as VRHandBase;
            if (vrHand != null)
            {
                for (int i = m_Hands.Count - 1; i >= 0; --i)
                {
                    // Searches backwards and removes only the first match. Setting currentKey to
                    // null first unhighlights that hand's key.
                    if (m_Hands[i].hand == vrHand)
                    {
                        m_Hands[i].currentKey = null;
                        m_Hands.RemoveAt(i);
                        break;
                    }
                }

                vrHand.UI.SetSphereVisible(true);
            }

            if (vrHand == trackpadHand)
            {
                trackpadHand = null;
            }

            if (m_Hands.Count == 0)
            {
                m_Routine.Stop();
            }
        }

        public void HandHoverUpdate(Hand inHand) { }

        private IEnumerator UpdateRoutine()
        {
            // If the first hand's trigger went down on the frame hovering began, one extra frame
            // passes before the loop, on top of the loop's own yield.
            if(m_Hands.Count > 0 && m_Hands[0].hand.input.GetTriggerDown())
            {
                yield return null;
            }

            while (m_Hands.Count > 0)
            {
                yield return null;

                // Hover-end can empty the list during the yield, so the count is checked again
                // before any hand is read.
                if (m_Hands.Count == 0)
                {
                    yield break;
                }

                for (int i = 0; i < m_Hands.Count; ++i)
                {
                    var hand = m_Hands[i].hand;
                    // A hand drives the trackpad only if it has no joystick, is touching the pad,
                    // and either already owns the trackpad or nobody does, so a second hand cannot
                    // take it over.
                    bool isTrackpadHand = !hand.input.HasJoystick() && hand.input.GetTouch() && (hand == m_TrackpadHand || m_TrackpadHand == null);
                    var cursor = isTrackpadHand ? m_TrackpadCursor : hand.hoverSphereTransform;

                    // update trackpad cursor or current hand
                    if (isTrackpadHand)
                    {
                        trackpadHand = hand;

                        float rectWidth = m_KeysTransform.rect.width;
                        float rectHeight = m_KeysTransform.rect.height;
                        // The pad axis is scaled by 0.6 of the larger rect side, then clamped to
                        // half of each side minus 1. Example: a 400x200 rect with axis (1, 0.5)
                        // gives (240, 120), which is clamped to (199, 99).
                        Vector2 trackpadPos = hand.input.GetPadAxis() * ((rectWidth > rectHeight) ? rectWidth : rectHeight) * 0.6f;
                        rectHeight = rectHeight * 0.5f - 1;
                        rectWidth = rectWidth * 0.5f - 1;
                        trackpadPos.x = Mathf.Clamp(trackpadPos.x, -rectWidth, rectWidth);
                        trackpadPos.y = Mathf.Clamp(trackpadPos.y, -rectHeight, rectHeight);

                        m_TrackpadCursor.localPosition = trackpadPos;
                    }
                    else if (hand == m_TrackpadHand)
                    {
                        // The owning hand stopped touching the pad, so ownership is released and
                        // its sphere becomes the cursor again.
                        trackpadHand = null;
                    }

                    // The cursor is moved into m_KeysTransform's local space. Each key is then
                    // compared by subtracting the key's localPosition from that point.
                    Vector2 localHandPos = m_KeysTransform.InverseTransformPoint(cursor.position);
                    Rect keysRect = m_KeysTransform.rect;
                    bool isHandInsideKeyboard = keysRect.Contains(localHandPos);

                    // update current key
                    KeyboardKey newKey = null;
                    float closestDistanceSqr = float.MaxValue;
                    for (int j = 0, n = m_Keys.Length; j < n; ++j)
                    {
                        // We iterate through all our keys and check 2 things
                        // 1. if the hand is within the key bounds, set that key and stop
                        // 2. if we find a key the hand is not within the bounds of, find the key that the hand is closest to

                        // we transform our want to be relative to the key
                        Vector2 localKeyPos = m_Keys[j].rectTransform.localPosition;
                        Vector2 localPos = localHandPos - localKeyPos;
                        Rect keyRect = m_Keys[j].rectTransform.rect;

                        // is our point in our key
                        if (keyRect.Contains(localPos))
                        {
                            newKey = m_Keys[j];
                            break;
                        }

                        // only considder the closest key if the hand is inside the keyboard or hte key we're checking is inside the keyboard
                        bool isKeyInsideKeyboard = keysRect.Contains(localKeyPos);
                        
                        // if our point is not in our key, find the closest distance from the key to our hand
                        float closestDistanceToKeySqr = (new Vector2(Mathf.Clamp(localPos.x, keyRect.xMin, keyRect.xMax), Mathf.Clamp(localPos.y, keyRect.yMin, keyRect.yMax)) - localPos).sqrMagnitude;
                        if (closestDistanceToKeySqr < closestDistanceSqr)
                        {
                            // While the cursor is inside the keyboard rect, only keys whose
                            // position lies inside it can be the nearest; outside, every key can.
                            // With no candidates newKey stays null, and startedInside is then
                            // false, so the repeat check below is skipped.
                            if(!isHandInsideKeyboard || (isHandInsideKeyboard & isKeyInsideKeyboard))
                            {
                                closestDistanceSqr = closestDistanceToKeySqr;
                                newKey = m_Keys[j];
                            }
                        }
                    }

                    // trigger pulse when we change
                    if (m_Hands[i].currentKey != newKey)
                    {
                        m_Hands[i].startedInside = false;
                    }
                    m_Hands[i].currentKey = newKey;

                    // repeated key behavior
                    if (m_Hands[i].startedInside && newKey.repeats) {
                        bool triggerButtonOrTouch = isTrackpadHand ? (hand.input.GetPad() || hand.GetStandardInteractionButton()) : hand.GetStandardInteractionButton();
                        if (triggerButtonOrTouch && newKey.TryRepeat()) {
                            if (onKeyDown != null)
                            {
                                onKeyDown(m_Hands[i].currentKey);
                            }
                        }
                    }
                    if (m_Hands[i].currentKey)
                    {
                        // A fresh press marks the hand as started on this key and records the
                        // press time used by TryRepeat and pressCount before listeners are told.
                        bool triggerButtonOrTouch = isTrackpadHand ? (hand.input.GetPadDown() || hand.GetStandardInteractionButtonDown()) : hand.GetStandardInteractionButtonDown();
                        if (triggerButtonOrTouch)
                        {
                            m_Hands[i].startedInside = true;
                            m_Hands[i].currentKey.OnPressDown();
                            if (onKeyDown != null)
                            {
                                onKeyDown(m_Hands[i].currentKey);
                            }
                        }
                    }
                }
            }
        }

        public bool IsKeyDown(KeyboardKey inKey)
        {
            for (int i = 0; i < m_Hands.Count; ++i)
            {
                var typingHand = m_Hands[i];

                var hand = typingHand.hand;
                bool isTrackpadHand = !hand.input.HasJoystick() && hand.input.GetTouch() && (hand == m_TrackpadHand || m_TrackpadCursor == null);
                // Counts as down only when a hand began a press on this key, is still on it, the
                // key has a recorded press, and the relevant button or pad is still held.
                if (typingHand.startedInside && typingHand.currentKey == inKey && typingHand.currentKey.pressCount > 0)
                {
                    bool triggerButtonOrTouch = isTrackpadHand ? (hand.input.GetPad() || hand.GetStandardInteractionButton()) : hand.GetStandardInteractionButton();
                    if (triggerButtonOrTouch) {
                        return true;
                    }
                }
            }

            return false;
        }

        public void SetShiftMode(ShiftMode inShiftMode)
        {
            for(int i = 0, n = m_Keys.Length; i < n; ++i)
            {
                // Every key receives the mode, and each key's setter ignores values it already
                // has.
                m_Keys[i].shiftMode = inShiftMode;
            }
        }
    }
}
