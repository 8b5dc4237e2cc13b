using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// Used with Talk UI Canvas to make sure that hands passing over
    /// the UI do not trigger events such as drop/pickup of parts
    /// </summary>
    public class IgnoreHandSubmit : MonoBehaviour
    {
    }
}
