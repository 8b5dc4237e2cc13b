using UnityEngine;

namespace Lorbetor.Rendering
{
    /// <summary>
    /// The pass that draws the highlighted objects' overlay and outline: it can be turned off (live mode),
    /// and a tool can draw every highlight in one colour instead of each highlight's own (erasing).
    /// </summary>
    static public class RenderHighlightObjectsPass
    {
        /// <summary>
        /// If highlights are drawn.
        /// </summary>
        static public bool enabled = true;

        /// <summary>
        /// If highlights are drawn in overrideColor.
        /// </summary>
        static public bool useOverrideColor = false;

        /// <summary>
        /// Colour of every highlight while useOverrideColor is set.
        /// </summary>
        static public Color overrideColor = Color.red;
    }
}
