using System;
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor.Rendering
{
    /// <summary>
    /// Full-screen fade drawn over the camera: the colour goes from its current value to the target over the duration.
    /// Listeners of onFade get the colour each frame while it changes (a UI image drawing the fade).
    /// </summary>
    static public class RenderFadePass
    {
        static private Color s_From = Color.clear;
        static private Color s_To = Color.clear;
        static private float s_StartTime;
        static private float s_Duration;
        static private Routine s_Routine;

        /// <summary>
        /// Called with the fade colour each frame while it changes.
        /// </summary>
        static public event Action<Color> onFade;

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
        /// Current fade colour drawn over the screen.
        /// </summary>
        static public Color currentColor
        {
            get { return color; }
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

            if (inDuration > 0)
                s_Routine.Replace(NotifyRoutine());
            else
            {
                s_Routine.Stop();
                Notify();
            }
        }

        static private IEnumerator NotifyRoutine()
        {
            while (Time.unscaledTime - s_StartTime < s_Duration)
            {
                Notify();
                yield return null;
            }
            Notify();
        }

        static private void Notify()
        {
            if (onFade != null)
                onFade(color);
        }
    }
}
