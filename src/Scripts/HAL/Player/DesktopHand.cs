/*
 * Drives the desktop hand from the mouse. Each hover update first raycasts the UI event system to
 * tell whether the cursor is over the scene, the main UI or floating UI. It raycasts interactables
 * only when the cursor is over the scene, then places the hand along the cursor ray. The placement
 * depth, interactionDistance, is measured along the camera's forward axis: it follows the hover
 * hit while the hand is empty, shift plus scroll adjusts it while the hand holds something, and
 * camera zoom messages add to it. A set of blockers disables the component while any blocker is
 * present, and mouse button 0 counts as the interaction button only under the null or this hand's
 * hotkey context.
 */
using System;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.EventSystems;
using BeauCast;
using System.Collections.Generic;

namespace Lorbetor
{
    public class DesktopHand : Hand, IHotKeyContext
    {
        /// <summary>
        /// Result of UIHoverRaycast. Only Normal lets UpdateHovering raycast for interactables;
        /// MainUI and FloatingUI clear the hover.
        /// </summary>
        public enum HoverState
        {
            Normal,
            MainUI,
            FloatingUI
        }

        [SerializeField] private DesktopPlayer m_Player = null;

        [SerializeField] private HandKeyboardDevice m_LeftKeyboardInput = null;
        [SerializeField] private HandKeyboardDevice m_RightKeyboardInput = null;
        [SerializeField] private KeyboardDevice m_KeyboardInput = null;
        [SerializeField] private MouseDevice m_MouseInput = null;

        /// <summary>
        /// Shared buffer filled by HoverRaycast. Only the first raycastHitCount entries belong to
        /// the latest update, and the array length bounds how many hits can be stored.
        /// </summary>
        private readonly RaycastHit[] m_RaycastHits = new RaycastHit[16];
        /// <summary>
        /// Reused result list for EventSystem.RaycastAll, which clears it before filling it, so its
        /// count always reflects the latest UIHoverRaycast.
        /// </summary>
        private List<RaycastResult> m_UIRaycastResults = new List<RaycastResult>(8);

        /// <summary>
        /// Set by the tutorial's CanRotateWithAlt and CanSplitWithCtrl messages and exposed
        /// read-only below.
        /// </summary>
        private bool m_canAltRotate = true;
        private bool m_canCtrlSplit = true;
        
        public DesktopPlayer player {
            get { return m_Player; }
        }

        public MouseDevice mouseInput {
            get { return m_MouseInput; }
        }

        /// <summary>
        /// Depth of the hand along the camera's forward axis, not along the cursor ray. UpdatePose
        /// converts it into a distance along the ray.
        /// </summary>
        public float interactionDistance { get; set; }

        /// <summary>
        /// Count of valid entries in m_RaycastHits. UpdateHovering resets it to 0 each update, so
        /// hits are not left over while the cursor is over UI.
        /// </summary>
        public int raycastHitCount { get; private set; }

        public bool canAltRotate { get { return m_canAltRotate; } }
        public bool canCtrlSplit { get { return m_canCtrlSplit; } }

        public HoverState hoverState { get; private set; }

        public bool updatePoseAutomatically
        {
            get { return m_UpdatePoseAutomatically; }
            set { m_UpdatePoseAutomatically = value; }
        }

        /// <summary>
        /// Distance to the closest hit from the last HoverRaycast. CalcInteractionDistance uses it
        /// as the ray length while something is hovered.
        /// </summary>
        private float m_HoverRaycastDistance;
        private PointerEventData m_UIEventData;
        private RectTransform m_Viewport;
        private Messenger m_Messenger;

        /// <summary>
        /// Starts true. When false, UpdateHovering skips UpdatePose and leaves the hand wherever
        /// something else puts it.
        /// </summary>
        [NonSerialized] private bool m_UpdatePoseAutomatically = true;
        
        /// <summary>
        /// The component is enabled only while this set is empty; see AddBlocker and RemoveBlocker.
        /// </summary>
        private HashSet<object> m_Blockers = new HashSet<object>();

        #region Unity Events

        protected override void Awake()
        {
            base.Awake();

            m_Messenger = Messenger.Require(this)
                .Register<float>(DesktopCamera.Message.Zoomed, OnCameraZoomed)
                .Register<bool>(TutorialController.Message.CanRotateWithAlt, CanRotate)
                .Register<bool>(TutorialController.Message.CanSplitWithCtrl, CanSplit);

            // Reused for every UI raycast, with only its position changed each time. It is bound
            // to whichever EventSystem is current when Awake runs.
            m_UIEventData = new PointerEventData(EventSystem.current);
        }

        private void CanSplit(bool inValue)
        {
            m_canCtrlSplit = inValue;
        }

        private void CanRotate(bool inValue)
        {
            m_canAltRotate = inValue;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Disabling the hand, which includes being blocked, always leaves the system cursor
            // visible.
            if (!SystemCursor.visible)
            {
                SystemCursor.visible = true;
            }
        }

        protected void Start()
        {
            // The viewport is cached before initialized is set and TryInvokeInitialized runs, so
            // UIHoverRaycast has its viewport once initialization is reported.
            m_Viewport = m_Player.UI.viewport.rectTransform;

            initialized = true;
            TryInvokeInitialized();
        }

        #endregion // Unity Events

        /// <summary>
        /// Only the first blocker disables the hand, and adding a blocker already in the set does
        /// nothing. Example: add A (disabled), add B (no change), remove A (still disabled, count
        /// 1), remove B (enabled again).
        /// </summary>
        public void AddBlocker(IDesktopHandBlocker inBlocker)
        {
            if (m_Blockers.Add(inBlocker) && m_Blockers.Count == 1)
            {
                enabled = false;
            }
        }

        public void RemoveBlocker(IDesktopHandBlocker inBlocker)
        {
            if (m_Blockers.Remove(inBlocker) && m_Blockers.Count == 0)
            {
                enabled = true;
            }
        }

        #region Interactions

        /// <summary>
        /// Maps a transmitter category to the keyboard or mouse device that serves it; any other
        /// category yields null.
        /// </summary>
        public override InputDevice GetControllerInput(TransmitterCategory inCategory)
        {
            switch (inCategory)
            {
                case TransmitterCategory.LeftHand:
                    return m_LeftKeyboardInput;
                case TransmitterCategory.RightHand:
                    return m_RightKeyboardInput;
                case TransmitterCategory.Keyboard:
                    return m_KeyboardInput;
                case TransmitterCategory.Mouse:
                    return m_MouseInput;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Zoom deltas add onto the current depth. While the hand is empty, the next UpdatePose
        /// recomputes the depth and replaces this sum.
        /// </summary>
        private void OnCameraZoomed(float inZoomDist)
        {
            interactionDistance += inZoomDist;
        }

        #endregion // Interactions

        #region Hover Raycast

        protected override void UpdateHovering()
        {
            // While the camera object is inactive, as in theater mode, hover state, hit count and
            // pose all keep their previous values.
            if (!m_Player.cameraController.gameObject.activeInHierarchy)
            {
                return;
            }
            
            raycastHitCount = 0;
            hoverState = UIHoverRaycast();
            // While hover is locked, the previous hoveringInteractable is kept, but hoverState and
            // the pose still update.
            if (!hoverLocked)
            {
                // Over any UI the hover is cleared and HoverRaycast is skipped, which leaves
                // raycastHitCount at 0.
                hoveringInteractable = (hoverState == HoverState.Normal) ? HoverRaycast() : null;
            }

            if (updatePoseAutomatically)
            {
                UpdatePose();
            }
        }

        /// <summary>
        /// Decides in this order. Outside the camera's pixel rect, the result is MainUI. Inside the
        /// viewport rect, more than one UI hit gives FloatingUI, otherwise Normal. Outside the
        /// viewport, zero UI hits gives Normal and any hit gives MainUI. For example, a cursor
        /// inside the viewport over a single UI graphic (count 1) still counts as Normal.
        /// </summary>
        public HoverState UIHoverRaycast()
        {
            Camera cam = m_Player.cameraController.camera;
            Rect pixRect = cam.pixelRect;
            if (pixRect.Contains(Input.mousePosition))
            {
                m_UIEventData.position = Input.mousePosition;
                EventSystem.current.RaycastAll(m_UIEventData, m_UIRaycastResults);
                // With no camera argument, the viewport rect is tested directly in screen space.
                if (RectTransformUtility.RectangleContainsScreenPoint(m_Viewport, Input.mousePosition, null))
                {
                    if (m_UIRaycastResults.Count > 1)
                    {
                        return HoverState.FloatingUI;
                    }
                    return HoverState.Normal;
                }
                if (m_UIRaycastResults.Count == 0)
                {
                    return HoverState.Normal;
                }
                return HoverState.MainUI;
            }
            return HoverState.MainUI;
        }

        /// <summary>
        /// Scans the hits from the last HoverRaycast in a linear pass, and on equal distances keeps
        /// the earliest index. It returns false with a default hit when the last update recorded no
        /// hits, including when the cursor was over UI.
        /// </summary>
        public bool GetClosestRaycastHit(out RaycastHit outHit)
        {
            if (raycastHitCount == 0)
            {
                outHit = default(RaycastHit);
                return false;
            }

            int closestIndex = -1;
            float closestDist = float.MaxValue;
            for (int i = 0; i < raycastHitCount; ++i)
            {
                float dist = m_RaycastHits[i].distance;
                if (dist < closestDist)
                {
                    closestIndex = i;
                    closestDist = dist;
                }
            }
            
            outHit = m_RaycastHits[closestIndex];
            return true;
        }

        /// <summary>
        /// Casts a ray through the cursor with hoverLayerMask and keeps the hit count and closest
        /// distance, so GetClosestRaycastHit and CalcInteractionDistance can reuse them without
        /// casting again.
        /// </summary>
        public Interactable HoverRaycast()
        {
            Ray ray = m_Player.cameraController.camera.ScreenPointToRay(Input.mousePosition);
            
            Interactable closestHit;
            int hitCount;
            InteractableRaycast(ray, 500, (int)hoverLayerMask, m_RaycastHits, out closestHit, out hitCount, out m_HoverRaycastDistance);
            
            raycastHitCount = hitCount;
            return closestHit;
        }

        #endregion // Hover Raycast

        #region Pose

        public void UpdatePose()
        {
            Camera cam = m_Player.cameraController.camera;
            Ray cursorRay = cam.ScreenPointToRay(Input.mousePosition);
            Vector3 camForward = cam.transform.forward;

            // With an empty hand, the depth follows whatever is under the cursor on every update.
            // While holding something with shift down, scrolling inside the camera view moves the
            // depth four times the scroll amount, clamped to the camera's distance range; for
            // example, a scroll of 0.1 adds 0.4.
            if (isEmpty)
            {
                interactionDistance = CalcInteractionDistance(cursorRay, camForward);
            }
            else if (HotKey.GetShift())
            {
                if (cam.pixelRect.Contains(Input.mousePosition) && Input.GetAxis("Mouse ScrollWheel") != 0)
                {
                    interactionDistance = Mathf.Clamp(
                        interactionDistance + Input.GetAxis("Mouse ScrollWheel") * 4f,
                        m_Player.cameraController.distanceMin,
                        m_Player.cameraController.distanceMax);
                }
            }

            
            // Converts the forward depth into a distance along the ray by dividing by the cosine
            // of the ray's angle from forward, which keeps the hand on the plane at that depth.
            // Example: depth 10 at 60 degrees off-axis gives 10 / 0.5 = 20 units along the ray.
            float distanceAdjustment = Mathf.Cos(Vector3.Angle(cursorRay.direction, camForward) * Mathf.Deg2Rad);
            float interactionDist = interactionDistance / (distanceAdjustment);
            Vector3 pos = cursorRay.origin + cursorRay.direction * interactionDist;
            
            transform.position = pos;
        }

        /// <summary>
        /// Projects onto camera forward either the ray to the hovered hit or, with nothing hovered,
        /// a ray of length distanceMax. Example: a hit 10 units away at 60 degrees off-axis gives a
        /// depth of 10 × 0.5 = 5.
        /// </summary>
        public float CalcInteractionDistance(Ray ray, Vector3 camForward)
        {
            Vector3 projDir = (hoveringInteractable != null && (raycastHitCount > 0)) ? ray.direction * m_HoverRaycastDistance : ray.direction * m_Player.cameraController.distanceMax;
            Vector3 proj = Vector3.Project(projDir, camForward);
            return proj.magnitude;
        }

        /// <summary>
        /// Sets the depth to the hand's current forward distance from the camera, so the next
        /// UpdatePose keeps the hand at that depth.
        /// </summary>
        public void ResetHeldInteractionDistance()
        {
            Camera cam = m_Player.cameraController.camera;
            Vector3 camForward = cam.transform.forward;
            Vector3 camPos = cam.transform.position;

            Vector3 itemToCenter = transform.position - camPos;
            interactionDistance = Vector3.Project(itemToCenter, camForward).magnitude;
        }

        /// <summary>
        /// Measures the depth to the camera controller's focal point instead of to the hand.
        /// </summary>
        public void ResetInteractionDistance()
        {
            Camera cam = m_Player.cameraController.camera;
            Vector3 camForward = cam.transform.forward;
            Vector3 camPos = cam.transform.position;

            Vector3 itemToCenter = m_Player.cameraController.focalPoint - camPos;
            interactionDistance = Vector3.Project(itemToCenter, camForward).magnitude;
        }

        #endregion // Pose

        #region Input

        /// <summary>
        /// Accepts either the null context or this hand as the current, active hotkey context.
        /// Under any other context, the three button queries below report false.
        /// </summary>
        private bool ValidHotKeyContext()
        {
            HotKeyManager man = Singleton<HotKeyManager>.I;
            return man.IsContextCurrentAndActive(null) || man.IsContextCurrentAndActive(this);
        }

        /// <summary>
        /// All three button queries check standardInteractions first, then the hotkey context, then
        /// the state of the left mouse button.
        /// </summary>
        public override bool GetStandardInteractionButtonDown()
        {
            return standardInteractions && ValidHotKeyContext() && Input.GetMouseButtonDown(0);
        }

        public override bool GetStandardInteractionButtonUp()
        {
            return standardInteractions && ValidHotKeyContext() && Input.GetMouseButtonUp(0);
        }

        public override bool GetStandardInteractionButton()
        {
            return standardInteractions && ValidHotKeyContext() && Input.GetMouseButton(0);
        }

        #endregion // Input

        #region Helpers

        /// <summary>
        /// Intersects the ray with the plane y = 0. Example: origin (0,10,0) and direction (0,-1,0)
        /// give a dot product of -1 and a distance of -10 / -1 = 10, so pos is (0,0,0).
        /// </summary>
        static public bool GetGroundPlanePosition(Ray ray, out Vector3 pos)
        {
            // if it intersects, find it
            float dotProd = Vector3.Dot(ray.direction, Vector3.up);
            // A ray parallel to the plane never meets it, so the method returns false with the
            // zero vector.
            if (dotProd != 0)
            {
                float distToground = Vector3.Dot(Vector3.up, -ray.origin) / dotProd;
                pos = ray.origin + (ray.direction * distToground);
                return true;
            }
            
            pos = Vector3.zero;
            return false;
        }

        #endregion // Helpers

        /// <summary>
        /// Shows the hand's position in the editor as a purple sphere of radius 0.25.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.8f, 0, 1);
            Gizmos.DrawSphere(transform.position, 0.25f);
        }
    }
}
