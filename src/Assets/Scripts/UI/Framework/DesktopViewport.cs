using System;
using BeauRoutine;
using UnityEngine;
using UnityEngine.EventSystems;
using UpdateDispatching;

namespace Lorbetor
{
    /// <summary>
    /// Turns EventSystem pointer callbacks on this UI rectangle into plain C# events, and polls the
    /// mouse axes each frame while enabled to report movement. Listeners subscribe only to the
    /// events they need, and each callback does nothing when its event has no subscribers. Helpers
    /// map the rectangle's center to a camera ray and test whether the mouse is inside the
    /// rectangle.
    /// </summary>
    public class DesktopViewport : UIBehaviour, IUpdateHandler, IDragHandler, IScrollHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region Types

        public delegate void ResizeDelegate(RectTransform inRT);
        
        public delegate void DragDelegate(PointerEventData.InputButton inButton, Vector2 inDelta);
        public delegate void PointerButtonDelegate(PointerEventData.InputButton inButton);
        public delegate void PointerMoveDelegate(Vector2 inDelta);
        
        #endregion // Types

        #region Events

        public event ResizeDelegate onResize;
        
        public event DragDelegate onDrag;
        public event PointerButtonDelegate onPointerDown;
        public event PointerButtonDelegate onPointerUp;
        public event PointerMoveDelegate onScroll;
        public event PointerMoveDelegate onPointerMove;

        public event Action onMouseEnter;
        public event Action onMouseExit;

        #endregion // Events

        [SerializeField, HideInInspector] private RectTransform m_RectTransform = null;

        public RectTransform rectTransform { get { return m_RectTransform; } }

        #region Unity Events

        protected override void OnEnable() {
            base.OnEnable();
            // Polling starts and stops with the enabled state, so onPointerMove fires only while
            // the component is enabled.
            UpdateContract.RegisterUpdate(this);
        }

        protected override void OnDisable() {
            base.OnDisable();
            UpdateContract.DeregisterUpdate(this);
        }

        protected override void OnRectTransformDimensionsChange() {
            base.OnRectTransformDimensionsChange();
            if (onResize != null) {
                // The resize notification is deferred through a routine instead of being raised
                // inside the dimension-change callback.
                Routine.StartCall(() => { onResize(m_RectTransform); });
            }
        }

        public Ray GetCenterRay(Camera inCamera) {
            // TransformPoint gives the world position of the rect's center, which is then used as
            // a screen point; the two coincide for a screen-space overlay canvas.
            Vector3 location = m_RectTransform.TransformPoint(m_RectTransform.rect.center);
            return inCamera.ScreenPointToRay(location);
        }

        #endregion

        #region Pointer Events

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (onPointerDown != null) {
                onPointerDown(eventData.button);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (onDrag != null) {
                onDrag(eventData.button, eventData.delta);
            }
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null) {
                onPointerUp(eventData.button);
            }
        }

        void IScrollHandler.OnScroll(PointerEventData eventData)
        {
            if (onScroll != null) {
                onScroll(eventData.scrollDelta);
            }
        }

        void IUpdateHandler.OnUpdate()
        {
            if (onPointerMove != null) {
                // The axes report mouse movement since the last frame; a frame with no motion on
                // either axis raises nothing.
                Vector2 delta = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                if (Mathf.Abs(delta.x) > 0 || Mathf.Abs(delta.y) > 0) {
                    onPointerMove(delta);
                }
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (onMouseEnter != null) {
                onMouseEnter();
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (onMouseExit != null) {
                onMouseExit();
            }
        }

        public bool MouseIsOverViewport() {
            Vector2 localMousePosition;
            // The null camera matches a screen-space overlay canvas. The conversion can succeed
            // for points outside the rectangle, so Rect.Contains makes the final decision.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, null, out localMousePosition))
            {
                if (rectTransform.rect.Contains(localMousePosition)) {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
