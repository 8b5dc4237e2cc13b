/*
 * Drives the orientation gizmo for the desktop camera. Every late update it turns the gizmo to the
 * inverse of the camera's view, raycasts from the mouse into the gizmo's render view, and tracks
 * which handle is hovered and pressed. A click counts only when the button is pressed and released
 * over the same handle. The reset handle then resets the camera, and any other handle turns the
 * view along its axis. Pointer enter and exit decide whether the raycast runs, and disabling
 * clears the hover state.
 */
using UnityEngine;
using UpdateDispatching;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    public class DesktopCameraGizmo : MonoBehaviour, ILateUpdateHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Transform m_GizmoTransform;
        [SerializeField] private DesktopCamera m_DesktopCamera;
        [SerializeField] private Camera m_GizmoCamera;
        [SerializeField] private RectTransform m_RenderView;
        [SerializeField] private DesktopCameraGizmoHandle m_ResetHandle;

        private DesktopCameraGizmoHandle hoverHandle
        {
            get { return m_HoverHandle; }
            // Moving the hover clears the old handle's highlight and click state and highlights
            // the new one; assigning the same handle again does nothing.
            set {
                if (m_HoverHandle != value)
                {
                    if (m_HoverHandle != null)
                    {
                        m_HoverHandle.isHighlighted = false;
                        m_HoverHandle.isClicked = false;
                    }

                    m_HoverHandle = value;

                    if (m_HoverHandle != null)
                    {
                        m_HoverHandle.isHighlighted = true;
                    }
                }
            }
        }

        private DesktopCameraGizmoHandle m_HoverHandle;
        /// <summary>
        /// True only while the pointer is over this object. Outside it no raycast runs, so the
        /// hover becomes null unless a handle is held.
        /// </summary>
        private bool m_Inside;

        #region IPointerEnterHandler
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            m_Inside = true;
        }

        #endregion
        #region IPointerExitHandler
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            m_Inside = false;
        }

        #endregion
        #region IUpdate

        private void OnEnable()
        {
            UpdateContract.RegisterLateUpdate(this);
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterLateUpdate(this);
            // Clears the handle's highlight so it does not stay lit while the gizmo is off.
            hoverHandle = null;
            m_Inside = false;
        }

        void ILateUpdateHandler.OnLateUpdate()
        {
            var hitHandle = RaycastHandle();
            ProcessHandle(hitHandle);
        }

        private DesktopCameraGizmoHandle RaycastHandle()
        {
            // This rotation undoes the camera's turn relative to its reference rotation, so the
            // gizmo shows the axes as the camera sees them.
            var cameraOrientationInverted = m_DesktopCamera.transform.InverseTransformRotation(m_DesktopCamera.referenceRotation);
            m_GizmoTransform.localRotation = cameraOrientationInverted;

            Vector3 mousePosition = Input.mousePosition;
            DesktopCameraGizmoHandle hitHandle = null;
            if (m_Inside)
            {
                Vector2 mouseOnRenderArea;
                // A null camera is the form used for a screen-space overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_RenderView, mousePosition, null, out mouseOnRenderArea);
                // Subtracting rect.min moves the origin to the rect's bottom-left corner; for
                // example, the centre of a 200 by 200 rect becomes (100, 100).
                mouseOnRenderArea -= m_RenderView.rect.min;

                var ray = m_GizmoCamera.ScreenPointToRay((Vector3)mouseOnRenderArea);
                // Limits the ray to the depth between the near and far clip planes.
                float maxDistance = m_GizmoCamera.farClipPlane - m_GizmoCamera.nearClipPlane;
                RaycastHit raycastHit;

                // Only colliders on the desktop UI layer can be hit, and triggers are ignored.
                int layerMask = 1 << Layers.desktopUI;
                if (Physics.Raycast(ray, out raycastHit, maxDistance, layerMask, QueryTriggerInteraction.Ignore))
                {
                    hitHandle = raycastHit.collider.GetComponent<DesktopCameraGizmoHandle>();
                }
            }

            return hitHandle;
        }

        private void ProcessHandle(DesktopCameraGizmoHandle inHandle)
        {
            // While a handle is held down, the hover stays on it even if the mouse moves off.
            if (hoverHandle?.isClicked != true)
            {
                hoverHandle = inHandle;
            }

            if (Input.GetMouseButtonDown(0) && hoverHandle != null)
            {
                hoverHandle.isClicked = true;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // On release, a click fires only if the pointer is still on the pressed handle;
                // otherwise the hover moves to whatever is now under the mouse.
                if (hoverHandle?.isClicked == true)
                {
                    hoverHandle.isClicked = false;
                    if (hoverHandle == inHandle)
                    {
                        OnHandleClick(hoverHandle);
                    }
                    else
                    {
                        hoverHandle = inHandle;
                    }
                }
            }
        }

        private void OnHandleClick(DesktopCameraGizmoHandle inHandle)
        {
            if (inHandle == m_ResetHandle)
            {
                m_DesktopCamera.ResetCamera();
                return;
            }

            var handleRotation = inHandle.transform.localRotation;
            // The camera looks along the handle's back vector and uses the handle's up vector as
            // up, both taken from the handle's local rotation.
            m_DesktopCamera.ViewAxis(handleRotation * Vector3.back, handleRotation * Vector3.up);
        }
        #endregion
    }
}
