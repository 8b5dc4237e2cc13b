using UnityEngine;

/// <summary>
/// Shows a serialized field in the inspector without letting it be edited.
/// </summary>
public sealed class ReadOnlyAttribute : PropertyAttribute { }
