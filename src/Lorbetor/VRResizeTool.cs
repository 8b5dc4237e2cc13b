/*
 * Shows a world-space size readout and paired axis arrows around the object being resized in VR,
 * driven by ResizeTool messages. A Started message attaches the arrows to the resizer's transform
 * for each axis in its resize mask and registers for late updates. Resized messages lock in the
 * first axis reported and move that axis's arrows as the size changes. Ended, or disabling the
 * component, returns the arrows to the holder, clears the resizer and deregisters. While
 * registered, every late update places the label between the camera and the hands.
 */
using BeauCast;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UpdateDispatching;

namespace Lorbetor {
    public class VRResizeUI : MonoBehaviour, ILateUpdateHandler
    {
        /// <summary>
        /// Shown from Started until Ended; when a resize ends the arrows are parented back under
        /// it.
        /// </summary>
        [SerializeField]
        private GameObject m_Holder = null;
        /// <summary>
        /// Arrows come in pairs per axis: index 2i sits on the negative face of axis i and 2i+1 on
        /// the positive face, for axes 0 to 2, so at least six entries are needed.
        /// </summary>
        [SerializeField, FormerlySerializedAs("arrows")]
        private Transform[] m_Arrows = null;
        [SerializeField, FormerlySerializedAs("label")]
        private TextMeshProUGUI m_Label = null;
        /// <summary>
        /// Multiplies the square root of the label distance to give the label's uniform scale.
        /// </summary>
        [SerializeField]
        private float m_DistScale = 0.006f;
        /// <summary>
        /// m_MinDist and m_MaxDist clamp the label's distance from the camera; m_MaxDist is also
        /// the cut-off in the face-point search in PositionLabel.
        /// </summary>
        [SerializeField]
        private float m_MinDist = 4;
        [SerializeField]
        private float m_MaxDist = 100;

        [System.NonSerialized]
        private UpdateContract m_UpdateContract;

        private Messenger m_Messenger;
        private ResizerBase m_Resizer;

        /// <summary>
        /// -1 means no axis is locked yet; otherwise the index of the only axis whose arrows stay
        /// visible for the rest of the resize.
        /// </summary>
        private int m_Axis;

        /// <summary>
        /// About 0.174: targets within 80 degrees of the camera's forward get their label direction
        /// limited to ClampMaxAngle (45 degrees) from forward.
        /// </summary>
        static private readonly float ClampDotThreshold = Mathf.Cos(80 * Mathf.Deg2Rad);
        static private readonly float ClampMaxAngle = 45 * Mathf.Deg2Rad;

        private void Awake()
        {
            // Arrows start hidden, so none show until a Started message reports which axes can be
            // resized.
            for (int i = 0, len = m_Arrows.Length; i < len; ++i)
            {
                m_Arrows[i].gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            // The messenger is looked up once and kept, so re-enabling registers on the same
            // instance.
            if (!m_Messenger)
            {
                m_Messenger = Messenger.Require(this);
            }

            m_Messenger.Register<ResizeTool.Message.Args>(ResizeTool.Message.Started, OnResizeStarted);
            m_Messenger.Register<ResizeTool.Message.Args>(ResizeTool.Message.Resized, OnResize);
            m_Messenger.Register(ResizeTool.Message.Ended, OnResizeEnded);

            // Starts each enable idle: holder hidden and no axis locked, matching the state
            // OnResizeEnded leaves behind.
            m_Holder.SetActive(false);
            m_Axis = -1;
        }

        private void OnDisable()
        {
            m_Messenger.Deregister<ResizeTool.Message.Args>(ResizeTool.Message.Started, OnResizeStarted);
            m_Messenger.Deregister<ResizeTool.Message.Args>(ResizeTool.Message.Resized, OnResize);
            m_Messenger.Deregister(ResizeTool.Message.Ended, OnResizeEnded);

            // Runs the end-of-resize cleanup, so a disable mid-resize still returns the arrows,
            // drops the resizer and stops the late update that would read it.
            OnResizeEnded();
        }

        private void OnResizeStarted(ResizeTool.Message.Args inArgs)
        {
            m_Resizer = inArgs.resizer;

            m_Holder.SetActive(true);

            // Half extents in the resizer's local units, used for both the arrow offsets and the
            // label bounds.
            Vector3 half = (Vector3) m_Resizer.size * 0.5f;

            UpdateText(m_Resizer.size, m_Resizer.resizeMask);

            PositionLabel(m_Resizer.cachedTransform, m_Resizer.size);

            // Bit i of the mask enables axis i; for example a mask of 5 (binary 101) shows the x
            // and z arrow pairs and hides y.
            int mask = (int) inArgs.resizer.resizeMask;
            for(int i = 0; i < 3; ++i)
            {
                Transform t1 = m_Arrows[i * 2];
                Transform t2 = m_Arrows[(i * 2) + 1];
                if ((mask & (1 << i)) != 0)
                {
                    Vector3 axis = Vector3.zero;

                    // Parenting with worldPositionStays false makes localPosition resizer-space.
                    // For a size of 4 on this axis, half is 2, so the arrows sit at -2.5 and +2.5,
                    // half a unit outside each face.
                    t1.SetParent(m_Resizer.transform, false);
                    axis[i] = -0.5f - half[i];
                    t1.localPosition = axis;
                    t2.SetParent(m_Resizer.transform, false);
                    axis[i] = half[i] + 0.5f;
                    t2.localPosition = axis;

                    t1.gameObject.SetActive(true);
                    t2.gameObject.SetActive(true);
                }
                else
                {
                    t1.gameObject.SetActive(false);
                    t2.gameObject.SetActive(false);
                }
            }

            // Pairs with the deregistration in OnResizeEnded, which clears m_Resizer at the same
            // time; OnLateUpdate relies on m_Resizer being set.
            m_UpdateContract.TryRegisterLateUpdate(this);
        }

        private void OnResize(ResizeTool.Message.Args inArgs)
        {
            // The first message carrying a real axis locks it; later axis values don't change
            // which arrows are shown until the resize ends.
            if (m_Axis == -1 && inArgs.axis != -1)
            {
                SetActiveAxis(inArgs.axis);
            }

            // Bounds and label text refresh on every Resized message, including ones that arrive
            // after the axis is already locked.
            UpdateBounds(inArgs.resizer.size, inArgs.axis, inArgs.resizer.resizeMask);
        }

        private void OnResizeEnded()
        {
            m_Holder.SetActive(false);
            // Reparenting to the holder keeps the arrows from staying attached to the resized
            // object after the resize.
            for(int i = 0, len = m_Arrows.Length; i < len; ++i)
                m_Arrows[i].SetParent(m_Holder.transform, false);
            m_Resizer = null;
            m_Axis = -1;

            m_UpdateContract.TryDeregisterLateUpdate(this);
        }

        private void SetActiveAxis(int inAxis)
        {
            // Hides both arrows of every axis except the chosen one.
            m_Axis = inAxis;
            for (int i = 0; i < 3; ++i)
            {
                bool active = inAxis == i;
                m_Arrows[i * 2].gameObject.SetActive(active);
                m_Arrows[(i * 2) + 1].gameObject.SetActive(active);
            }
        }

        private void UpdateBounds(Vector3Int inSize, int inAxis, AxisMask inMask)
        {
            // Only the pair for the given axis is moved, using the same offset as in
            // OnResizeStarted: each arrow sits half a unit beyond its face.
            Transform a1 = m_Arrows[inAxis * 2];
            Transform a2 = m_Arrows[(inAxis * 2) + 1];

            Vector3 half = (Vector3) inSize * 0.5f;
            Vector3 axis = Vector3.zero;
            axis[inAxis] = -0.5f - half[inAxis];
            a1.localPosition = axis;
            axis[inAxis] = half[inAxis] + 0.5f;
            a2.localPosition = axis;

            UpdateText(inSize, inMask);
        }

        private void PositionLabel(Transform inResizeTransform, Vector3Int inSize)
        {
            // Starts from the midpoint between the two hands' hover spheres.
            var hands = PlayerManager.vrPlayer.hands;
            Vector3 pos = Vector3.Lerp(hands[0].hoverSphereTransform.position,
                hands[1].hoverSphereTransform.position, 0.5f);

            Transform cameraTransform = PlayerManager.vrPlayer.cameraTransform;
            Vector3 camPos = cameraTransform.position;

            // The camera and hand points are taken into the resizer's local space, where the box
            // is axis-aligned and centred on the origin.
            Vector3 resizeLSPos = inResizeTransform.InverseTransformPoint(camPos);

            Bounds bounds = new Bounds(Vector3.zero, inSize);
            Vector3 resizeLSTarget = inResizeTransform.InverseTransformPoint(pos);
            // Clamps the hand midpoint onto or into the box; pos is then that clamped point in
            // world space.
            resizeLSTarget = bounds.ClosestPoint(resizeLSTarget);
            pos = inResizeTransform.TransformPoint(resizeLSTarget);

            // toPentagonMag holds the squared camera-to-target distance; toPentagon then becomes
            // the unit direction from the camera to the target.
            Vector3 toPentagon = resizeLSTarget - resizeLSPos;
            float toPentagonMag = toPentagon.sqrMagnitude;
            toPentagon.Normalize();

            {
                float closestDist = float.MaxValue;
                Vector3 closestPoint = resizeLSTarget;
                // For each axis, tries points one unit outside the min and max faces, keeping the
                // target's other coordinates. The point nearest the camera wins, but only if it is
                // nearer than the target itself and its squared projection along the
                // camera-to-target direction exceeds m_MaxDist. If no point qualifies, the clamped
                // target stays.
                for(int i = 0; i < 3; ++i)
                {
                    Vector3 bndPoint = resizeLSTarget;
                    bndPoint[i] = bounds.min[i] - 1f;
                    float distSq = (bndPoint - resizeLSPos).sqrMagnitude;
                    float projDist = Vector3.Project(bndPoint - resizeLSPos, toPentagon).sqrMagnitude;
                    if (distSq < closestDist && projDist > m_MaxDist && distSq < toPentagonMag)
                    {
                        closestDist = distSq;
                        closestPoint = bndPoint;
                    }

                    bndPoint[i] = bounds.max[i] + 1f;
                    distSq = (bndPoint - resizeLSPos).sqrMagnitude;
                    projDist = Vector3.Project(bndPoint - resizeLSPos, toPentagon).sqrMagnitude;
                    if (distSq < closestDist && projDist > m_MaxDist && distSq < toPentagonMag)
                    {
                        closestDist = distSq;
                        closestPoint = bndPoint;
                    }
                }
                resizeLSTarget = closestPoint;
            }

            // The chosen point only sets the label's distance below; the label's direction still
            // comes from pos.
            Vector3 ws = inResizeTransform.TransformPoint(resizeLSTarget);

            Vector3 dirTowards = (pos - cameraTransform.position).normalized;
            Vector3 lookForward = cameraTransform.forward;
            float dot = Vector3.Dot(dirTowards, lookForward);

            Vector3 proj = Vector3.Project(ws - camPos, dirTowards);

            // The projected length minus half a unit is clamped. For example, a length of 2.5
            // gives 2.0, which clamps up to m_MinDist (4 by default).
            float label_dist = Mathf.Clamp(proj.magnitude - 0.5f, m_MinDist, m_MaxDist);
            // Inside the 80-degree cone, the direction is rotated from forward toward the target
            // by at most 45 degrees. A target 60 degrees off therefore puts the label 45 degrees
            // off forward, and one 30 degrees off is reached exactly. Outside the cone, the
            // direction is left as is.
            if (dot > ClampDotThreshold)
            {
                dirTowards = Vector3.RotateTowards(lookForward, dirTowards, ClampMaxAngle, 1f);
            }

            Vector3 labelOrigin = camPos + (dirTowards * label_dist);

            // Scale grows with the square root of distance: at 16 units it is 4 × 0.006 = 0.024.
            transform.localScale = Vector3.one * (Mathf.Sqrt(label_dist) * m_DistScale);
            // The label faces along the view direction, keeping the camera's up.
            transform.SetPositionAndRotation(labelOrigin, Quaternion.LookRotation(dirTowards, cameraTransform.up));
        }

        private void UpdateText(Vector3Int inSize, AxisMask inMask)
        {
            m_Label.text = ResizeUI.GetSizeText(inSize, inMask);
        }

        /// <summary>
        /// Re-places the label every late update so it follows head and hand movement during the
        /// resize.
        /// </summary>
        void ILateUpdateHandler.OnLateUpdate()
        {
            PositionLabel(m_Resizer.cachedTransform, m_Resizer.size);
        }
    }
}
