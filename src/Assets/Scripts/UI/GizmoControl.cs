/*
 * Base for transform gizmos that follow the current part selection and turn hand drags on their
 * handles into edits of the selected robot. Subclasses supply the mode, the handle visibility and
 * the drag steps, and StartDrag, Drag and EndDrag wrap them, attaching the robot to the hand and
 * switching shallow snap zones. UpdateGizmo hides the gizmo when nothing is selected or the
 * selection is held. UpdateHandles places it at the selection centre, aligned per the space
 * setting. On desktop, a late-update registration rescales it by camera distance every frame.
 */
using System;
using BeauCast;
using BeauUtil;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor {
  public abstract class GizmoControl : MonoBehaviour, ILateUpdateHandler {

    #region Inspector

    [SerializeField] protected TransformGizmo m_Gizmo = null;
    [SerializeField] protected GameObject m_PivotHandle = null;

    #endregion // Inspector

    /// <summary>
    /// Non-null only during a drag; isDragging and EndDrag both depend on it.
    /// </summary>
    protected Interactable m_Handle = null;
    protected float m_Offset = 0f;

    private AxisMask m_AxisMask = AxisMask.XYZ;
    protected PartSelection m_Selection = null;
    protected Messenger m_Messenger = null;

    [NonSerialized] private UpdateContract m_UpdateContract;

    #region Messaging

    protected virtual void Awake() {
      m_Messenger = Messenger.Require(this);
      // Registered in Awake, so mode changes arrive for the object's whole lifetime, but they are
      // acted on only while it is active and enabled.
      m_Messenger.Register<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged);
    }

    #endregion // Messaging

    #region Gizmo Control

    protected abstract TransformGizmo.Mode gizmoMode { get; }

    protected abstract void UpdateActiveHandles();

    protected abstract Robot OnDragStart(Hand inHand, Interactable inHandle);
    protected abstract void OnDrag(Hand inHand, Interactable inHandle);
    protected abstract void OnDragEnd();

    public abstract bool IsHandle(GameObject inObject);

    public AxisMask axisMask {
      get { return m_AxisMask; }
      set {
        // The handles are rebuilt only when the mask actually changes.
        if (value != m_AxisMask) {
          m_AxisMask = value;
          UpdateActiveHandles();
        }
      }
    }

    public Robot targetRobot { get; protected set; }

    public bool isDragging {
      get { return m_Handle != null; }
    }

    private Camera m_DesktopCamera;

    protected virtual void OnEnable() {
      if (Platform.mode == PlatformMode.Desktop) {
        m_DesktopCamera = PlayerManager.desktopPlayer.cameraController.camera;
        // Late updates are registered only on desktop, where scale depends on camera distance; VR
        // uses a fixed scale instead.
        m_UpdateContract.TryRegisterLateUpdate(this);
      }
      m_Selection = Singleton<RobotManager>.I.partSelection;
      UpdateSpaceProperty();
      UpdateActiveHandles();
      UpdateGizmo();
    }

    protected virtual void OnDisable() {
      // Deregistration is attempted in any mode, which covers a registration made before a mode
      // switch.
      m_UpdateContract.TryDeregisterLateUpdate(this);
      if (GameSettings.available) {
        m_SpaceProperty.OnValueChanged -= OnGizmoSpaceChanged;
      }
    }

    [NonSerialized] private Property<Space> m_SpaceProperty;

    private void UpdateSpaceProperty() {
      // The old subscription is dropped first, so switching between the desktop and VR settings
      // never leaves two handlers attached.
      if (m_SpaceProperty != null) {
        m_SpaceProperty.OnValueChanged -= OnGizmoSpaceChanged;
      }

      var settingProps = GameSettings.properties;
      m_SpaceProperty = Platform.mode == PlatformMode.Desktop ?
        settingProps.desktopGizmoToolSpace : settingProps.vrGizmoToolSpace; 
      if (m_SpaceProperty != null) {
        m_SpaceProperty.OnValueChanged += OnGizmoSpaceChanged;
        // Called once with the current value, so the handles match the setting immediately.
        OnGizmoSpaceChanged(m_SpaceProperty.Value);
      }
    }

    public void StartDrag(Hand inHand, Interactable inHandle) {
      // A second StartDrag while a drag is in progress is ignored.
      if (m_Handle == null) {
        m_Handle = inHandle;
        targetRobot = OnDragStart(inHand, inHandle);
        if (targetRobot) {
          // followHand is true only when the pivot handle is grabbed. The robot's first part is
          // force-attached to the hand, and the hand's hover is locked to the handle for the drag.
          targetRobot.throwable.followHand = IsPivotHandle(inHandle.gameObject);
          targetRobot.parts[0].attachThrowable.ForceAttach(inHand);
          inHand.HoverLock(m_Handle);
        }

        // Any non-pivot handle puts snap zones into shallow mode; EndDrag turns that off again.
        if (!IsPivotHandle(m_Handle.gameObject)) {
          Singleton<RobotManager>.I.shallowSnapZones = true;

        }
      }
    }

    public void Drag(Hand inHand, Interactable inHandle) {
      // This requires an active drag because m_Handle is read here, and GizmoHandle calls it only
      // while isDragging. For the pivot, only the gizmo pose is refreshed.
      if (IsPivotHandle(m_Handle.gameObject)) {
        UpdateHandles();
        return;
      }
      OnDrag(inHand, inHandle);
    }

    public virtual void UpdateGizmo() {
      // During a drag, the gizmo keeps its pose and visibility.
      if (isDragging) {
        return;
      } else if (m_Selection.count == 0 || m_Selection.IsHeld() || (Platform.mode == PlatformMode.VR && PlayerManager.vrPlayer.selectBox.gameObject.activeSelf)) {
        gameObject.SetActive(false);
        return;
      } else {
        gameObject.SetActive(true);
      }
      UpdateHandles();
    }

    public void EndDrag(Hand inHand, Interactable inHandle) {
      // Only the handle that started the drag can end it. The robot is released and followHand is
      // restored to true before OnDragEnd runs.
      if (m_Handle == inHandle) {
        if (targetRobot) {
          targetRobot.throwable.DetachFromHands();
          targetRobot.throwable.followHand = true;
          targetRobot = null;
          inHand.HoverUnlock(m_Handle);
        }
        m_Handle = null;
        OnDragEnd();
        UpdateHandles();
        Singleton<RobotManager>.I.shallowSnapZones = false;
      }
    }

    private void OnGizmoSpaceChanged(Space inSpace) {
      if (!isDragging) {
        UpdateHandles();
      }
    }

    private void OnPlatformModeChanged(PlatformMode inMode) {
      if (isActiveAndEnabled) {
        if (inMode == PlatformMode.Desktop) {
          m_DesktopCamera = PlayerManager.desktopPlayer.cameraController.camera;
        }
        UpdateSpaceProperty();
        UpdateScale();
        if (inMode == PlatformMode.Desktop) {
          m_UpdateContract.TryRegisterLateUpdate(this);
        } else {
          m_UpdateContract.TryDeregisterLateUpdate(this);
        }
      }
    }

    #endregion // Gizmo Control

    #region Handles

        /// <summary>
        /// Updates the positions and rotations of the gizmo
        /// handles based on the current selected part.
        /// </summary>
        protected virtual void UpdateHandles() {

        if (m_Selection.count == 0) {
            return;
        }

        // The last selected part is the focus: it anchors the centre calculation and supplies the
        // rotation in local space.
        Part focusedPart = m_Selection.objects[m_Selection.count - 1];

        Vector3 newPos = m_Selection.FindCenter(focusedPart.cachedTransform);
        // World space aligns the gizmo with the active build zone if one exists, otherwise with
        // the world axes. Any other value, or a missing property, uses the focused part's
        // rotation.
        Quaternion newRot = m_SpaceProperty?.Value == Space.World ?
          (Playspace.activeBuildZone != null ? Playspace.activeBuildZone.transform.rotation : Quaternion.identity) :
          focusedPart.cachedTransform.rotation;
        
        m_Gizmo.transform.SetPositionAndRotation(newPos, newRot);
        UpdateScale();
    }

    #endregion // Handles

    #region Scaling

    public void OnLateUpdate() {
      UpdateScale();
    }

    protected void UpdateScale() {
      if (Platform.mode == PlatformMode.VR) {
        // In VR, use a fixed scale
        SetHandleScale(Vector3.one * 0.5f);
        return;
      }
      // Get the relative distance from which our gizmo shows up full size
      float scale = Vector3.Distance(m_DesktopCamera.transform.position, transform.position) / m_Gizmo.identityScaleDistance;

      // Scale it directly
      Vector3 scaleAdjust = Vector3.one * scale;
      SetHandleScale(scaleAdjust);
    }

    protected virtual void SetHandleScale(Vector3 inScale) {
      transform.localScale = inScale;
    }

    #endregion // Scaling

    public bool IsPivotHandle(GameObject inObject) {
      return inObject == m_PivotHandle;
    }
  }
}
