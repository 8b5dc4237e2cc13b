/*
 * Draws the VR camera target gizmo: a ring for the follow radius, a forward marker on the ring, a
 * vertical bar for the allowed height band, and two markers for the angle limits. The setters
 * place the static limits. SetTargetPosition moves the markers for the current target and tints
 * each limit marker, going from the limit color toward the warning color as the target nears that
 * limit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class VRPlayerTargetUI : MonoBehaviour
    {
        [SerializeField] private Color m_LimitColor = Color.white;
        [SerializeField] private Color m_WarningColor = Color.green;
        [SerializeField] private float m_WarningAngle = 80f;
        [SerializeField] private float m_WarningHeight = 5f;
        [SerializeField] private float m_WarningDistance = 15f;

        [Header("Position")]
        [SerializeField] private Transform m_PositionHolder = null;
        [SerializeField] private RingGraphic m_RadiusIndicator = null;
        [SerializeField] private Image m_ForwardIndicator = null;
        [SerializeField] private RectTransform m_HeightIndicator = null;
        [SerializeField] private RectTransform m_CurrentHeightIndicator = null;
        [SerializeField] private Image m_MinHeightIndicator = null;
        [SerializeField] private Image m_MaxHeightIndicator = null;

        [Header("Angle")]
        [SerializeField] private RectTransform m_AngleHolder = null;
        [SerializeField] private RectTransform m_AngleIndicator = null;
        [SerializeField] private Image m_MinAngleIndicator = null;
        [SerializeField] private Image m_MaxAngleIndicator = null;

        /// <summary>
        /// Defaults used until SetAngleLimit and SetHeight are called; m_Height also feeds the
        /// height-band tinting.
        /// </summary>
        private float m_AngleLimit = 60f;
        private float m_Height = 20f;

        public void SetRadiusVisible(bool inShow)
        {
            m_PositionHolder.gameObject.SetActive(inShow);
        }

        public void SetRadius(float inRadius)
        {
            m_RadiusIndicator.radius = inRadius;
            // The forward marker sits at the top edge of the ring and the height bar at its right
            // edge, both moved out to the new radius.
            Vector3 forwardPos = m_ForwardIndicator.rectTransform.localPosition;
            forwardPos.y = inRadius;
            m_ForwardIndicator.rectTransform.localPosition = forwardPos;

            Vector3 heightPos = m_HeightIndicator.localPosition;
            heightPos.x = inRadius;
            m_HeightIndicator.localPosition = heightPos;
        }

        public void SetHeight(float inHeight)
        {
            m_Height = inHeight;
            Vector2 size = m_HeightIndicator.sizeDelta;
            // The bar spans the height above and below its center, so a height of 5 gives a bar 10
            // tall.
            size.y = inHeight * 2;
            m_HeightIndicator.sizeDelta = size;
        }

        public void SetAngleVisible(bool inShow)
        {
            m_AngleHolder.gameObject.SetActive(inShow);
        }

        public void SetAngleLimit(float inAngle)
        {
            // Taking the absolute value lets callers pass either sign; the two markers rotate by
            // minus and plus the limit around Vector3.back.
            m_AngleLimit = Mathf.Abs(inAngle);
            m_MinAngleIndicator.rectTransform.localRotation = Quaternion.AngleAxis(-m_AngleLimit, Vector3.back);
            m_MaxAngleIndicator.rectTransform.localRotation = Quaternion.AngleAxis(m_AngleLimit, Vector3.back);
        }

        public void SetTargetPosition(Vector4 inPosition, float inAngle)
        {
            // xyz is the target's world position, and w is read below as the world y of the
            // current height marker.
            m_AngleHolder.position = inPosition;
            // NaN means there is no angle: the needle is hidden and both limits go back to the
            // plain limit color.
            if (float.IsNaN(inAngle))
            {
                m_AngleIndicator.gameObject.SetActive(false);
                m_MinAngleIndicator.color = m_MaxAngleIndicator.color = m_LimitColor;
            }
            else
            {
                m_AngleIndicator.gameObject.SetActive(true);
                m_AngleIndicator.localRotation = Quaternion.AngleAxis(inAngle, Vector3.back);
                // Worked example with limit 60, warning angle 80 and angle 30: the left diff of 90
                // keeps the limit color, and the right diff of 30 tints 30/80 = 0.375 of the way
                // from the warning color to the limit color.
                float leftDiff = Mathf.Abs(inAngle + m_AngleLimit);
                m_MinAngleIndicator.color = leftDiff < m_WarningAngle ? Color.Lerp(m_WarningColor, m_LimitColor, leftDiff / m_WarningAngle) : m_LimitColor;
                float rightDiff = Mathf.Abs(inAngle - m_AngleLimit);
                m_MaxAngleIndicator.color = rightDiff < m_WarningAngle ? Color.Lerp(m_WarningColor, m_LimitColor, rightDiff / m_WarningAngle) : m_LimitColor;
            }

            // The ring is raised to the target's height, so the distance below is purely
            // horizontal in world space.
            Vector3 localRadiusPos = m_RadiusIndicator.rectTransform.position;
            localRadiusPos.y = inPosition.y;
            m_RadiusIndicator.rectTransform.position = localRadiusPos;

            Vector3 localHeightPos = m_CurrentHeightIndicator.position;
            localHeightPos.y = inPosition.w;
            m_CurrentHeightIndicator.position = localHeightPos;

            Vector3 targetPos = inPosition;
            // With radius 10, a target 4 away and a warning distance of 15, the diff of 6 tints
            // 6/15 = 0.4 toward the limit color.
            float radiusDiff = Mathf.Abs(m_RadiusIndicator.radius - (targetPos - localRadiusPos).magnitude);
            Color radiusColor = radiusDiff < m_WarningDistance ? Color.Lerp(m_WarningColor, m_LimitColor, radiusDiff / m_WarningDistance) : m_LimitColor;
            m_RadiusIndicator.color = m_ForwardIndicator.color = radiusColor;

            // The height band is centered on this object's world y. With y 0, height 20, w 17 and
            // a warning height of 5, the max diff of 3 tints 0.6 toward the limit color.
            float parentHeight = transform.position.y;
            float minDiff = Mathf.Abs(parentHeight - m_Height - inPosition.w);
            m_MinHeightIndicator.color = minDiff < m_WarningHeight ? Color.Lerp(m_WarningColor, m_LimitColor, minDiff / m_WarningHeight) : m_LimitColor;
            float maxDiff = Mathf.Abs(parentHeight + m_Height - inPosition.w);
            m_MaxHeightIndicator.color = maxDiff < m_WarningHeight ? Color.Lerp(m_WarningColor, m_LimitColor, maxDiff / m_WarningHeight) : m_LimitColor;
        }
    }
}
