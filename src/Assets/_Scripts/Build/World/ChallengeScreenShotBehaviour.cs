/*
 * Exposes an Inspector-assigned camera through a read-only Camera property.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Lorbetor
{
    public class ChallengeScreenShotBehaviour : MonoBehaviour
    {
        [SerializeField] private Camera m_Camera = null;

        public Camera Camera => m_Camera;
    }
}
