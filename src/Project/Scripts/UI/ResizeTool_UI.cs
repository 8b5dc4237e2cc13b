/*
 * Shows a floating label with the current size while the resize tool is active. Started, Resized
 * and Ended messages show, update and hide the holder. Between Started and Ended a late-update
 * registration keeps the label over the resized object's screen position, clamped inside its
 * parent rect.
 */
using System;
using BeauCast;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor {
  public class ResizeUI : MonoBehaviour, ILateUpdateHandler {
    #region Inspector

    [SerializeField] private RectTransform m_Holder = null;
    [SerializeField] private TextMeshProUGUI m_Label = null;

    #endregion // Inspector

    private Messenger m_Messenger;
    private Transform m_ResizeTransform;
    private Vector3 m_WorldCenter;

    [NonSerialized] private UpdateContract m_UpdateContract;

    #region  Monobehaviour 

    /// <summary>
    /// Z-mask order puts z first. Example: size (2,3,4) with mask Z gives "4 x 2 x 3"; any other
    /// mask gives "2 x 3 x 4".
    /// </summary>
    public static string GetSizeText(Vector3Int inSize, AxisMask inMask) {
      if (inMask == AxisMask.Z) {
        return inSize.z.ToString() + " x " + inSize.x.ToString() + " x " + inSize.y.ToString();
      } else {
        return inSize.x.ToString() + " x " + inSize.y.ToString() + " x " + inSize.z.ToString();
      }
    }

    private void OnEnable() {
      // The messenger is created only once and reused across enable cycles.
      if (!m_Messenger) {
        m_Messenger = Messenger.Require(this);
      }
      m_Messenger.Register<ResizeTool.Message.Args>(ResizeTool.Message.Started, OnResizeStarted);
      m_Messenger.Register<ResizeTool.Message.Args>(ResizeTool.Message.Resized, OnResize);
      m_Messenger.Register(ResizeTool.Message.Ended, OnResizeEnded);
      m_Holder.gameObject.SetActive(false);
    }

    private void OnDisable() {
      m_Messenger.Deregister<ResizeTool.Message.Args>(ResizeTool.Message.Started, OnResizeStarted);
      m_Messenger.Deregister<ResizeTool.Message.Args>(ResizeTool.Message.Resized, OnResize);
      m_Messenger.Deregister(ResizeTool.Message.Ended, OnResizeEnded);
      // Also hides the label and stops late updates if the tool was mid-resize when this object
      // was disabled.
      OnResizeEnded();
    }

    #endregion // Monobehaviour

    #region Handlers

    private void OnResizeStarted(ResizeTool.Message.Args inArgs) {
      m_Holder.gameObject.SetActive(true);
      m_Label.text = GetSizeText(inArgs.size, inArgs.resizer.resizeMask);
      m_ResizeTransform = inArgs.resizer.cachedTransform;
      m_WorldCenter = m_ResizeTransform.position;

      ((ILateUpdateHandler)this).OnLateUpdate();
      m_UpdateContract.TryRegisterLateUpdate(this);
    }

    private void OnResize(ResizeTool.Message.Args inArgs) {
      m_Label.text = GetSizeText(inArgs.size, inArgs.resizer.resizeMask);
      m_WorldCenter = m_ResizeTransform.position;
    }

    private void OnResizeEnded() {
      m_Holder.gameObject.SetActive(false);
      m_UpdateContract.TryDeregisterLateUpdate(this);
      m_ResizeTransform = null;
    }

    /// <summary>
    /// Projects the world center to screen space, then into the parent's local space; a null camera
    /// means screen coordinates are used directly. It then clamps so the holder fits inside the
    /// parent. Example: parent 800 wide, holder 200 wide gives x limited to -300..300.
    /// </summary>
    void ILateUpdateHandler.OnLateUpdate() {

      RectTransform holderParent = (RectTransform)transform.parent;
      Vector3 screenPoint = PlayerManager.desktopPlayer.cameraController.camera.WorldToScreenPoint(m_WorldCenter);
      RectTransformUtility.ScreenPointToLocalPointInRectangle(holderParent, screenPoint, null, out Vector2 localPoint);

      Vector2 halfHolderSize = m_Holder.rect.size * 0.5f;
      Vector2 halfParentSize = holderParent.rect.size * 0.5f;

      localPoint.x = Mathf.Clamp(localPoint.x, halfHolderSize.x - halfParentSize.x, halfParentSize.x - halfHolderSize.x);
      localPoint.y = Mathf.Clamp(localPoint.y, halfHolderSize.y - halfParentSize.y, halfParentSize.y - halfHolderSize.y);
      transform.localPosition = localPoint;
    }

    #endregion // Handlers
  }
}
