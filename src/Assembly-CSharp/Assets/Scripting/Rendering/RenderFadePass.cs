using UnityEngine;

namespace Lorbetor.Rendering
{
    /// <summary>
    /// Full-screen fade drawn over the camera: the colour goes from its current value to the target over the duration.
    /// </summary>
    static public class RenderFadePass
    {
        static private Color s_From = Color.clear;
        static private Color s_To = Color.clear;
        static private float s_StartTime;
        static private float s_Duration;

        /// <summary>
        /// Current fade colour drawn over the screen.
        /// </summary>
        static public Color color
        {
            get
            {
                if (s_Duration <= 0)
                    return s_To;
                return Color.Lerp(s_From, s_To, (Time.unscaledTime - s_StartTime) / s_Duration);
            }
        }

        /// <summary>
        /// Fades the screen to the given colour over the given duration (unscaled seconds).
        /// </summary>
        static public void Fade(Color inTarget, float inDuration)
        {
            s_From = color;
            s_To = inTarget;
            s_StartTime = Time.unscaledTime;
            s_Duration = inDuration;
        }
    }
}
