using System;
using UnityEngine.Events;

namespace Lorbetor
{
    /// <summary>
    /// A UnityEvent with an int argument, serializable in the inspector.
    /// </summary>
    [Serializable]
    public class IntUnityEvent : UnityEvent<int> { }
}
