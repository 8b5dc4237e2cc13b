/*
 * Empty marker component with no fields or behavior of its own.
 */
using UnityEngine;

namespace Lorbetor
{
    public class EndPlatformMount : MonoBehaviour
    {
    }
}
