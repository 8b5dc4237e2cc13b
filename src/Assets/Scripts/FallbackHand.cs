/*
 * Drives a VR hand from mouse and keyboard when no headset is in use. The non-anchor hand follows
 * the mouse: it sits on whatever the cursor ray hits, or at a remembered distance along that ray,
 * and when it holds objects the scroll wheel moves them nearer or farther while Alt plus mouse
 * motion rotates them. The anchor hand stays put and uses Space as its interaction button.
 * interactorDistance is shared by the scroll, resize and raycast paths, and InitFallback must
 * supply the camera before UpdateHovering runs, because the cursor ray is built from it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using BeauUtil;
using BeauData;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    public class FallbackHand : VRHandBase
    {
        [SerializeField]
        FallbackInputDevice m_ControllerInput;
        [SerializeField] private VRTransmitterModel m_TransmitterModel;
        [SerializeField][FormerlySerializedAs("minDistance")] private float m_MinDistance = 0.1f;
        [SerializeField][FormerlySerializedAs("maxDistanceNoItem")] private float m_MaxDistanceNoItem = 100.0f;
        /// <summary>
        /// Distance from the camera along the cursor ray. The starting value of -1 means no
        /// distance is known yet, so a raycast miss leaves the hand where it is until a hit sets a
        /// positive value.
        /// </summary>
        [NonSerialized] public float interactorDistance = -1.0f;

        /// <summary>
        /// When set, the hand never follows the mouse and reads Space instead of the left mouse
        /// button for interaction.
        /// </summary>
        [SerializeField] public bool m_IsAnchor;
        [NonSerialized] private Camera m_FallbackCamera;
        [NonSerialized] private PhysicsRaycaster m_Raycaster;
        private AxisMask m_AxisLock = AxisMask.Both;
        private bool m_Rotating;
        /// <summary>
        /// Cursor position saved when a rotation starts. The cursor is pinned there every frame and
        /// put back there when the rotation ends.
        /// </summary>
        private Vector2Int m_MousePos;
        private List<RaycastResult> m_RaycastResults = new List<RaycastResult>();
        private bool m_ShouldShowUI = false;

        public Camera fallbackCamera { get { return m_FallbackCamera; } }

        public void SetUI(HandUI inUI)
        {
            m_UI = inUI;
        }

        public override VRHandInputDevice input
        {
            get
            {
                // Always returns the serialized device, so whatever is assigned to input,
                // including the device passed to Init, does not change what this hand reads.
                return m_ControllerInput;
            }
        }
        protected override void Awake()
        {
            base.Awake();

            m_TransmitterModel.gameObject.SetActive(false);
            input = m_ControllerInput;
            // Records whether the UI started active so Init re-shows it only in that case.
            m_ShouldShowUI = UI.gameObject.activeSelf;
            standardInteractionsDisabled.Reset();
        }

        public void InitFallback(Camera inCamera, PhysicsRaycaster inRaycaster)
        {
            m_FallbackCamera = inCamera;
            m_Raycaster = inRaycaster;
        }

        public override void Init(VRHandInputDevice inInput, VRHandBase inOther)
        {
            input = m_ControllerInput;
        
            m_OtherHand = inOther;
            if (m_ShouldShowUI)
            {
                UI.gameObject.SetActive(true);
            }
            hoverSphereTransform.gameObject.SetActive(true);

            initialized = true;
            standardInteractionsDisabled.Reset();
            TryInvokeInitialized();

            input.TriggerHapticPulse(0.02f);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // A rotation hides the cursor, so disabling mid-rotation would otherwise leave it
            // invisible.
            if (!SystemCursor.visible)
            {
                SystemCursor.visible = true;
            }
        }

        protected override void UpdateHovering()
        {
            if (m_IsAnchor)
            {
                // Shows the sphere while Space is held and hides it on release, calling
                // SetSphereVisible only when the state actually changes.
                if (GetStandardInteractionButton() && !UI.isSphereVisible)
                {
                    UI.SetSphereVisible(true);
                }
                else if(!GetStandardInteractionButton() && UI.isSphereVisible)
                {
                    UI.SetSphereVisible(false);
                }
            }
            else
            {
                UpdateFallback();
            }
            
            // Runs after the hand has been moved, so base hover checks use this frame's position.
            base.UpdateHovering();
        }

        private void UpdateFallback()
        {
            Ray cursorRay = m_FallbackCamera.ScreenPointToRay(Input.mousePosition);
            var laserPointer = UI != null && UI.laserPointer != null && UI.laserPointer.isOn;

            if(m_Rotating)
            {
                // A rotation ends when Alt or the left button is released, which unhides and
                // unlocks the cursor and returns it to where it was when the rotation began.
                if(Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt) || Input.GetMouseButtonUp(0))
                {
                    m_Rotating = false;
                    SystemCursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    SystemCursor.position = m_MousePos;
                }
            }

            if(m_AxisLock != AxisMask.Both)
            {
                if(Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift) || Input.GetMouseButtonUp(0))
                {
                    m_AxisLock = AxisMask.Both;
                }
            }

            if (m_AttachedObjects.Count > 0 && !laserPointer)
            {
                float i = interactorDistance;
                // The scroll step grows with distance as i*i/2, clamped to between 0.001 and 1.
                // For example, at i = 1 one notch adds 0.5, giving 1.5; at i = 2 the step is
                // capped at 1, giving 3; at i = 0.1 it adds 0.005. The result is then held between
                // m_MinDistance and m_MaxDistanceNoItem.
                interactorDistance = Mathf.Clamp(i + Input.mouseScrollDelta.y * Mathf.Clamp(i * i * 0.5f, 0.001f, 1.0f), m_MinDistance, m_MaxDistanceNoItem);

                if (HotKey.GetModifiers(ModifierMask.Alt))
                {
                    Vector2 move = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                    if(m_AxisLock == AxisMask.Both)
                    {
                        if((move.x != 0 || move.y != 0) && HotKey.GetShift())
                        {
                            // With Shift held, the first nonzero movement picks the lock. For
                            // example, (0.4, -0.1) locks to X because |0.4| >= |0.1|. The lock
                            // then stays until Shift or the left button is released.
                            m_AxisLock = Mathf.Abs(move.x) >= Mathf.Abs(move.y) ? AxisMask.X : AxisMask.Y; 
                        }
                    }

                    if(!m_Rotating)
                    {
                        m_MousePos = SystemCursor.position;
                        m_Rotating = true;
                        SystemCursor.visible = false;
                        Cursor.lockState = CursorLockMode.Confined;
                    }

                    // Pins the confined cursor to the saved spot every frame so it never drifts
                    // while the Mouse X and Mouse Y axes keep reporting motion.
                    SystemCursor.position = m_MousePos;
                    // Rotate
                    Vector3 attachCenter = transform.position;
                    Vector3 center = m_FallbackCamera.WorldToScreenPoint(attachCenter);
                    Ray camRay = m_FallbackCamera.ScreenPointToRay(center);

                    if (HotKey.GetModifiers(ModifierMask.Control))
                    {
                        // With Ctrl, horizontal motion rolls the hand about the view ray through
                        // it, at 3 degrees per axis unit.
                        transform.rotation = Quaternion.AngleAxis(move.x * 3, -camRay.direction) * transform.rotation;
                    }
                    else
                    {
                        Quaternion newRotation = transform.rotation;
                        // For a camera looking straight along +Z with +X as its right,
                        // Cross(forward, right) is up, so horzRot points down and X motion spins
                        // the hand about the screen's vertical axis. vertRot below then comes out
                        // as +X, so Y motion tilts it about the screen's horizontal axis.
                        Vector3 horzRot = -Vector3.Cross(camRay.direction, m_FallbackCamera.transform.right);
                        if(((int)m_AxisLock & (int)AxisMask.X) == (int)AxisMask.X)
                        {
                            newRotation = Quaternion.AngleAxis(move.x * 3, horzRot) * newRotation;
                        }
                        if(((int)m_AxisLock & (int)AxisMask.Y) == (int)AxisMask.Y)
                        {
                            Vector3 vertRot = Vector3.Cross(camRay.direction, horzRot);
                            newRotation = Quaternion.AngleAxis(move.y * 3, vertRot) * newRotation;
                        }
                        transform.rotation = newRotation;
                    }
                }
                else
                {
                    // Without Alt, the held objects ride the cursor ray at the current distance.
                    transform.position = cursorRay.origin + interactorDistance * cursorRay.direction;
                }
            }
            else if (!laserPointer && UI && UI.tool != null && UI.tool.toolType == VRToolType.Resize && input.GetGrip())
            {
                float i = interactorDistance;
                interactorDistance = Mathf.Clamp(i + Input.mouseScrollDelta.y * Mathf.Clamp(i * i * 0.5f, 0.001f, 1.0f), m_MinDistance, m_MaxDistanceNoItem);
                transform.position = cursorRay.origin + interactorDistance * cursorRay.direction;
            }
            else
            {
                // Without a raycaster this returns before the other-hand update at the end.
                if (m_Raycaster == null)
                    return;

                Vector3 lerpTo = transform.position;
                PointerEventData data = new PointerEventData(EventSystem.current);
                data.position = Input.mousePosition;
                // use the cursors raycast setup
                m_Raycaster.eventMask = (int)hoverLayerMask & ~((1 << 2) | (1 << 4));
                m_RaycastResults.Clear();
                m_Raycaster.Raycast(data, m_RaycastResults);
                if (m_RaycastResults.Count > 0)
                {
                    RaycastResult result = m_RaycastResults[0];
                    lerpTo = result.worldPosition;
                    // Only the first result is used, and its distance is remembered, capped at
                    // m_MaxDistanceNoItem, for frames where nothing is hit.
                    interactorDistance = Mathf.Min(m_MaxDistanceNoItem, result.distance);
                }
                else if (interactorDistance > 0)
                {
                    lerpTo = cursorRay.origin + Mathf.Min(m_MaxDistanceNoItem, interactorDistance) * cursorRay.direction;
                }

                if (laserPointer)
                {
                    // point at camera
                    Vector3 laserOrigin = m_FallbackCamera.transform.position;
                    Vector3 delta = lerpTo - laserOrigin;
                    // In laser mode the hand sits at the camera and faces the hit or remembered
                    // point, so the laser comes from the viewer.
                    transform.SetPositionAndRotation(laserOrigin, Quaternion.LookRotation(delta));
                }
                else
                {
                    transform.position = lerpTo;
                }
            }

            if (otherHand && otherHand.isEmpty)
            {
                // An empty other hand is dragged to this hand's hover sphere so both hands stay
                // together.
                otherHand.transform.position = hoverSphereTransform.position;
            }
        }

        public override bool GetStandardInteractionButtonDown()
        {
            if (!m_IsAnchor)
                return Input.GetMouseButtonDown(0);
            else
                return (HotKeyManager.I.IsContextCurrentAndActive(null) && Input.GetKeyDown(KeyCode.Space));
        }
        public override bool GetStandardInteractionButtonUp()
        {
            if (!m_IsAnchor)
                return Input.GetMouseButtonUp(0);
            else
                return (HotKeyManager.I.IsContextCurrentAndActive(null) && Input.GetKeyUp(KeyCode.Space));
        }
        public override bool GetStandardInteractionButton()
        {
            if (!m_IsAnchor)
                return Input.GetMouseButton(0);
            else
                return (HotKeyManager.I.IsContextCurrentAndActive(null) && Input.GetKey(KeyCode.Space));
        }

        public override void TransmitterActivated(Transmitter inTransmitter)
        {
            Transmitter attached = AttachedTransmitter();
            if (attached != null)
            {
                // Re-activating the transmitter already held is a no-op. Any other held
                // transmitter is deactivated first, so only one is held at a time.
                if (attached == inTransmitter)
                    return;
                attached.Deactivate();
            }

            FallbackHand otherVRHand = otherHand as FallbackHand;
            if (otherVRHand != null && otherVRHand.IsTransmitterModelAttached(inTransmitter))
            {
                // Takes the transmitter off the other hand before showing it here, so it never
                // appears in both hands.
                otherVRHand.TransmitterDeactivated(inTransmitter);
            }

            if (m_TransmitterModel != null)
            {
                m_TransmitterModel.Show(this, inTransmitter);
            }
        }

        public override void TransmitterDeactivated(Transmitter inTransmitter)
        {
            // Ignores deactivation of a transmitter this model is not showing.
            if (m_TransmitterModel != null && m_TransmitterModel.transmitter == inTransmitter)
            {
                m_TransmitterModel.Hide(this);
            }
        }
        private bool IsTransmitterModelAttached(Transmitter inTransmitter)
        {
            return m_TransmitterModel != null && m_TransmitterModel.isHeld && m_TransmitterModel.transmitter == inTransmitter;
        }
        public override Transmitter AttachedTransmitter()
        {
            // Returns null unless the model is currently held, even if it still references a
            // transmitter.
            return m_TransmitterModel != null && m_TransmitterModel.isHeld ? m_TransmitterModel.transmitter : null;
        }
    }
}
