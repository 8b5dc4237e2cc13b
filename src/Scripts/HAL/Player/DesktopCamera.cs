/*
 * Places a camera at a distance from a focal point, turned by a rotation, and rebuilds its
 * transform from those three values whenever they change. Viewport drag and scroll events only add
 * to pending orbit, pan and zoom. LateUpdate applies them once per frame, clears them, records
 * what happened and calls ApplyTransform. Entering live mode saves the build view and lists the
 * build robot's RoBits, which the camera then follows by the index the focus UI picks; leaving
 * live mode restores the saved view. Broadcasts tell listeners about zoom changes, how many RoBits
 * can be picked, and the picked index.
 */
using System;
using System.Collections.Generic;
using BeauCast;
using BeauUtil;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// The desktop player's camera: orbits, pans and zooms around a focal point,
    /// looks along a chosen axis, and in live mode follows a part (RoBit) of the build robot.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class DesktopCamera : MonoBehaviour
    {
        /// <summary>
        /// PopulateButtons carries the number of RoBits to pick from and RoBitIndexChanged carries
        /// the followed index; both send -1 for none. Zoomed carries the change in distance.
        /// </summary>
        static public class Message
        {
            static public readonly MsgType<float> Zoomed = MsgType.Declare<float>("DesktopCamera.Zoomed").Immediate().Discard();
            static public readonly MsgType<int> PopulateButtons = MsgType.Declare<int>("DesktopCamera.PopulateButtons").Immediate().Discard();
            static public readonly MsgType<int> RoBitIndexChanged = MsgType.Declare<int>("DesktopCamera.RoBitIndexChanged").Immediate().Discard();
        }

        /// <summary>
        /// What the player did with the camera this frame.
        /// </summary>
        [Flags]
        public enum InteractionFlags
        {
            None = 0,
            Orbit = 1,
            Pan = 2,
            Zoom = 4,
            Focus = 8
        }

        #region Inspector

        [SerializeField] private Camera m_Camera = null;
        /// <summary>
        /// This is the source of drag and scroll input; if it is unassigned, the camera ignores the
        /// mouse.
        /// </summary>
        [SerializeField] private DesktopViewport m_Viewport = null;

        [Header("Distance")]
        [SerializeField] private float m_DistanceMin = 2f;
        /// <summary>
        /// Every distance is clamped to this range, including the default in ResetCamera, the focus
        /// distance and each zoom step.
        /// </summary>
        [SerializeField] private float m_DistanceMax = 60f;
        [SerializeField] private float m_DefaultDistance = 15f;

        [Header("Angles")]
        [SerializeField] private float m_DefaultYaw = 45f;
        [SerializeField] private float m_DefaultPitch = 30f;
        /// <summary>
        /// Pitch is clamped only when orbiting. ViewAxis can set a steeper view, which the next
        /// orbit clamps back into this range.
        /// </summary>
        [SerializeField] private float m_PitchMin = -80f;
        [SerializeField] private float m_PitchMax = 85f;

        [Header("Speeds")]
        [SerializeField] private float m_OrbitSpeed = 0.3f;
        /// <summary>
        /// Pan is scaled by distance: at distance 15, a 100-unit drag moves the focal point 100 ×
        /// 0.002 × 15 = 3 units.
        /// </summary>
        [SerializeField] private float m_PanSpeed = 0.002f;
        /// <summary>
        /// Each scroll unit shortens the distance by this fraction: from 15, one unit gives 15 × (1
        /// − 0.15) = 12.75.
        /// </summary>
        [SerializeField] private float m_ZoomSpeed = 0.15f;

        #endregion // Inspector

        /// <summary>
        /// These hold the view state; this class sets the transform only from these three values,
        /// in ApplyTransform.
        /// </summary>
        private Vector3 m_FocalPoint;
        private Quaternion m_Rotation = Quaternion.identity;
        private float m_Distance;

        /// <summary>
        /// Input is summed over all events since the last LateUpdate, which consumes and zeroes it.
        /// </summary>
        private Vector2 m_PendingOrbit;
        private Vector2 m_PendingPan;
        private float m_PendingZoom;
        private InteractionFlags m_PendingFlags;

        /// <summary>
        /// Holds the build view saved on entering live mode. The flag lets the view be restored
        /// once, or dropped by ResetCameraForceResetCacheIfEditMode.
        /// </summary>
        private bool m_HasBuildView;
        private Vector3 m_BuildFocalPoint;
        private Quaternion m_BuildRotation;
        private float m_BuildDistance;

        /// <summary>
        /// The list is filled only in live mode; an index of -1 means no RoBit is followed.
        /// </summary>
        private readonly List<RoBit> m_Targets = new List<RoBit>();
        private int m_TargetIndex = -1;

        private Messenger m_Messenger;

        #region Properties

        public new Camera camera
        {
            get { return m_Camera; }
        }

        public float distanceMin { get { return m_DistanceMin; } }
        public float distanceMax { get { return m_DistanceMax; } }

        /// <summary>
        /// The point the camera orbits around and looks at.
        /// </summary>
        public Vector3 focalPoint { get { return m_FocalPoint; } }

        /// <summary>
        /// Rotation of the frame the view axes are given in: the active build zone's.
        /// </summary>
        public Quaternion referenceRotation
        {
            // Returns identity when no build zone is active, so view axes are then world axes.
            get { return Playspace.activeBuildZone != null ? Playspace.activeBuildZone.transform.rotation : Quaternion.identity; }
        }

        /// <summary>
        /// What the player did with the camera in the last frame.
        /// </summary>
        public InteractionFlags interactionFlags { get; private set; }

        #endregion // Properties

        #region Unity Events

        private void Awake()
        {
            if (m_Camera == null)
                m_Camera = GetComponent<Camera>();

            // Handlers are registered once, and the messenger is kept for the broadcasts below.
            m_Messenger = Messenger.Require(this)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                .Register<int>(DesktopCameraFocusUI.Message.TargetRoBit, OnTargetRoBit)
                .Register(DesktopCameraFocusUI.Message.QueryIndex, OnQueryIndex);

            ResetCamera();
        }

        private void OnEnable()
        {
            if (m_Viewport != null)
            {
                // Handlers are subscribed only while the component is enabled, so a disabled
                // camera takes no mouse input.
                m_Viewport.onDrag += OnViewportDrag;
                m_Viewport.onScroll += OnViewportScroll;
            }
        }

        private void OnDisable()
        {
            if (m_Viewport != null)
            {
                m_Viewport.onDrag -= OnViewportDrag;
                m_Viewport.onScroll -= OnViewportScroll;
            }
        }

        private void LateUpdate()
        {
            // The flags are copied before the pending flags are cleared, so interactionFlags
            // reports this frame's input.
            InteractionFlags flags = m_PendingFlags;

            if (m_PendingOrbit != Vector2.zero)
            {
                Vector3 euler = m_Rotation.eulerAngles;
                // eulerAngles gives pitch in 0 to 360, so it is brought to −180 to 180 before
                // clamping. Otherwise a pitch of −10, read as 350, would clamp to 85.
                float pitch = NormalizeAngle(euler.x) - m_PendingOrbit.y * m_OrbitSpeed;
                float yaw = euler.y + m_PendingOrbit.x * m_OrbitSpeed;
                // Roll is set to zero, so a rolled view left by ViewAxis comes back level on the
                // first orbit.
                m_Rotation = Quaternion.Euler(Mathf.Clamp(pitch, m_PitchMin, m_PitchMax), yaw, 0);
            }

            if (m_PendingPan != Vector2.zero)
            {
                float factor = m_PanSpeed * m_Distance;
                m_FocalPoint -= (m_Rotation * Vector3.right) * (m_PendingPan.x * factor);
                m_FocalPoint -= (m_Rotation * Vector3.up) * (m_PendingPan.y * factor);
            }

            if (m_PendingZoom != 0)
            {
                float oldDistance = m_Distance;
                // A large enough scroll makes the factor zero or negative, and the clamp then
                // stops at the minimum distance.
                m_Distance = Mathf.Clamp(m_Distance * (1 - m_PendingZoom * m_ZoomSpeed), m_DistanceMin, m_DistanceMax);
                float delta = m_Distance - oldDistance;
                // Zoomed is sent only when the clamp left a change; a negative value means the
                // camera moved in.
                if (delta != 0)
                    m_Messenger.Broadcast(Message.Zoomed, delta);
            }

            m_PendingOrbit = Vector2.zero;
            m_PendingPan = Vector2.zero;
            m_PendingZoom = 0;
            m_PendingFlags = InteractionFlags.None;

            // follow the targeted part in live mode
            RoBit target = GetTarget();
            // This runs after the input, so a followed part's position replaces any focal point
            // change made this frame.
            if (target != null)
                m_FocalPoint = target.cachedTransform.position;

            interactionFlags = flags;
            // The transform is applied every frame, so other changes to it do not last.
            ApplyTransform();
        }

        #endregion // Unity Events

        #region Input

        private void OnViewportDrag(PointerEventData.InputButton inButton, Vector2 inDelta)
        {
            // Builder mode orbits with the middle button and pans with the right; any other mode,
            // or no available settings, swaps them.
            bool builder = GameSettings.available && GameSettings.properties.desktopCameraMode.Value == DesktopCameraMode.Builder;
            PointerEventData.InputButton orbitButton = builder ? PointerEventData.InputButton.Middle : PointerEventData.InputButton.Right;
            PointerEventData.InputButton panButton = builder ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Middle;

            if (inButton == orbitButton)
            {
                m_PendingOrbit += inDelta;
                m_PendingFlags |= InteractionFlags.Orbit;
            }
            else if (inButton == panButton && GetTarget() == null)
            {
                m_PendingPan += inDelta;
                m_PendingFlags |= InteractionFlags.Pan;
            }
        }

        private void OnViewportScroll(Vector2 inDelta)
        {
            if (inDelta.y == 0 || HotKey.GetShift())
                return;

            m_PendingZoom += inDelta.y;
            m_PendingFlags |= InteractionFlags.Zoom;
        }

        #endregion // Input

        #region Views

        /// <summary>
        /// Puts the camera back at its default view of the build zone.
        /// </summary>
        public void ResetCamera()
        {
            Transform zone = Playspace.activeBuildZone != null ? Playspace.activeBuildZone.transform : null;
            m_FocalPoint = zone != null ? zone.position : Vector3.zero;
            // Default angles are taken in the build zone's frame, so the view turns with the zone.
            m_Rotation = referenceRotation * Quaternion.Euler(m_DefaultPitch, m_DefaultYaw, 0);
            m_Distance = Mathf.Clamp(m_DefaultDistance, m_DistanceMin, m_DistanceMax);
            ApplyTransform();
        }

        /// <summary>
        /// Resets the camera; outside live mode also forgets the build view kept for when live mode ends.
        /// </summary>
        public void ResetCameraForceResetCacheIfEditMode()
        {
            ResetCamera();
            // In live mode the saved build view is kept, so leaving live mode still restores it.
            if (!Playspace.liveMode)
                m_HasBuildView = false;
        }

        /// <summary>
        /// Looks along the given axis (given in the reference frame): the camera sits on the back side of the focal point.
        /// </summary>
        public void ViewAxis(Vector3 inBack, Vector3 inUp)
        {
            Quaternion reference = referenceRotation;
            Vector3 back = reference * inBack;
            Vector3 up = reference * inUp;
            // LookRotation faces against back, which puts the camera on the back side; up must not
            // be parallel to back.
            m_Rotation = Quaternion.LookRotation(-back, up);
            m_PendingFlags |= InteractionFlags.Orbit;
            ApplyTransform();
        }

        /// <summary>
        /// Centers the camera on the selected parts.
        /// </summary>
        public void FocusSelection()
        {
            var selection = Singleton<RobotManager>.I.partSelection;
            if (selection.count == 0)
                return;

            Bounds bounds = RobotUtil.CalculateWorldColliderBounds(selection.objects);
            m_FocalPoint = bounds.center;
            // Distance is three times the bounds' half-diagonal: extents (1, 1, 1) give about 1.73
            // × 3 ≈ 5.2.
            m_Distance = Mathf.Clamp(Mathf.Max(bounds.extents.magnitude * 3f, m_DistanceMin), m_DistanceMin, m_DistanceMax);
            m_PendingFlags |= InteractionFlags.Focus;
            ApplyTransform();
        }

        private void ApplyTransform()
        {
            // The camera sits distance units behind the focal point along its own forward axis, so
            // it always faces that point.
            Vector3 position = m_FocalPoint - (m_Rotation * Vector3.forward) * m_Distance;
            transform.SetPositionAndRotation(position, m_Rotation);
        }

        static private float NormalizeAngle(float inAngle)
        {
            // The C# remainder keeps the sign, so both ends need a fix: 350 becomes −10 and −350
            // becomes 10.
            inAngle %= 360;
            if (inAngle > 180)
                inAngle -= 360;
            else if (inAngle < -180)
                inAngle += 360;
            return inAngle;
        }

        #endregion // Views

        #region Live Mode

        private void OnLiveModeChanged(bool inLive)
        {
            if (inLive)
            {
                // The view is saved before anything else changes, so it is the view the player
                // left.
                m_BuildFocalPoint = m_FocalPoint;
                m_BuildRotation = m_Rotation;
                m_BuildDistance = m_Distance;
                m_HasBuildView = true;

                m_Targets.Clear();
                Robot robot = Singleton<RobotManager>.I.buildRobot;
                if (robot != null)
                    m_Targets.AddRange(robot.roBits);

                // Following starts at the first RoBit.
                m_TargetIndex = m_Targets.Count > 0 ? 0 : -1;
                m_Messenger.Broadcast(Message.PopulateButtons, m_Targets.Count > 0 ? m_Targets.Count : -1);
                m_Messenger.Broadcast(Message.RoBitIndexChanged, m_TargetIndex);
            }
            else
            {
                m_Targets.Clear();
                m_TargetIndex = -1;
                m_Messenger.Broadcast(Message.PopulateButtons, -1);

                // Restoring is skipped when no view was saved, leaving the camera where it is.
                if (m_HasBuildView)
                {
                    m_FocalPoint = m_BuildFocalPoint;
                    m_Rotation = m_BuildRotation;
                    m_Distance = m_BuildDistance;
                    m_HasBuildView = false;
                    ApplyTransform();
                }
            }
        }

        private void OnTargetRoBit(int inIndex)
        {
            // Out-of-range picks change nothing and broadcast nothing.
            if (inIndex < 0 || inIndex >= m_Targets.Count)
                return;

            m_TargetIndex = inIndex;
            m_PendingFlags |= InteractionFlags.Focus;
            m_Messenger.Broadcast(Message.RoBitIndexChanged, m_TargetIndex);
        }

        /// <summary>
        /// Answers a query with the current index, which is -1 when nothing is followed.
        /// </summary>
        private void OnQueryIndex()
        {
            m_Messenger.Broadcast(Message.RoBitIndexChanged, m_TargetIndex);
        }

        private RoBit GetTarget()
        {
            // Returns null for an out-of-range index or a null or recycled entry, so callers act
            // as if nothing were followed while the list stays intact.
            if (m_TargetIndex < 0 || m_TargetIndex >= m_Targets.Count)
                return null;

            RoBit target = m_Targets[m_TargetIndex];
            return target != null && !target.isRecycled ? target : null;
        }

        #endregion // Live Mode
    }
}
