/*
 * Colors one gizmo handle and hides handles that point away from the viewer. A handle that is
 * highlighted but not pressed shows the hover color; otherwise it shows the color captured in
 * Awake. Alpha is 1 when the collider is enabled and 0 when it is not. With auto hide on, each
 * late update enables the collider only while the handle does not face almost straight back.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class DesktopCameraGizmoHandle : MonoBehaviour, ILateUpdateHandler
    {
        [SerializeField] private Collider m_Collider;
        [SerializeField] private ColorPropertyBlock m_ColorProperty;
        [SerializeField] private Color m_HoverColor = Color.white;
        [SerializeField] private bool m_AutoHide = true;

        private Color m_DefaultColor;

        public bool isHighlighted {
            get { return m_Highlighted; }
            set
            {
                m_Highlighted = value;
                UpdateColor();
            }
        }

        public bool isClicked
        {
            get { return m_Clicked; }
            set
            {
                m_Clicked = value;
                UpdateColor();
            }
        }

        private bool m_Highlighted;
        private bool m_Clicked;

        private void Awake()
        {
            m_DefaultColor = m_ColorProperty.color;
        }

        private void OnEnable()
        {
            if (m_AutoHide)
            {
                UpdateContract.RegisterLateUpdate(this);
            }
        }

        private void OnDisable()
        {
            if (m_AutoHide)
            {
                UpdateContract.DeregisterLateUpdate(this);
            }
        }

        private void UpdateColor()
        {
            Color c = (m_Highlighted && !m_Clicked) ? m_HoverColor : m_DefaultColor;
            c.a = m_Collider.enabled ? 1.0f : 0.0f;
            m_ColorProperty.color = c;
        }

        void ILateUpdateHandler.OnLateUpdate()
        {
            Vector3 handleForward = transform.parent.localRotation * transform.localRotation * Vector3.forward;
            // Dot product of world-forward with the handle's forward after its parent's rotation.
            // For example, a handle turned 180 degrees gives -1 and is hidden, and one at 90
            // degrees gives 0 and stays visible.
            float angle = Vector3.Dot(Vector3.forward, handleForward);

            // Raycasts do not hit a disabled collider, so hidden handles cannot be hovered or
            // clicked.
            m_Collider.enabled = (angle > -0.9f);
            UpdateColor();
        }
    }
}
