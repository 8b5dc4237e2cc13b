/*
 * Desktop mouse selection tool, generic over a selection type and its selectable component. Start
 * reads the double-click and drag thresholds, launches UpdateRoutine on the hand and hooks
 * viewport drags. UpdateRoutine waits for the left button to be released, then feeds left-button
 * down, held and up into OnMouseDown, OnMouse and OnMouseUp each frame, and starts a coroutine for
 * right clicks. A press on a selectable picks or extends the selection, and moving past the drag
 * threshold turns it into a selection drag reported to subclasses. A press on empty viewport
 * becomes a box select that tests colliders in slabs along the camera view. Shift and Ctrl modify
 * both clicks and box selects, and End stops the routines and cancels any drag.
 */
using BeauCast;
using BeauRoutine;
using BeauUtil;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    public abstract class SelectTool<SelectionT, SelectableT> : SelectTool
        where SelectionT : SelectionBase<SelectableT>
        where SelectableT : Component, ISelectable
    {
        /// <summary>
        /// Box select sweeps overlap tests from 1.5 units out to below this depth along the view.
        /// </summary>
        private const float k_BoxSelectFarPlane = 200.0f;
        /// <summary>
        /// Depth step between slabs; each slab is 3 units deep (half-extent 1.5), so with this step
        /// consecutive slabs touch without gaps.
        /// </summary>
        private const float k_BoxSelectStep = 3.0f;
        
        /// <summary>
        /// Scratch sets shared by all instances of one closed generic type; BoxSelect empties this
        /// one and s_BoxSelectables after each use.
        /// </summary>
        static readonly private HashSet<Collider> s_BoxSelectSet = new HashSet<Collider>();
        static readonly private HashSet<SelectableT> s_BoxSelectables = new HashSet<SelectableT>();
        /// <summary>
        /// Snapshot of the selection taken when a box select starts. It is used to restore the
        /// selection on cancel and to combine with Shift or Ctrl, and is cleared when the box
        /// select ends.
        /// </summary>
        static readonly private HashSet<SelectableT> s_SelectionCache = new HashSet<SelectableT>();

        protected Camera m_Camera;
        private bool m_Dragging;
        protected Routine m_Routine;
        protected Routine m_RightClickRoutine;
        /// <summary>
        /// Selectable under the cursor at the last press, or null for a press on empty space; a
        /// destroyed component is still a non-null reference here.
        /// </summary>
        private SelectableT m_ClickSelectable;
        private RectTransform m_SelectBox;
        private Messenger m_Messenger;

        /// <summary>
        /// Screen position of the last left press, the origin for the drag threshold and the select
        /// box.
        /// </summary>
        private Vector2 m_MouseStart;
        /// <summary>
        /// Hand position at press time; a selection drag moves the hand back here when it begins,
        /// since the hand pose stops updating automatically during the press.
        /// </summary>
        private Vector3 m_DragStartPos;
        /// <summary>
        /// Whether the pressed selectable was already selected at press time; OnMouseUp uses it to
        /// tell a fresh pick from a toggle.
        /// </summary>
        private bool m_StartedSelected;
        private float m_HandDistStart;
        private float m_DoubleClickThreshold;
        /// <summary>
        /// Squared pixel drag threshold, compared against sqrMagnitude; for example, a 5 pixel
        /// threshold is stored as 25.
        /// </summary>
        protected float m_DragThresholdSq;
        private float m_ClickTime;
        /// <summary>
        /// Consecutive presses within the double-click threshold count up; 2 means a double click.
        /// </summary>
        private int m_ClickCount;
        /// <summary>
        /// True when the press began while the hand's hover state was Normal.
        /// </summary>
        private bool m_ViewportClick;
        /// <summary>
        /// Set when a drag ends by cancel; it blocks starting a drag and the click rules on release
        /// until the next press.
        /// </summary>
        private bool m_CancelledDrag;
        private bool m_BoxSelecting;
        /// <summary>
        /// True from a press on a selectable until release or right-click; while set, a
        /// HotKeyManager context for the hand is pushed and canEnd is false.
        /// </summary>
        private bool m_SelectionClick;
        private bool m_WasDraggingViewport;

        protected abstract SelectionT selection { get; }
        protected abstract int selectMask { get; }

        public override bool canEnd { get { return !m_SelectionClick; } }

        protected virtual bool dragging { get { return m_SelectionClick || m_BoxSelecting; } }

        protected bool CanHandleHotKey()
        {
            // Select-all and other listeners using this check are ignored while dragging, box
            // selecting or holding a viewport press.
            return !dragging && !m_ViewportClick;
        }

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            m_Camera = m_Hand.player.cameraController.camera;

            selection.isVisible = true;

            // The cast throws if the current EventSystem is not a VREventSystem.
            VREventSystem eventSystem = (VREventSystem) EventSystem.current;
            m_DoubleClickThreshold = eventSystem.doubleClickThreshold;
            m_DragThresholdSq = eventSystem.pixelDragThreshold;
            m_DragThresholdSq *= m_DragThresholdSq;

            m_SelectBox = m_Hand.player.UI.selectBox;
            m_BoxSelecting = false;

            m_Messenger = Messenger.Require(inHand);

            m_Routine.Replace(m_Hand, UpdateRoutine());

            PlayerManager.desktopPlayer.UI.viewport.onDrag += OnViewportDrag;
        }

        public override void End()
        {
            base.End();

            m_Routine.Stop();

            // Ending mid-drag cancels it, so a box select restores the selection it started with.
            if (m_Dragging)
                EndDragging(true);
            // Pops the hotkey context pushed in OnMouseDown if a selection press is still held,
            // provided the manager still exists.
            if (m_SelectionClick && Singleton<HotKeyManager>.Exists)
            {
                m_SelectionClick = false;
                Singleton<HotKeyManager>.I.RemoveContext(m_Hand);
            }

            m_Hand.transform.localRotation = Quaternion.identity;

            PlayerManager.desktopPlayer.UI.viewport.onDrag -= OnViewportDrag;

            m_RightClickRoutine.Stop();
        }

        private IEnumerator UpdateRoutine()
        {
            // Wait for mouse to be up.
            while(Input.GetMouseButton(0))
            {
                yield return null;
            }

            // Reached once any button held since Start is released, so the loop below never
            // handles a hold or release without its press.
            DisableStandardInteractions();

            m_SelectionClick = false;
            m_ClickTime = 0;
            m_ClickCount = 0;
            m_MouseStart = Vector2.zero;
            HotKeyManager hk = Singleton<HotKeyManager>.I;

            while(true)
            {
                yield return null;

                // While the hand hovers something other than Normal and no press or drag is in
                // progress, pending click state is dropped and mouse input is skipped for that
                // frame.
                if (!dragging && !m_ViewportClick && m_Hand.hoverState != DesktopHand.HoverState.Normal)
                {
                    m_ViewportClick = false;
                    m_ClickSelectable = null;
                    continue;
                }
                
                // Escape while the select box is shown cancels the box select and restores the
                // earlier selection.
                if (m_SelectBox.gameObject.activeSelf && hk.GetDown(HotKeyCode.Escape))
                {
                    EndDragging(true);
                    continue;
                }

                // Down, held and up are checked in this order in one frame, so a press also runs
                // OnMouse in the same frame.
                if (Input.GetMouseButtonDown(0))
                {
                    OnMouseDown();
                }
                if (Input.GetMouseButton(0))
                {
                    OnMouse();
                }
                if (Input.GetMouseButtonUp(0))
                {
                    OnMouseUp();
                }

                if (Input.GetMouseButtonDown(1))
                {
                    // Each right press restarts the coroutine, which waits for the release; a
                    // right-button viewport drag stops it, so no right-click result is sent.
                    m_RightClickRoutine.Replace(m_Hand, RightMouseDownRoutine());
                }
            }
        }

        protected override void GetHotKeyListeners(List<HotKeyListener> outList)
        {
            outList.Add(new HotKeyListener(HotKeyCode.SelectAll, HotKeyEvent.Down, SelectAll, CanHandleHotKey));
        }

        protected virtual void OnDoubleClickedSelectable(SelectableT inSelectable)
        {}

        protected virtual void SelectAll()
        {
            // Default select-all adds every robot tracked by m_RobotMgr; subclasses may override
            // it.
            foreach (var robot in m_RobotMgr.robots)
            {
                selection.Add(robot);
            }
        }

        protected virtual void OnMouseDown()
        {
            m_ViewportClick = m_Hand.hoverState == DesktopHand.HoverState.Normal;
            m_CancelledDrag = false;
            m_MouseStart = Input.mousePosition;

            // Example: with a 0.3 s threshold, presses at 1.0 s and 1.2 s give a count of 2, and a
            // press at 1.6 s resets it to 1.
            if (Time.realtimeSinceStartup - m_ClickTime < m_DoubleClickThreshold)
            {
                ++m_ClickCount;
            }
            else
            {
                m_ClickCount = 1;
            }

            m_ClickTime = Time.realtimeSinceStartup;

            SelectableT selectable = m_Hand.hoveringInteractable ? m_Hand.hoveringInteractable.GetComponent<SelectableT>() : null;
            bool shift = HotKey.GetShift();
            bool ctrl = HotKey.GetModifiers(ModifierMask.Ctrl);
            m_StartedSelected = false;
            // Casting to object tests the reference itself, not Unity's destroyed-object check.
            if ((object) selectable != null)
            {
                m_StartedSelected = selectable.isSelected;
                // On an unselected target, Shift adds it and a plain press makes it the only
                // selection; Ctrl alone leaves the add to OnMouseUp.
                if (!selectable.isSelected)
                {
                    if (shift)
                    {
                        selection.Add(selectable);
                    }
                    else if (!ctrl)
                    {
                        selection.Set(selectable);
                    }
                }
                else if (selectable.isSelected && m_ClickCount == 2 && m_ClickSelectable == selectable)
                {
                    OnDoubleClickedSelectable(selectable);
                }
                // Marks a selection press and pushes a hotkey context for the hand, popped in
                // OnMouseUp or End.
                m_SelectionClick = true;
                Singleton<HotKeyManager>.I.PushContext(m_Hand);
            }

            m_ClickSelectable = selectable;
            // The hand pose is frozen during the press and released again in OnMouseUp.
            m_Hand.updatePoseAutomatically = false;
            m_DragStartPos = m_Hand.transform.position;
        }

        protected virtual void OnMouse()
        {
            if (!m_Dragging && !m_CancelledDrag)
            {
                Vector2 delta = (Vector2) Input.mousePosition - m_MouseStart;
                // A drag begins once the cursor is at least the pixel threshold away from the
                // press point.
                if (delta.sqrMagnitude >= m_DragThresholdSq)
                {
                    m_Dragging = true;
                    if ((object) m_ClickSelectable != null)
                    {
                        // A reference that is non-null but tests false is a destroyed component,
                        // so the drag is abandoned.
                        if (m_ClickSelectable)
                        {
                            m_Hand.transform.position = m_DragStartPos;
                            if (!m_ClickSelectable.isSelected)
                            {
                                // Dragging an unselected target makes it the only selection.
                                selection.Set(m_ClickSelectable);
                            }
                            OnDragSelectionStart(m_ClickSelectable);
                        }
                        else
                        {
                            m_ClickSelectable = null;
                            m_Dragging = false;
                        }
                    }
                    else if (m_ViewportClick && !HotKey.GetModifiers(ModifierMask.Alt) && !HotKey.GetModifiers(ModifierMask.Alt | ModifierMask.Cmd))
                    {
                        // Only a viewport press starts a box select; otherwise m_Dragging stays
                        // set with nothing to drag until release.
                        OnDragSelectBoxStart();
                    }
                }
            }

            if (m_Dragging)
            {
                if ((object) m_ClickSelectable != null)
                {
                    OnDragSelection(m_ClickSelectable);
                }
                else if (m_BoxSelecting)
                {
                    OnDragSelectBox();
                }
            }
        }

        protected virtual void OnMouseUp()
        {
            // A drag consumes the release, so the click rules below are skipped.
            if (m_Dragging)
            {
                EndDragging(false);
            }
            else if (!m_CancelledDrag)
            {
                var shift = HotKey.GetShift();
                var ctrl = HotKey.GetModifiers(ModifierMask.Ctrl);

                if (!shift && (object) m_ClickSelectable == null)
                {
                    // A release on empty space clears the selection unless Shift is held.
                    selection.Clear();
                }
                else if ((object) m_ClickSelectable != null && m_ClickSelectable.isSelected == m_StartedSelected && m_ClickCount < 2)
                {
                    // These click rules apply only when the press itself left the selected state
                    // unchanged and it was not a double click.
                    if (m_StartedSelected)
                    {
                        // Shift or Ctrl on a selected target deselects it; a plain click on one of
                        // several selected items narrows the selection to it.
                        if (shift || ctrl)
                        {
                            selection.Remove(m_ClickSelectable);
                            m_ClickSelectable = null;
                        }
                        else if (selection.objects.Count > 1)
                        {
                            selection.Set(m_ClickSelectable);
                        }
                    }
                    else if (ctrl)
                    {
                        // Ctrl on an unselected target adds it here, deferred from the press.
                        selection.Add(m_ClickSelectable);
                    }
                }
            }

            if (m_ClickCount == 2)
            {
                // Reset after a double click so that a third quick press starts counting from 1.
                m_ClickCount = 0;
                m_ClickTime = 0;
            }

            m_ViewportClick = false;
            m_Hand.updatePoseAutomatically = true;

            if (m_SelectionClick)
            {
                Singleton<HotKeyManager>.I.RemoveContext(m_Hand);
                m_SelectionClick = false;
            }
        }

        private void OnViewportDrag(PointerEventData.InputButton inButton, Vector2 inDelta)
        {
            if (inButton == PointerEventData.InputButton.Right)
            {
                m_RightClickRoutine.Stop();
            }
        }

        private IEnumerator RightMouseDownRoutine()
        {
            yield return Routine.WaitCondition(() => {
                return Input.GetMouseButtonUp(1);
            });

            OnRightMouseUp();
        }

        protected virtual void OnRightMouseUp()
        {
            // Ignored during a drag or while the hand holds an object.
            if (dragging || m_Hand.currentAttachedObject != null)
                return;
            
            m_ViewportClick = false;
            m_SelectionClick = false;

            SelectableT selectable = m_Hand.hoveringInteractable ? m_Hand.hoveringInteractable.GetComponent<SelectableT>() : null;
            m_StartedSelected = false;
            bool shift = HotKey.GetShift();
            if ((object) selectable != null)
            {
                m_StartedSelected = selectable.isSelected;
                if (!selectable.isSelected)
                {
                    // Right-clicking an unselected target makes it the only selection;
                    // right-clicking a selected one keeps the current selection.
                    selection.Set(selectable);
                }
            }
            else if (!shift && (object) selectable == null)
            {
                // A right-click on nothing clears the selection unless Shift is held.
                selection.Clear();
            }

            m_ClickSelectable = selectable;

            if ((object) selectable != null)
            {
                // Subscribers on the hand's messenger get the target, or the void message when
                // nothing was under the cursor.
                m_Messenger.Broadcast<ISelectable>(SelectMessage.OnRightClickFinishSelectable, selectable);
            }
            else
            {
                m_Messenger.Broadcast(SelectMessage.OnRightClickFinishVoid);
            }
        }


        #region Dragging

        private void EndDragging(bool inCancel)
        {
            // Recorded so that OnMouseUp skips the click rules after a cancel.
            m_CancelledDrag = inCancel;
            m_Dragging = false;
            // A selection drag takes precedence over a box select; m_ClickSelectable is cleared so
            // the next press starts fresh.
            if ((object) m_ClickSelectable != null)
            {
                OnDragSelectionEnd(m_ClickSelectable);
                m_ClickSelectable = null;
            }
            else if (m_BoxSelecting)
            {
                OnDragSelectBoxEnd(inCancel);
            }
        }

        #endregion // Dragging

        #region Box Select

        private void OnDragSelectBoxStart()
        {
            m_BoxSelecting = true;
            m_SelectBox.gameObject.SetActive(true);
            // Paired with HoverUnlock in OnDragSelectBoxEnd.
            m_Hand.HoverLock(null);

            // The snapshot is taken before clearing, so cancel can restore it and Shift or Ctrl
            // can build on it.
            s_SelectionCache.Clear();
            foreach (var selected in selection.objects)
            {
                s_SelectionCache.Add(selected);
            }

            if (!HotKey.GetShift() && !HotKey.GetModifiers(ModifierMask.Ctrl))
            {
                selection.Clear();
            }
        }

        private void OnDragSelectBox()
        {
            // Skips the work on frames without mouse movement.
            if (Input.GetAxis("Mouse X") == 0 && Input.GetAxis("Mouse Y") == 0)
                return;

            RectTransform parent = (RectTransform) m_SelectBox.parent;
            Vector2 start, cur;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, m_MouseStart, null, out start);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, Input.mousePosition, null, out cur);

            // The box is centered between the press point and the current point, sized by their
            // absolute difference with a 4 unit minimum; for example, start (10,10) and current
            // (0,50) give center (5,30) and size (10,40).
            m_SelectBox.localPosition = (Vector3) ((start + cur) * 0.5f);
            Vector2 size = cur - start;
            size.x = Mathf.Max(Mathf.Abs(size.x), 4.0f);
            size.y = Mathf.Max(Mathf.Abs(size.y), 4.0f);
            m_SelectBox.sizeDelta = size;

            BoxSelect();
        }

        private void OnDragSelectBoxEnd(bool inCancel)
        {
            m_BoxSelecting = false;
            m_Hand.HoverUnlock(null);
            m_SelectBox.gameObject.SetActive(false);

            if (inCancel)
            {
                selection.Set(s_SelectionCache, s_SelectionCache.Count);
            }

            s_SelectionCache.Clear();
        }

        /// <summary>
        /// Covers the screen rectangle's view volume by stepping overlap boxes outward from the
        /// camera and collecting their colliders. It then merges the hits with the cached selection
        /// according to the modifier keys and sets the result.
        /// </summary>
        private void BoxSelect()
        {
            Collider[] tempCol = PhysicsUtil.tempColliders;
            int mask = selectMask;
            
            Rect boxRect = m_SelectBox.rect;
            Vector2 boxMin = boxRect.min;
            Vector2 boxMax = boxRect.max;

            Vector3 camPos = m_Camera.transform.position;
            Quaternion camRot = m_Camera.transform.rotation;
            Quaternion camRotInv = Quaternion.Inverse(camRot);
            Vector3 camForward = camRot * Vector3.forward;
            Ray minRayEdge;
            float minRayCosine;
            // Rays through the box's min and max corners; the cosine with camera forward converts
            // a forward depth into a distance along each ray.
            GetCameraRay(m_Camera, m_SelectBox, new Vector3(boxMin.x, boxMin.y), camForward, out minRayEdge, out minRayCosine);
            Ray maxRayEdge;
            float maxRayCosine;
            GetCameraRay(m_Camera, m_SelectBox, new Vector3(boxMax.x, boxMax.y), camForward, out maxRayEdge, out maxRayCosine);

            // Rays are moved into camera space so slab corners can be computed there before
            // rotating back to world space.
            minRayEdge.origin = camRotInv * (minRayEdge.origin - camPos);
            minRayEdge.direction = camRotInv * minRayEdge.direction;
            maxRayEdge.origin = camRotInv * (maxRayEdge.origin - camPos);
            maxRayEdge.direction = camRotInv * maxRayEdge.direction;

            // Example: at dis 1.5, a corner ray with cosine 0.5 is sampled 3 units along, which
            // lies 1.5 units in front of the camera; slabs follow at depths 4.5, 7.5 and so on
            // below 200.
            for(float dis = 1.5f; dis < k_BoxSelectFarPlane; dis += k_BoxSelectStep)
            {
                Vector3 minPos = minRayEdge.GetPoint(dis / minRayCosine);
                Vector3 maxPos = maxRayEdge.GetPoint(dis / maxRayCosine);
                // The slab center is the midpoint of the two corner points rotated back into world
                // space; the half-extents come from the corner spread in x and y.
                Vector3 center = camRot * ((minPos + maxPos) * 0.5f) + camPos;
                Vector3 sizeNext = maxPos - minPos;
                sizeNext.x = Mathf.Abs(sizeNext.x) * 0.5f;
                sizeNext.y = Mathf.Abs(sizeNext.y) * 0.5f;
                sizeNext.z = 1.5f;

                // Hits beyond the temp array's length are not returned; trigger colliders are
                // included.
                int len = Physics.OverlapBoxNonAlloc(center, sizeNext, tempCol, camRot, mask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < len; i++)
                {
                    s_BoxSelectSet.Add(tempCol[i]);
                }
            }

            bool shift = HotKey.GetShift();
            bool ctrl = HotKey.GetModifiers(ModifierMask.Ctrl);

            // With Shift or Ctrl, the starting selection is kept as the base.
            if (shift || ctrl)
            {
                foreach (var element in s_SelectionCache)
                {
                    s_BoxSelectables.Add(element);
                }
            }

            foreach (var col in s_BoxSelectSet)
            {
                var selectable = GetSelectableForCollider(col);
                if (selectable != null)
                {
                    // Without Ctrl, each new hit is added; with Ctrl alone, hits that started
                    // selected are removed and the rest are added.
                    if (shift || !ctrl)
                    {
                        if (!s_BoxSelectables.Contains(selectable))
                        {
                            AddToBoxSelection(s_BoxSelectables, selectable);
                            continue;
                        }
                    }

                    if (ctrl)
                    {
                        if (s_SelectionCache.Contains(selectable))
                        {
                            RemoveFromBoxSelection(s_BoxSelectables, selectable);
                        }
                        else
                        {
                            AddToBoxSelection(s_BoxSelectables, selectable);
                        }
                    }
                }
            }

            // The whole selection is replaced on every moving frame, so shrinking the box drops
            // items again.
            selection.Set(s_BoxSelectables, s_BoxSelectables.Count);

            s_BoxSelectables.Clear();
            s_BoxSelectSet.Clear();
            // Clears the shared temp array so it keeps no collider references.
            System.Array.Clear(tempCol, 0, tempCol.Length);
        }

        protected virtual void AddToBoxSelection(HashSet<SelectableT> inBoxSelection, SelectableT inSelectable)
        {
            inBoxSelection.Add(inSelectable);
        }

        protected virtual void RemoveFromBoxSelection(HashSet<SelectableT> inBoxSelection, SelectableT inSelectable)
        {
            inBoxSelection.Remove(inSelectable);
        }

        protected virtual SelectableT GetSelectableForCollider(Collider inCollider)
        {
            // Finds the nearest ISelectable on the collider or its parents; the result is null
            // when it is not a SelectableT.
            return inCollider.GetComponentInParent<ISelectable>() as SelectableT;
        }

        static private void GetCameraRay(Camera inCamera, Transform inSelectBox, Vector3 inBoxPoint, Vector3 inForward, out Ray outRay, out float outCosine)
        {
            Vector3 screenPos = inSelectBox.TransformPoint(inBoxPoint);
            outRay = inCamera.ScreenPointToRay(screenPos);
            // The cosine is 1 for a ray along the view direction and grows smaller toward the
            // screen edges.
            outCosine = Vector3.Dot(inForward, outRay.direction);
        }

        #endregion // Box Select

        #region Events

        /// <summary>
        /// Hook called once when a press on a selectable passes the drag threshold; the next hook
        /// runs on each held frame after that, and the end hook on release or cancel.
        /// </summary>
        protected virtual void OnDragSelectionStart(SelectableT inSelectable)
        {
        }

        protected virtual void OnDragSelection(SelectableT inSelectable)
        {
        }

        protected virtual void OnDragSelectionEnd(SelectableT inSelectable)
        {
        }

        #endregion // Events
    }
}
