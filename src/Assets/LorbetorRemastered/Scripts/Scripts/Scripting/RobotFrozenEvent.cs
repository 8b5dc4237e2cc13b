/*
 * Relays a part's robot-frozen notifications to a UnityEvent that can be set up in the inspector,
 * passing the part as the first argument.
 */
using UnityEngine;
using UnityEngine.Events;
using Lorbetor;
using Filament.Extensions;
using Filament.Utils;

namespace Lorbetor
{
    /**********************************************************************/
    public class RobotFrozenEvent : MonoBehaviour
    {
        [System.Serializable]
        public class FrozenEvent : UnityEvent<Part, bool> { }

        /**********************************************************************/
        [SerializeField, HideInInspector]
        private Part m_Part;

        [SerializeField]
        private FrozenEvent m_OnFrozenChanged = new FrozenEvent();

        /**********************************************************************/
        public FrozenEvent onFrozenChanged { get { return m_OnFrozenChanged; } }

        /**********************************************************************/
        private void OnValidate()
        {
            // Searches this object and its parents, including inactive ones, and reassigns only
            // when the result differs.
            var comp = this.GetComponentInParent<Part>(true);
            if (comp != m_Part)
            {
                m_Part = comp;
            }
        }

        /**********************************************************************/
        private void Awake()
        {
            // If no Part was found at validation, no subscription is made and the event never
            // fires.
            if (m_Part != null)
            {
                m_Part.onRobotFrozenChanged += OnFrozenChanged;
            }
        }
        
        private void OnFrozenChanged(bool inFrozen)
        {
            // Listeners receive the part cached at validation and the new frozen state.
            m_OnFrozenChanged.Invoke(m_Part, inFrozen);
        }
    }
}
