/*
 * Shows a slowly spinning preview of a robot that the user can drag to turn. LoadPreview scales
 * the robot to fit the box collider and sits it on the table, then LoadAnimatedPreviewRoutine
 * spawns every part at once, each flying in after a short stagger; Clear hands the parts back to
 * RobotManager. The pointer and drag handlers and OnUpdate share m_Rot and m_Speed. While a press
 * is held, the drag handlers set the yaw directly; after release, OnUpdate eases the speed back to
 * the default and advances the yaw. OnUpdate runs only while the object is enabled and registered
 * with the update dispatcher.
 */
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UpdateDispatching;

namespace Lorbetor {
    public class Turntable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IUpdateHandler {

        public bool loaded { get; private set; }

        [SerializeField] private Transform m_Mount;
        [SerializeField] private BoxCollider m_BoxCollider;
        /// <summary>
        /// Degrees per second the mount spins at rest; OnEndDrag flips its sign so the idle spin
        /// keeps the direction of the last drag.
        /// </summary>
        [SerializeField] private float m_DefaultSpeed = 10;
        /// <summary>
        /// Fraction of the gap between current and default speed closed on each update, so the ease
        /// depends on update rate, not elapsed time.
        /// </summary>
        [SerializeField] private float m_Lerp = 0.05f;
        /// <summary>
        /// Degrees of turn per unit of horizontal pointer travel in the rect's local space.
        /// </summary>
        [SerializeField] private float m_DragSpeed = 10;
        [SerializeField] private float m_TableHeight = 25;
        [SerializeField] private bool m_Interactable;
        private Stack<Part> m_Parts = new Stack<Part>();
        private Transform m_RobotTransform;
        private RectTransform m_RectTransform;
        private Vector2 m_DragPos;
        private float m_DragTime;
        /// <summary>
        /// Mount yaw in degrees, never wrapped to 0–360; the euler assignment in OnUpdate accepts
        /// any angle.
        /// </summary>
        private float m_Rot;
        private bool m_Dragging;
        private float m_Speed;

        [System.NonSerialized]
        private UpdateContract m_UpdateContract;

        #region Unity Events

        private void Awake() {
            m_RectTransform = (RectTransform) transform;
        }

        /// <summary>
        /// Registration is what drives OnUpdate, so the spin stops while the object is disabled.
        /// </summary>
        private void OnEnable() {
            m_UpdateContract.TryRegisterUpdate(this);
        }

        private void OnDisable() {
            m_UpdateContract.TryDeregisterUpdate(this);
        }

        #endregion // Unity Events

        public IEnumerator LoadPreview(RobotData inData) {
            if (m_RobotTransform == null) {
                m_RobotTransform = new GameObject("Robot").transform;
                m_RobotTransform.SetParent(m_Mount, false);
            }

            // Bounds are rotated first so the fit and centering use the orientation the robot is
            // shown in.
            GridBounds bounds = inData.rotation * inData.bounds;

            float scale = 100;

            var collectionSize = m_BoxCollider.size;
            float size = Mathf.Min(collectionSize.x, collectionSize.y, collectionSize.z);

            var robotSize = bounds.size;
            robotSize *= scale;
            float largestDimension = Mathf.Max(robotSize.x, robotSize.y, robotSize.z);

            // Example: collider size (2, 3, 4) gives size 2; bounds size (0.05, 0.1, 0.02) times
            // 100 is (5, 10, 2), largest 10, so sizeMult is 0.2 and scale becomes 20.
            float sizeMult = size / largestDimension;

            // Only shrinks: a robot that already fits keeps the base scale of 100.
            if (sizeMult < 1) {
                scale *= sizeMult;
            }

            loaded = true;

            // Centers on X and Z and lifts the robot so its lowest point sits at m_TableHeight;
            // with min.y 0.02 at scale 20, y is m_TableHeight - 0.4.
            var center = bounds.center;
            // assumes that the robot is already flush with y = 0
            Vector3 pos = new Vector3(-center.x * scale, m_TableHeight - bounds.min.y * scale, -center.z * scale);
            yield return LoadAnimatedPreviewRoutine(inData, pos, inData.rotation, scale, Layers.desktopUI);
        }

        /// <summary>
        /// Needs m_RobotTransform, which only LoadPreview creates. An inPartLayer of -1 leaves part
        /// layers as spawned. All part routines run together, so this finishes when the last part
        /// lands.
        /// </summary>
        public IEnumerator LoadAnimatedPreviewRoutine(RobotData inData, Vector3 inLocalPosition, Quaternion inLocalRotation, float inScale, int inPartLayer = -1) {
            m_RobotTransform.localScale = new Vector3(inScale, inScale, inScale);
            m_RobotTransform.localPosition = inLocalPosition;
            m_RobotTransform.localRotation = inLocalRotation;

            // wait a single frame
            yield return null;

            var routines = new IEnumerator[inData.parts.Count];
            for (int i = 0; i < inData.parts.Count; i++) {
                routines[i] = SpawnPreviewPartRoutine(inData.parts[i], i, inPartLayer);
            }
            yield return Routine.Combine(routines);
        }

        private IEnumerator SpawnPreviewPartRoutine(IPartData inData, int inIndex, int inPartLayer) {
            // pause for the index for the animation
            yield return inIndex * 0.011f;

            var part = RobotUtil.SpawnPart(inData, 0, m_RobotTransform);
            if (part) {
                // Kept so Clear can recycle every spawned part.
                m_Parts.Push(part);
                part.SetSnapZoneEnabled(false);
                if (part.partType == PartType.Motor) {
                    ((MotorBase) part.controllable).SetArrowVisible(false);
                } else if (part.partType == PartType.Rod) {
                    var xray = part.GetComponentInChildren<XRayRod>();
                    if (xray != null) xray.gameObject.SetActive(false);
                }

                // The spawn pose is saved as the target, then the part is thrown 5 to 10 units in
                // a random direction with a random rotation and tweened back over 0.05.
                Vector3 pos = part.cachedTransform.localPosition;
                part.cachedTransform.localPosition += Random.onUnitSphere * Random.Range(5f, 10f);

                Quaternion rot = part.cachedTransform.localRotation;
                part.cachedTransform.localRotation = Random.rotation;

                if (inPartLayer != -1) {
                    part.highlightable.SetDefaultLayer(inPartLayer);
                }
                // Renderers stay off until Clear turns them back on before recycling.
                part.highlightable.SetRenderersEnabled(false);

                yield return Routine.Combine(
                    part.cachedTransform.MoveTo(pos, 0.05f, Axis.XYZ, Space.Self),
                    part.cachedTransform.RotateQuaternionTo(rot, 0.05f, Space.Self)
                );
            }
        }

        public void Clear() {
            if (m_RobotTransform != null) {
                while (m_Parts.Count > 0) {
                    var part = m_Parts.Pop();
                    // Layer 0 and renderers are restored so a pooled part goes back in its default
                    // state.
                    part.highlightable.SetDefaultLayer(0);
                    part.highlightable.SetRenderersEnabled(true);
                    Singleton<RobotManager>.I.RecyclePart(part);
                }
                loaded = false;
            }
            // The speed resets even when nothing was loaded.
            m_Speed = m_DefaultSpeed;
        }

        /// <summary>
        /// With no drag threshold, a drag begins on the first pointer movement.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData eventData) {
            if (m_Interactable) {
                eventData.useDragThreshold = false;
            }
        }

        public void OnBeginDrag(PointerEventData eventData) {
            if (m_Interactable) {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_RectTransform, eventData.position, eventData.pressEventCamera, out m_DragPos);
                m_Rot = m_Mount.localEulerAngles.y;
                m_DragTime = Time.realtimeSinceStartup;
            }
        }

        public void OnDrag(PointerEventData eventData) {
            if (m_Interactable) {
                Vector2 pos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_RectTransform, eventData.position, eventData.pressEventCamera, out pos);

                // Moving the pointer left raises the yaw: with m_DragSpeed 10, moving 3 units left
                // adds 30 degrees.
                float rot = m_Rot + ((m_DragPos.x - pos.x) * m_DragSpeed);

                float time = Time.realtimeSinceStartup;
                float dt = time - m_DragTime;
                // Angular speed in degrees per second, kept for the coast after release; 30
                // degrees in 0.02 would be 1500 and clamps to 1000. A zero or negative dt gives 0
                // instead of dividing.
                m_Speed = (dt <= 0) ? 0 : Mathf.Clamp((rot - m_Rot) / dt, -1000, 1000);

                m_Rot = rot;
                m_DragTime = time;
                m_DragPos = pos;
            }
        }

        /// <summary>
        /// Runs even when not interactable. A zero speed counts as positive, so a negative default
        /// flips to positive if the drag ended still.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData) {
            if (m_DefaultSpeed < 0 != m_Speed < 0) {
                m_DefaultSpeed *= -1;
            }
        }

        /// <summary>
        /// Zeroing the speed halts the table on press, and m_Dragging stops OnUpdate from advancing
        /// the yaw while the drag handlers set it.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) {
            if (m_Interactable) {
                m_Dragging = true;
                m_Speed = 0;
            }
        }

        public void OnPointerUp(PointerEventData eventData) {
            m_Dragging = false;
        }

        /// <summary>
        /// Eases toward the default speed and spins using unscaled time, so the table turns while
        /// time scale is zero. Example: speed 1000, default 10, m_Lerp 0.05 gives 950.5 after one
        /// update.
        /// </summary>
        public void OnUpdate() {
            if (!m_Dragging) {
                m_Speed = Mathf.Lerp(m_Speed, m_DefaultSpeed, m_Lerp);
                m_Rot += m_Speed * Time.unscaledDeltaTime;
            }

            // Applied on every update, including during a drag, so drag changes to m_Rot show at
            // once.
            m_Mount.localEulerAngles = new Vector3(0, m_Rot, 0);
        }
    }
}
