/*
 * Binds a Toggle to a boolean game-settings property chosen by name in the inspector. Awake looks
 * the property up by reflection on GameSettingsProperties and reads its value from the live
 * settings object. If the name is missing or the property is not a Property<bool>, the toggle
 * stays unbound. The binding is held only while the component is enabled.
 */
using System.Reflection;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    [RequireComponent(typeof(Toggle))]
    public class DebugSettingsToggle : MonoBehaviour
    {
        [SerializeField] public string m_PropertyName;

        private Toggle m_Toggle;
        private TogglePropertyBinding m_Binding;
        private Property<bool> m_Property;

        private void Awake()
        {
            m_Toggle = GetComponent<Toggle>();

            // Both public and non-public instance properties are searched, and the name must match
            // exactly, including case.
            var p = typeof(GameSettingsProperties).GetProperty(m_PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty);
            if (p != null && typeof(Property<bool>).IsAssignableFrom(p.PropertyType))
            {
                m_Property = (Property<bool>)p.GetValue(GameSettings.properties);
            }
        }

        private void OnEnable()
        {
            if (m_Property != null)
            {
                m_Binding.Bind(m_Toggle, m_Property);
            }
        }

        private void OnDisable()
        {
            if (m_Property != null)
            {
                m_Binding.Unbind();
            }
        }
    }
}
