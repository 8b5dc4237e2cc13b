/*
 * A component that runs in edit mode and play mode and holds a serialized target Transform.
 */
using UnityEngine;

namespace Lorbetor
{
    [ExecuteAlways]
    public class EditorLookAt : MonoBehaviour
    {
        [SerializeField] private Transform m_Target = null;
    }
}
