/*
 * A PropertyAttribute holding the name of a boolean field, exposed read-only through field, plus
 * three public flags; the attribute itself only stores these values.
 */
using UnityEngine;

public class TogglableAttribute : PropertyAttribute {
	public bool showDisabled;
	public bool invert;
	public bool useParentState;
	
	/// <summary>
	/// Toggles a component on and off based on a provided boolean.
	/// </summary>
	/// <param name="toggleValue">The string corresponding to the boolean field.</param>
	public TogglableAttribute(string toggleValue) {
		m_field = toggleValue;
	}
	
	private string m_field;
	/// <summary>
	/// The string corresponding to this boolean field.
	/// </summary>
	public string field { get { return m_field; } }
}
