/*
 * Each frame, after movement has run, casts a ray from this transform along its forward axis and
 * stretches the line renderer from the origin to the first non-trigger hit, or to the full maximum
 * length when nothing is hit.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Visible beam of a sensor's laser: a line from this transform forward to the first thing it hits.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class LaserBeam : MonoBehaviour
    {
        [SerializeField] private float m_MaxLength = 20f;

        private LineRenderer m_Line;

        private void Awake()
        {
            m_Line = GetComponent<LineRenderer>();
            // The positions set in LateUpdate are world coordinates, so this must stay on.
            m_Line.useWorldSpace = true;
        }

        private void LateUpdate()
        {
            Vector3 origin = transform.position;
            Vector3 direction = transform.forward;

            float length = m_MaxLength;
            if (Physics.Raycast(origin, direction, out RaycastHit hit, m_MaxLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                length = hit.distance;

            m_Line.SetPosition(0, origin);
            m_Line.SetPosition(1, origin + direction * length);
        }
    }
}
