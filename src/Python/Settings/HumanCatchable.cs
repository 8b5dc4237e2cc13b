/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanCatchable : MonoBehaviour
    {
        
    }
}
