/*
 * Attributes that only carry data for custom inspector drawing of serialized fields: a colour from
 * a fixed palette, a layer picker, or a mask over a given flags enum.
 */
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

/// <summary>
/// Shows an int field as a layer picker in the inspector.
/// </summary>
public sealed class LayerAttribute : PropertyAttribute { }

/// <summary>
/// Shows an enum field as a mask of the given flags enum in the inspector.
/// </summary>
public sealed class BitMaskAttribute : PropertyAttribute
{
    /// <summary>
    /// The type is kept as given; the constructor does not check that it is an enum.
    /// </summary>
    public readonly System.Type type;

    public BitMaskAttribute(System.Type inType)
    {
        type = inType;
    }
}
