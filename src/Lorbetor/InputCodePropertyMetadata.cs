/*
 * Asset holding the platform, transmitter category and editability for an int key-code property.
 * ConfigureControl applies them after the base setup, and each control setter re-resolves the hand
 * hot key and display text only when the value differs.
 */
using UnityEngine;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Key Code Property Metadata", fileName = "KeyCodePropertyMetadata")]
    public class InputCodePropertyMetadata : PropertyMetadata<int, InputCodePropertyControl>
    {
        [SerializeField] private PlatformMode m_PlatformMode = PlatformMode.PC;
        [SerializeField] private TransmitterCategory m_Category = TransmitterCategory.Right;
        [SerializeField] private bool m_Editable = true;

        protected override void ConfigureControl(InputCodePropertyControl inControl) {
            base.ConfigureControl(inControl);
            inControl.platformMode = m_PlatformMode;
            inControl.category = m_Category;
            inControl.isEditable = m_Editable;
        }
    }
}
