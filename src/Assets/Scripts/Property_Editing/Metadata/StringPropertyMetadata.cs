/*
 * Metadata for string properties that applies one character limit both to the input field and to
 * values processed through the property.
 */
using System.Security;
using TMPro;
using UnityEngine;

namespace Lorbetor {

  [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/String Property Metadata", fileName = "StringPropertyMetadata")]
  public class StringPropertyMetadata : PropertyMetadata<string, PropertyInputField> {

    [SerializeField] private int m_CharacterLimit = 60;

    protected override void ConfigureControl(PropertyInputField inControl) {
      base.ConfigureControl(inControl);

      if (inControl?.inputField != null) {
        inControl.inputField.characterLimit = m_CharacterLimit;
      }
    }

    public override string ProcessValueThreadSafe(string value, out bool changed) {
      value = base.ProcessValueThreadSafe(value, out changed);
      // Longer values are cut to the limit and marked as changed; with a limit of 60, a
      // 75-character value keeps its first 60 characters.
      if (value.Length > m_CharacterLimit) {
        changed = true;
        value = value.Substring(0, m_CharacterLimit);
      }
      return value;
    }
  }
}
