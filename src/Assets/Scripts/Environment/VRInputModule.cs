/*
 * Drives all UI input once per frame, mouse first and hands second, sharing one reused raycast
 * list. The mouse follows Unity's standard pointer module: enter and exit when the object under it
 * changes, and per button a press, a threshold drag, a pointer up, and a click when released over
 * the same click handler, plus scrolling. In VR mode each hand's trigger presses what the hand
 * touches, or else the graphic its laser points at. Only one hand owns a laser press until its
 * trigger rises. The query methods report this state, with kMouseLeftId standing for the hands and
 * ids 0 to 2 for the mouse buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// The game's input module: the mouse on the desktop, and the VR hands submitting and hovering UI.
    /// Pointer ids: the mouse buttons by their index (0 left, 1 right, 2 middle); the VR hands as kMouseLeftId.
    /// </summary>
    public class VRInputModule : InputModule
    {
        /// <summary>
        /// Button index and InputButton value match (Left 0, Right 1, Middle 2); the per-button
        /// arrays below are indexed the same way.
        /// </summary>
        private const int k_ButtonCount = 3;

        private readonly PointerEventData.FramePressState[] m_MouseStates = new PointerEventData.FramePressState[k_ButtonCount];
        private readonly GameObject[] m_MousePressed = new GameObject[k_ButtonCount];
        private readonly GameObject[] m_MouseDrag = new GameObject[k_ButtonCount];
        private readonly bool[] m_MouseDragging = new bool[k_ButtonCount];
        /// <summary>
        /// Scratch list for both the mouse's RaycastAll and the laser raycast; each clears it
        /// first, and nothing reads it across calls.
        /// </summary>
        private readonly List<RaycastResult> m_Results = new List<RaycastResult>();

        /// <summary>
        /// One event object serves all three buttons: the loop loads each button's press and drag
        /// state into it before handling that button.
        /// </summary>
        private PointerEventData m_MouseData;
        private GameObject m_MouseOver;
        /// <summary>
        /// Reset at the start of every ProcessHands; when two hands change in one frame, the later
        /// one in the list decides it.
        /// </summary>
        private PointerEventData.FramePressState m_HandState = PointerEventData.FramePressState.NotChanged;
        private GameObject m_HandPressed;
        /// <summary>
        /// The hand that owns the current laser press, followed by what it pressed, its hit at
        /// trigger-down and its drag target; null while no laser press is held.
        /// </summary>
        private VRHandBase m_LaserHand;
        private GameObject m_LaserPressed;
        private RaycastResult m_LaserPressHit;
        private GameObject m_LaserOver;
        private GameObject m_LaserDrag;
        private bool m_LaserDragging;

        #region Process

        public override void Process()
        {
            ProcessMouse();
            ProcessHands();
        }

        private void ProcessMouse()
        {
            EventSystem system = eventSystem;
            if (m_MouseData == null)
                m_MouseData = new PointerEventData(system);

            Vector2 position = Input.mousePosition;
            // Delta is this frame's position minus the last one; on the first frame that is the
            // position itself.
            m_MouseData.delta = position - m_MouseData.position;
            m_MouseData.position = position;
            m_MouseData.scrollDelta = Input.mouseScrollDelta;

            m_Results.Clear();
            if (system != null)
                system.RaycastAll(m_MouseData, m_Results);
            // RaycastAll returns sorted results, so the first is the topmost object; with none,
            // over is null and the current raycast is cleared.
            GameObject over = m_Results.Count > 0 ? m_Results[0].gameObject : null;
            m_MouseData.pointerCurrentRaycast = m_Results.Count > 0 ? m_Results[0] : default(RaycastResult);

            // Enter and exit go out only when the object under the mouse changes, the old object's
            // exit first.
            if (over != m_MouseOver)
            {
                if (m_MouseOver != null)
                    ExecuteEvents.ExecuteHierarchy(m_MouseOver, m_MouseData, ExecuteEvents.pointerExitHandler);
                m_MouseOver = over;
                m_MouseData.pointerEnter = over;
                if (over != null)
                    ExecuteEvents.ExecuteHierarchy(over, m_MouseData, ExecuteEvents.pointerEnterHandler);
            }

            for (int i = 0; i < k_ButtonCount; i++)
            {
                bool down = Input.GetMouseButtonDown(i);
                bool up = Input.GetMouseButtonUp(i);
                // A press and a release in the same frame give PressedAndReleased; both branches
                // below then run, the press first.
                m_MouseStates[i] = down && up ? PointerEventData.FramePressState.PressedAndReleased
                    : down ? PointerEventData.FramePressState.Pressed
                    : up ? PointerEventData.FramePressState.Released
                    : PointerEventData.FramePressState.NotChanged;

                // Loads this button's drag state into the shared event before any handler sees it.
                m_MouseData.button = (PointerEventData.InputButton) i;
                m_MouseData.pointerDrag = m_MouseDrag[i];
                m_MouseData.dragging = m_MouseDragging[i];
                if (down)
                {
                    // as Unity's pointer input module: a press on anything but the selection (or on nothing) deselects it
                    if (system != null && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != system.currentSelectedGameObject)
                        system.SetSelectedGameObject(null, m_MouseData);
                    m_MouseData.pressPosition = position;
                    m_MouseData.pointerPressRaycast = m_MouseData.pointerCurrentRaycast;
                    // The press goes to whatever handles pointer down up the hierarchy, or else to
                    // the click handler, so a click-only object still gets its click on release.
                    // Nothing is pressed when the mouse is over nothing.
                    m_MousePressed[i] = over != null ? ExecuteEvents.ExecuteHierarchy(over, m_MouseData, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) : null;
                    m_MouseData.pointerPress = m_MousePressed[i];
                    // The drag target is found separately and may be an ancestor of the pressed
                    // object, such as a scroll view holding a button.
                    m_MouseDrag[i] = m_MouseData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                    m_MouseDragging[i] = m_MouseData.dragging = false;
                    if (m_MouseDrag[i] != null)
                        ExecuteEvents.Execute(m_MouseDrag[i], m_MouseData, ExecuteEvents.initializePotentialDrag);
                }
                else if (!up && m_MouseDrag[i] != null && Input.GetMouseButton(i))
                    ProcessDrag(i);

                if (up)
                {
                    GameObject pressed = m_MousePressed[i];
                    if (pressed != null)
                    {
                        ExecuteEvents.Execute(pressed, m_MouseData, ExecuteEvents.pointerUpHandler);
                        // The click needs the release over the same click handler: press a button,
                        // move off it and release, and it gets only its pointer up.
                        if (over != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == pressed)
                            ExecuteEvents.Execute(pressed, m_MouseData, ExecuteEvents.pointerClickHandler);
                    }
                    if (m_MouseDragging[i])
                        ExecuteEvents.Execute(m_MouseDrag[i], m_MouseData, ExecuteEvents.endDragHandler);
                    // Every release clears this button's press and drag state, whether or not a
                    // drag began.
                    m_MousePressed[i] = null;
                    m_MouseData.pointerPress = null;
                    m_MouseDrag[i] = m_MouseData.pointerDrag = null;
                    m_MouseDragging[i] = m_MouseData.dragging = false;
                }
            }

            // Scrolling goes to the object under the mouse, up its hierarchy, whatever the buttons
            // do.
            if (m_MouseData.scrollDelta.sqrMagnitude > 0 && over != null)
                ExecuteEvents.ExecuteHierarchy(over, m_MouseData, ExecuteEvents.scrollHandler);
        }

        /// <summary>
        /// A held button's drag: it begins once the mouse has moved the event system's drag threshold from where the
        /// button went down, then follows each move. What takes the drag but was not pressed (the scroll view that the
        /// pressed row lies in) lets the press go unclicked when it begins, as Unity's pointer modules do.
        /// </summary>
        private void ProcessDrag(int inButton)
        {
            if (!m_MouseDragging[inButton])
            {
                // With a 10 pixel threshold, a move of (6, 8) from the press point gives 100
                // against 100 and begins the drag.
                if (!PastDragThreshold(m_MouseData))
                    return;
                m_MouseDragging[inButton] = m_MouseData.dragging = true;
                ExecuteEvents.Execute(m_MouseDrag[inButton], m_MouseData, ExecuteEvents.beginDragHandler);
                LetPressGo(ref m_MousePressed[inButton], m_MouseDrag[inButton], m_MouseData);
            }
            // Drag events follow only frames in which the mouse moved.
            if (m_MouseData.delta.sqrMagnitude > 0)
                ExecuteEvents.Execute(m_MouseDrag[inButton], m_MouseData, ExecuteEvents.dragHandler);
        }

        /// <summary>Whether the pointer has moved the event system's drag threshold from where its button went down.</summary>
        private bool PastDragThreshold(PointerEventData inData)
        {
            // Without an event system the threshold is 0, and any distance, even none, passes.
            float threshold = eventSystem != null ? eventSystem.pixelDragThreshold : 0;
            return (inData.position - inData.pressPosition).sqrMagnitude >= threshold * threshold;
        }

        private void ProcessHands()
        {
            // Reset before the early return, so outside VR the queries report no hand change and
            // nothing under a laser.
            m_HandState = PointerEventData.FramePressState.NotChanged;
            m_LaserOver = null;

            VRPlayer player = PlayerManager.vrPlayer;
            // Hands count only with a VR player present and the platform in VR mode.
            if (player == null || Platform.mode != PlatformMode.VR)
                return;

            var hands = player.hands;
            for (int i = 0; i < hands.Count; i++)
            {
                VRHandBase hand = hands[i];
                if (hand == null || hand.input == null)
                    continue;

                // Empty when the laser is off, the hand touches an interactable, or the hand has
                // no raycaster.
                RaycastResult hit = PointedGraphic(hand);
                GameObject pointed = hit.gameObject;
                if (pointed != null)
                    m_LaserOver = pointed;
                if (hand.input.GetTriggerDown())
                {
                    m_HandState = PointerEventData.FramePressState.Pressed;
                    // A touch press comes first: the laser presses only when the hand touches
                    // nothing.
                    m_HandPressed = hand.hoveringInteractable != null ? hand.hoveringInteractable.gameObject : null;
                    if (m_HandPressed != null)
                        ExecuteEvents.ExecuteHierarchy(m_HandPressed, CreateHandEventData(m_HandPressed), ExecuteEvents.pointerDownHandler);
                    else if (pointed != null && m_LaserHand == null)
                    {
                        // one hand's laser presses at a time: the other's press waits for it to let go
                        m_LaserHand = hand;
                        m_LaserPressHit = hit;
                        // As with the mouse, the pointer-down handler takes the press, or else the
                        // click handler.
                        m_LaserPressed = ExecuteEvents.ExecuteHierarchy(pointed, PointerData(hand, hit), ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(pointed);
                        // The drag target may differ from the pressed object, as with a row inside
                        // a scroll view.
                        m_LaserDrag = ExecuteEvents.GetEventHandler<IDragHandler>(pointed);
                        m_LaserDragging = false;
                    }
                }
                else if (hand.input.GetTriggerUp())
                {
                    m_HandState = PointerEventData.FramePressState.Released;
                    // Any hand's trigger release clears the touch press.
                    m_HandPressed = null;
                    // Only the owning hand ends the laser press; another hand's release leaves it
                    // in place.
                    if (hand == m_LaserHand)
                    {
                        if (m_LaserPressed != null)
                        {
                            ExecuteEvents.Execute(m_LaserPressed, PointerData(hand, hit), ExecuteEvents.pointerUpHandler);
                            // Clicks only when the laser, at release, is on a graphic that
                            // resolves to the same click handler; off every graphic there is no
                            // click.
                            if (pointed != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(pointed) == m_LaserPressed)
                                ExecuteEvents.Execute(m_LaserPressed, PointerData(hand, hit), ExecuteEvents.pointerClickHandler);
                        }
                        // The end of a drag is sent only once the drag has begun.
                        if (m_LaserDragging)
                            ExecuteEvents.Execute(m_LaserDrag, PointerData(hand, hit), ExecuteEvents.endDragHandler);
                        m_LaserHand = null;
                        m_LaserPressed = null;
                        m_LaserDrag = null;
                    }
                }
                else if (hand == m_LaserHand && m_LaserDrag != null)
                {
                    // off every graphic, the drag goes on where the laser meets the plane of what it pressed
                    RaycastResult onPlane = pointed != null ? hit : PressPlaneHit(hand);
                    // No module means the laser is off or misses the press plane, so this frame
                    // sends nothing.
                    if (onPlane.module != null)
                        ProcessLaserDrag(hand, onPlane);
                }
            }
        }

        /// <summary>Whether the hand's laser is on and the hand hovers nothing, so that the laser points at the UI.</summary>
        static private bool LaserPoints(VRHandBase inHand)
        {
            return inHand.hoveringInteractable == null && inHand.UI != null && inHand.UI.laserPointer != null && inHand.UI.laserPointer.isOn;
        }

        /// <summary>
        /// Where the hand's laser, still on and hovering nothing, meets the plane of the graphic it pressed, as a hit on nothing;
        /// no module if it doesn't.
        /// </summary>
        private RaycastResult PressPlaneHit(VRHandBase inHand)
        {
            if (!LaserPoints(inHand))
                return default(RaycastResult);
            RaycastResult hit = m_LaserPressHit;
            Transform origin = inHand.UI.laserPointer.transform;
            Ray ray = new Ray(origin.position, origin.forward);
            // The plane passes through the press point with the pressed graphic's normal; a laser
            // parallel to it, or meeting it behind the pointer, gives no hit.
            if (!new Plane(hit.worldNormal, hit.worldPosition).Raycast(ray, out float distance) || distance < 0)
                return default(RaycastResult);
            // No object is set, so the event's pointerEnter is null while the drag runs off the
            // UI.
            hit.gameObject = null;
            hit.distance = distance;
            hit.worldPosition = ray.GetPoint(distance);
            return hit;
        }

        /// <summary>
        /// The pressed control that is dragged (a slider) follows the laser while the trigger is held. What else takes the
        /// drag (the scroll view that the pressed row lies in) begins it once the laser has moved the drag threshold from
        /// where the trigger went down, and lets the press go unclicked, as Unity's pointer modules do.
        /// </summary>
        private void ProcessLaserDrag(VRHandBase inHand, RaycastResult inHit)
        {
            PointerEventData data = PointerData(inHand, inHit);
            if (!m_LaserDragging)
            {
                // When the pressed object is its own drag target, such as a slider, the drag
                // begins at once. Otherwise the laser's screen point must first move the threshold
                // away from its press point.
                if (m_LaserDrag != m_LaserPressed && !PastDragThreshold(data))
                    return;
                m_LaserDragging = true;
                ExecuteEvents.Execute(m_LaserDrag, data, ExecuteEvents.beginDragHandler);
                LetPressGo(ref m_LaserPressed, m_LaserDrag, data);
            }
            // Sent on every held frame, moved or not, unlike the mouse drag.
            ExecuteEvents.Execute(m_LaserDrag, data, ExecuteEvents.dragHandler);
        }

        /// <summary>A drag that begins on what was not pressed lets the press go: its pointer-up sent, no click to follow.</summary>
        static private void LetPressGo(ref GameObject ioPressed, GameObject inDrag, PointerEventData inData)
        {
            // Nothing to let go when nothing was pressed or the pressed object is itself the drag
            // target.
            if (ioPressed == null || ioPressed == inDrag)
                return;
            ExecuteEvents.Execute(ioPressed, inData, ExecuteEvents.pointerUpHandler);
            // Clears both the kept press and the event's, so the later release sends no second
            // pointer up and no click.
            ioPressed = inData.pointerPress = null;
        }

        /// <summary>
        /// The graphic of a world canvas that the hand's laser points at, when the laser is on and the hand hovers nothing:
        /// the top one that the hand's graphics raycaster finds, with where the laser meets it.
        /// </summary>
        private RaycastResult PointedGraphic(VRHandBase inHand)
        {
            if (inHand.graphicsRaycaster == null || !LaserPoints(inHand))
                return default(RaycastResult);

            m_Results.Clear();
            // The raycaster reads only the hand from this event and builds its own ray.
            inHand.graphicsRaycaster.Raycast(PointerData(inHand, default(RaycastResult)), m_Results);
            // Hits come in hierarchy order, so the last is the graphic drawn on top.
            return m_Results.Count > 0 ? m_Results[m_Results.Count - 1] : default(RaycastResult);
        }

        /// <summary>
        /// A hand's laser event on what the laser hits: its screen point (where the laser meets the graphic, seen by its canvas's
        /// event camera) and, for the hand that pressed, where the trigger went down.
        /// </summary>
        private PointerEventData PointerData(VRHandBase inHand, RaycastResult inHit)
        {
            // A new event per call, so handlers keep nothing between events; the hand rides along
            // for the raycaster to read.
            VRPointerEventData data = new VRPointerEventData(eventSystem);
            data.hand = inHand;
            data.button = PointerEventData.InputButton.Left;
            data.pointerEnter = inHit.gameObject;
            data.pointerCurrentRaycast = inHit;
            data.position = ScreenPoint(inHit);
            // The owning hand's press data come from its trigger-down hit; any other hand's come
            // from the current hit.
            data.pointerPressRaycast = inHand == m_LaserHand ? m_LaserPressHit : inHit;
            data.pressPosition = ScreenPoint(data.pointerPressRaycast);
            data.pressEventCamera = data.pointerPressRaycast.module != null ? data.pointerPressRaycast.module.eventCamera : null;
            return data;
        }

        static private Vector2 ScreenPoint(RaycastResult inHit)
        {
            // A hit without a module gives a null camera, for which the world point's x and y are
            // returned as the screen point.
            return RectTransformUtility.WorldToScreenPoint(inHit.module != null ? inHit.module.eventCamera : null, inHit.worldPosition);
        }

        #endregion // Process

        #region Queries

        /// <summary>
        /// How the given pointer's button changed this frame.
        /// </summary>
        public PointerEventData.FramePressState GetPointerFramePressState(int inPointerId)
        {
            // kMouseLeftId is -1 in PointerInputModule, so it never clashes with the button ids 0
            // to 2; any other id reports NotChanged.
            if (inPointerId == kMouseLeftId)
                return m_HandState;
            if (inPointerId >= 0 && inPointerId < k_ButtonCount)
                return m_MouseStates[inPointerId];
            return PointerEventData.FramePressState.NotChanged;
        }

        /// <summary>
        /// Returns if the given pointer is over the given object or one of its children (for the VR hands: what a hand touches,
        /// or the graphic its laser points at).
        /// </summary>
        public bool IsPointerOverGameObject(int inPointerId, GameObject inObject)
        {
            if (inObject == null)
                return false;

            if (inPointerId == kMouseLeftId)
                return IsChildOf(handHovered, inObject) || IsChildOf(m_LaserOver, inObject) || IsHandHovering(inObject);

            return IsChildOf(m_MouseOver, inObject);
        }

        /// <summary>
        /// Returns if the given pointer pressed something.
        /// </summary>
        public bool IsGameObjectPressed(int inPointerId)
        {
            if (inPointerId == kMouseLeftId)
                return m_HandPressed != null;
            if (inPointerId >= 0 && inPointerId < k_ButtonCount)
                return m_MousePressed[inPointerId] != null;
            return false;
        }

        #endregion // Queries

        #region Hands

        /// <summary>
        /// The hand hovering the given object submits it.
        /// </summary>
        public void Submit(GameObject inObject)
        {
            ExecuteEvents.ExecuteHierarchy(inObject, CreateHandEventData(inObject), ExecuteEvents.submitHandler);
        }

        protected override PointerEventData CreateHandEventData(GameObject inObject)
        {
            VRPointerEventData data = new VRPointerEventData(eventSystem);
            // May find no hand, which leaves the event without one.
            data.hand = FindHoveringHand(inObject);
            data.button = PointerEventData.InputButton.Left;
            data.pointerEnter = inObject;
            return data;
        }

        static private VRHandBase FindHoveringHand(GameObject inObject)
        {
            VRPlayer player = PlayerManager.vrPlayer;
            if (player == null)
                return null;

            // of the hands on it, the one whose button acts on it
            VRHandBase hovering = null;
            var hands = player.hands;
            for (int i = 0; i < hands.Count; i++)
            {
                VRHandBase hand = hands[i];
                if (hand != null && hand.hoveringInteractable != null && IsChildOf(hand.hoveringInteractable.gameObject, inObject))
                {
                    // A hand holding its interaction button wins at once; otherwise the first
                    // hovering hand in the list is used.
                    if (hand.GetStandardInteractionButton())
                        return hand;
                    if (hovering == null)
                        hovering = hand;
                }
            }

            return hovering;
        }

        static private bool IsHandHovering(GameObject inObject)
        {
            return FindHoveringHand(inObject) != null;
        }

        static private bool IsChildOf(GameObject inChild, GameObject inParent)
        {
            if (inChild == null || inParent == null)
                return false;

            Transform parent = inParent.transform;
            // Walks up from inChild, so an object counts as its own child.
            for (Transform t = inChild.transform; t != null; t = t.parent)
            {
                if (t == parent)
                    return true;
            }
            return false;
        }

        #endregion // Hands
    }
}
