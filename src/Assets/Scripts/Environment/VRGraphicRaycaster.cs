/*
 * Lets hands aim at a world-space canvas. When a VR rig activates, every hand of it takes this
 * raycaster. Raycast then casts a ray along the hand's laser pointer, or the hand itself, against
 * each active graphic under the canvas. A graphic is hit when it accepts raycasts and its own
 * Graphic.Raycast check passes. The ray must also meet its rectangle in front of the origin, with
 * no enabled RectMask2D above clipping that point. Hits are appended in hierarchy order with their
 * distance, world point and normal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// Finds the graphics of a world-space canvas that a VR hand's laser points at.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class VRGraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Also serves as eventCamera, which VRInputModule uses to turn hit points into screen
        /// points.
        /// </summary>
        [SerializeField] private Camera m_EventCamera = null;

        /// <summary>
        /// Reused buffers, so a raycast allocates neither a list nor a corner array.
        /// </summary>
        private readonly List<Graphic> m_Graphics = new List<Graphic>();
        private readonly Vector3[] m_Corners = new Vector3[4];

        public override Camera eventCamera
        {
            get { return m_EventCamera; }
        }

        private void Awake()
        {
            BeauCast.Messenger.Require(this).Register<VRPlayer.Rig>(VRPlayer.Message.RigActivated, OnRigActivated);
        }

        // the hands of the rig that comes on point their lasers at this canvas
        private void OnRigActivated(VRPlayer.Rig inRig)
        {
            // With several such canvases, each hand keeps whichever raycaster handled the message
            // last.
            foreach (VRHandBase hand in inRig.hands)
            {
                if (hand != null)
                    hand.graphicsRaycaster = this;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            VRHandBase hand = eventData.GetHand();
            // Pointer events without a hand, such as the mouse's, get no results from here.
            if (hand == null)
                return;

            Transform origin = hand.UI != null && hand.UI.laserPointer != null ? hand.UI.laserPointer.transform : hand.transform;
            Ray ray = new Ray(origin.position, origin.forward);

            GetComponentsInChildren(false, m_Graphics);
            for (int i = 0; i < m_Graphics.Count; i++)
            {
                Graphic graphic = m_Graphics[i];
                // Graphic.Raycast applies the graphic's own checks at the event's screen position,
                // such as CanvasGroups that block raycasts.
                if (!graphic.raycastTarget || !graphic.Raycast(eventData.position, m_EventCamera))
                    continue;

                if (TryHit(graphic.rectTransform, ray, out float distance, out Vector3 point) && !Masked(graphic, ray))
                {
                    resultAppendList.Add(new RaycastResult()
                    {
                        gameObject = graphic.gameObject,
                        module = this,
                        distance = distance,
                        index = resultAppendList.Count,
                        worldPosition = point,
                        worldNormal = -graphic.rectTransform.forward
                    });
                }
            }
            // Cleared so the buffer holds no graphics between raycasts.
            m_Graphics.Clear();
        }

        /// <summary>Whether an enabled RectMask2D above the graphic clips it where the laser meets it.</summary>
        private bool Masked(Graphic inGraphic, Ray inRay)
        {
            // GetComponentsInParent includes the graphic itself. A row scrolled out of a scroll
            // view's masked viewport is still hit in its own rectangle but misses the viewport's,
            // so it is dropped.
            foreach (RectMask2D mask in inGraphic.GetComponentsInParent<RectMask2D>())
                if (mask.enabled && !TryHit(mask.rectTransform, inRay, out _, out _))
                    return true;
            return false;
        }

        private bool TryHit(RectTransform inRect, Ray inRay, out float outDistance, out Vector3 outPoint)
        {
            outDistance = 0;
            outPoint = Vector3.zero;

            inRect.GetWorldCorners(m_Corners);
            // Three world corners define the rectangle's plane; a ray parallel to it, or meeting
            // it behind the origin, misses.
            Plane plane = new Plane(m_Corners[0], m_Corners[1], m_Corners[2]);
            if (!plane.Raycast(inRay, out outDistance) || outDistance < 0)
                return false;

            outPoint = inRay.GetPoint(outDistance);
            // Tested in the rectangle's local space, where rect already includes the pivot offset;
            // local z is dropped.
            Vector3 local = inRect.InverseTransformPoint(outPoint);
            return inRect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
