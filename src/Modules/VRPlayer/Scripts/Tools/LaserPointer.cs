/*
 * Draws a curved laser from the hand and drives the hand's hover sphere along it while isOn is
 * true. Each frame the update routine does three things. With an empty hand it raycasts to set the
 * target distance to the first hit, or to MaxDistance. While holding an object it lets the
 * trackpad or joystick scroll that distance. It then moves the sphere and rebuilds the line as a
 * Bezier curve. Summon pulls a held object back by setting the target to zero. The laser switches
 * itself off once the sphere comes within 0.25 of that target. State changes, summons and attaches
 * are broadcast on this object's messenger.
 */
using System.Collections;
using Beaudio;
using BeauCast;
using BeauRoutine;
using RuleScript;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR;

namespace Lorbetor
{
    public class LaserPointer : MonoBehaviour
    {
        [SerializeField]
        [FormerlySerializedAs("lineRenderer")]
        private LineRenderer m_LineRenderer = null;
        [SerializeField]
        private ColorPropertyBlock m_LineColor = null;
        public const float MaxDistance = 1000;
        public const float LineSegmentLength = 5f;
        public const float ScrollSpeed = 25;
        public const float SmallScale = .75f;
        public const float LargeScale = 1.5f;

        [SerializeField]
        [FormerlySerializedAs("scrollWheel")]
        private Transform m_ScrollWheel = null;

        public LineRenderer lineRenderer { get { return m_LineRenderer; } }
        public ColorPropertyBlock lineColor { get { return m_LineColor; } }

        /// <summary>
        /// Shared point buffer of 1000 / 5 + 1 = 201 entries, enough for one point per segment at
        /// maximum distance. It is filled and passed to the line within a single routine step.
        /// </summary>
        static private Vector3[] s_PointCache = new Vector3[Mathf.RoundToInt(MaxDistance / LineSegmentLength) + 1];

        static public class Message
        {
            static public readonly MsgType<LaserPointer> IsOnChanged = MsgType.Declare<LaserPointer>("LaserPointer.IsOnChanged").Immediate().Discard();
            static public readonly MsgType<LaserPointer> Summon = MsgType.Declare<LaserPointer>("LaserPointer.Summon").Immediate().Discard();
            static public readonly MsgType<LaserPointer> Attach = MsgType.Declare<LaserPointer>("LaserPointer.Attach").Immediate().Discard();
        }

        private bool m_IsOn = false;
        /// <summary>
        /// The hover sphere's original parent, restored when the laser turns off.
        /// </summary>
        private Transform m_SphereParent;
        /// <summary>
        /// Distance along the forward axis where the line ends: the raycast hit, the scrolled
        /// distance, or zero while summoning.
        /// </summary>
        private float m_TargetDist;
        private float m_StartTouch;
        private VRHandBase m_Hand;
        public float castRadius = 0.05f;

        private Routine m_Routine;
        private bool m_Summoning = false;

        private const float k_ScrollTimeThreshold = 0.3f;
        private float m_BaseWidth;
        private float m_BaseSphereScale;

        private Messenger m_Messenger;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                // Assigning the current value does nothing, so sounds and the IsOnChanged
                // broadcast happen only on a real change.
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    m_Summoning = false;
                    if (value)
                    {
				    	if (m_ScrollWheel)
		            		m_ScrollWheel.localScale = Vector3.one * SmallScale;

                        // The sphere is unparented so the routine can place it in world space
                        // along the laser.
                        m_Hand.hoverSphereTransform.SetParent(null);
                        m_LineRenderer.enabled = true;
                        m_Routine.Replace(this, UpdateRoutine());
                        AudioEngine.PostEvent(1830348312, AudioObject.Require(this));
                    }
                    else
                    {
                        m_Routine.Stop();
                        // Reparenting and zeroing the local position put the sphere back on the
                        // hand.
                        m_Hand.hoverSphereTransform.SetParent(m_SphereParent);
                        m_Hand.hoverSphereTransform.localPosition = Vector3.zero;
                        m_LineRenderer.enabled = false;
                        if (m_ScrollWheel)
                            m_ScrollWheel.gameObject.SetActive(false);
                        AudioEngine.PostEvent(-1391779496, AudioObject.Require(this));
                    }
                    m_Messenger.Broadcast(Message.IsOnChanged, this);
                }
            }
        }

        private void Awake() {
            // The unscaled width is captured before any scaling, so later scale changes always
            // multiply from the base width and never compound.
            m_BaseWidth = m_LineRenderer.startWidth;
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<float>(VRPlayer.Message.ScaleChanged, OnScaleChanged);
            m_LineRenderer.enabled = false;
        }

        private void Start() {
            m_Hand = GetComponentInParent<VRHandBase>();
            m_SphereParent = m_Hand.hoverSphereTransform.parent;
            // The sphere's world scale is recorded once here, and OnScaleChanged multiplies it by
            // the player scale.
            m_BaseSphereScale = m_Hand.hoverSphereTransform.lossyScale.x;
            m_Hand.onAttach += OnAttach;
            m_Hand.onDetach += OnDetach;
	        if (m_ScrollWheel) {
        		m_ScrollWheel.localScale = Vector3.one * SmallScale;
	        	m_ScrollWheel.gameObject.SetActive(false);
	        }

            // Applies the player's current scale so the line starts with the right width before
            // any ScaleChanged message arrives.
            float baseWidth = m_BaseWidth * PlayerManager.vrPlayer.transformController.scale;
            m_LineRenderer.startWidth = baseWidth;
            m_LineRenderer.endWidth = baseWidth;
        }

        private void OnAttach(Hand inHand) {
            if (isOn) {
		        if (m_ScrollWheel) {
	        		m_ScrollWheel.localScale = Vector3.one * SmallScale;
	        		 m_ScrollWheel.gameObject.SetActive(true);
		        }
                m_Messenger.Broadcast(Message.Attach, this);
            }
        }

        private void OnDetach(Hand inHand) {
            if (m_ScrollWheel)
	            m_ScrollWheel.gameObject.SetActive(false);
        }

        private void OnScaleChanged(float inScale) {
            float baseWidth = m_BaseWidth * inScale;
            m_LineRenderer.startWidth = baseWidth;
            m_LineRenderer.endWidth = baseWidth;

            if (isOn) {
                // The sphere is only rescaled while the laser is on, because it is then detached
                // from the hand.
                float scale = m_BaseSphereScale * inScale;
                m_Hand.hoverSphereTransform.localScale = new Vector3(scale, scale, scale);
            }
        }

        public void Summon() {
            // Summoning only starts while the hand is holding something; an empty hand ignores the
            // call.
            if (!m_Hand.isEmpty) {
                m_Summoning = true;
                m_TargetDist = 0;

                m_Messenger.Broadcast(Message.Summon, this);
            }
        }

        private IEnumerator UpdateRoutine()
        {
            bool scrolling = false;
            bool lookForScroll = false;

            while (true) {
                // With an empty hand, any summon is cancelled and the distance comes from a
                // raycast. The mask removes layer 2, Unity's built-in Ignore Raycast layer, from
                // the hover layers.
                if (m_Hand.isEmpty) {
                    m_Summoning = false;
                    m_TargetDist = MaxDistance;
                    RaycastHit[] hits = PhysicsUtil.tempRaycastHits;
                    Ray r = new Ray(transform.position, transform.forward);
                    Interactable inter;
                    int count;
                    float dist;
                    m_Hand.InteractableRaycast(r, m_TargetDist, (int) m_Hand.hoverLayerMask & ~(1 << 2), hits, out inter, out count, out dist);
                    if (count > 0)
                        m_TargetDist = dist;
                }

                Vector3 start = transform.position;

                // Handle the buttons
                if (!m_Hand.isEmpty && !m_Summoning) {
                    // Trackpad controllers only: touching the pad arms scroll detection, and
                    // pressing the pad disarms it.
                    if (!m_Hand.input.HasJoystick() && !lookForScroll) {
                        if (m_Hand.input.GetTouchDown())
                            lookForScroll = true;
                    }
                    if (!m_Hand.input.HasJoystick() && lookForScroll) {
                        if (m_Hand.input.GetPadDown())
                            lookForScroll = false;
                    }

                    if (scrolling) {
                        // The condition reads as (trackpad touch released) or (joystick pressed).
                        // Either one ends scrolling, resets the wheel, sends a short haptic pulse
                        // and shows the transform tool's pad buttons again.
                        if (!m_Hand.input.HasJoystick() && m_Hand.input.GetTouchUp() || m_Hand.input.GetJoystickDown()) {
                            scrolling = false;
                            if (m_ScrollWheel) {
                              	m_ScrollWheel.localEulerAngles = new Vector3(-90,0,0);
                            	m_ScrollWheel.localScale = Vector3.one * SmallScale;
                            }
                            if (m_Hand.input != null)
                                m_Hand.input.TriggerHapticPulse(0.02f);
                            
                            TransformTool transformTool = m_Hand.UI.tool as TransformTool;
                            if (transformTool != null)
                                transformTool.SetPadButtonsVisible(true);
                        }
                    }
                    else {
                        // Scrolling starts on a joystick press, or on an armed trackpad whose axis
                        // points Down beyond the 0.35 threshold. The pad buttons are hidden so
                        // they don't react while scrolling.
                        if (m_Hand.input.GetJoystickDown() || (lookForScroll && !m_Hand.input.HasJoystick()
                                && HandInputDevice.GetTrackPadDir(m_Hand.input.GetPadAxis(), 0.35f) == TrackPadDir.Down))
                        {
                            scrolling = true;

                            TransformTool transformTool = m_Hand.UI.tool as TransformTool;
                            if (transformTool != null)
                                transformTool.SetPadButtonsVisible(false);
                            
                          	if (m_ScrollWheel)
                            	m_ScrollWheel.localScale = Vector3.one * LargeScale;
                        }
                    }

                    if (scrolling) {
                        Vector2 padAxis = m_Hand.input.GetPadAxis();
                        // Example: with pad y = 1 and a 0.02 s frame, the distance grows by 25 ×
                        // 0.02 = 0.5, clamped to 0..1000. The wheel tilts to -90 + 45 = -45
                        // degrees.
                        float dist = padAxis.y * ScrollSpeed * Time.unscaledDeltaTime;
                        m_TargetDist = Mathf.Clamp(m_TargetDist + dist, 0, MaxDistance);
                        if (m_ScrollWheel)
                       		m_ScrollWheel.localEulerAngles = new Vector3(-90 + padAxis.y * 45, 0, 0);
                    }

                    if (!m_Hand.input.HasJoystick() && m_Hand.input.GetTouchUp()) {
                        lookForScroll = false;
                    }
                }

                Vector3 end = start + transform.forward * m_TargetDist;

                // While holding or summoning, the sphere moves at most 500 × dt toward the end
                // point; at 0.01 s per frame that is 5 units. With an empty hand it snaps straight
                // to the end point.
                Vector3 sphereTargetPos = m_Summoning || !m_Hand.isEmpty ? Vector3.MoveTowards(m_Hand.hoverSphereTransform.position, end, 500f * Time.unscaledDeltaTime) : end;

                m_Hand.hoverSphereTransform.SetPositionAndRotation(sphereTargetPos, m_SphereParent.rotation);
                float dist2 = Vector3.Distance(start, sphereTargetPos);
                // The summon completes when the sphere's distance from the hand is within 0.25 of
                // the target distance, which is zero while summoning.
                if (m_Summoning && Mathf.Abs(dist2 - m_TargetDist) < 0.25f)
                    isOn = false;
                
                // The curve's control point sits a quarter of the way along the straight line to
                // the end point.
                Vector3 mid = Vector3.LerpUnclamped(start, end, 0.25f);

                // Example: a sphere 12 units away gives round(2.4) + 1 = 3 points. The count is
                // clamped to 2..201, and step = 1/(n-1) makes t run from 0 to 1.
                int newIdx = Mathf.Clamp(Mathf.RoundToInt(dist2 / LineSegmentLength) + 1, 2, s_PointCache.Length);
                float step = 1f / (newIdx - 1);
                float t = 0f;
                for (int i = 0; i < newIdx; ++i) {
                    s_PointCache[i] = MathUtil.EvaluateBezier(start, mid, end, sphereTargetPos, t);
                    t += step;
                }

                m_LineRenderer.positionCount = newIdx;
                m_LineRenderer.SetPositions(s_PointCache);

                yield return null;
            }
        }
    }
}
