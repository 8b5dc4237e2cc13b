using UnityEngine;

/// <summary>
/// Inspector tint colours for fields.
/// </summary>
public enum ColorPalette
{
    Amber,
    CornflowerBlue,
    Orange,
    SummerSkyBlue
}

/// <summary>
/// Tints a serialized field in the inspector.
/// </summary>
public sealed class ColorAttribute : PropertyAttribute
{
    public readonly ColorPalette color;

    public ColorAttribute(ColorPalette inColor)
    {
        color = inColor;
    }
}
