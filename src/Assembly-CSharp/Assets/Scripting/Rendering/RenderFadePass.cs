/*
 * Keeps the fade colours for full-screen passes. A ScreenFade moves its colour from where it is to
 * a target over unscaled time. It ticks through the update dispatcher only while a fade runs, and
 * reports each new colour through onChanged. RenderFadePass and RenderMaskedFadePass each own one
 * shared ScreenFade, so their fades run independently. RenderHighlightObjectsPass only holds
 * static switches.
 */
using System;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Rendering
{
    /// <summary>
    /// A full-screen colour faded over time, advanced every frame as its render pass is.
    /// </summary>
    public sealed class ScreenFade : IUpdateHandler
    {
        private Color m_From = Color.clear;
        private Color m_To = Color.clear;
        private float m_StartTime;
        private float m_Duration;
        private UpdateContract m_Update;

        /// <summary>
        /// Current colour drawn over the screen.
        /// </summary>
        public Color color { get; private set; } = Color.clear;

        /// <summary>
        /// Raised each time the colour changes.
        /// </summary>
        public event Action<Color> onChanged;

        /// <summary>
        /// Fades to the given colour over the given duration (unscaled seconds).
        /// </summary>
        public void Fade(Color inTarget, float inDuration)
        {
            // Starting from the current colour lets a new fade take over from one in progress
            // without a jump.
            m_From = color;
            m_To = inTarget;
            m_StartTime = Time.unscaledTime;
            m_Duration = inDuration;
            // A zero or negative duration applies the target at once and fires onChanged once.
            if (inDuration > 0)
                m_Update.TryRegisterUpdate(this);
            else
                Set(inTarget);
        }

        public void OnUpdate()
        {
            // Fraction of the fade elapsed: a fade started at 10 s for 2 s has t at 0.5 at 11 s,
            // so the colour is halfway.
            float t = (Time.unscaledTime - m_StartTime) / m_Duration;
            if (t >= 1)
            {
                // Stops ticking and lands exactly on the target, even if the last frame overshot.
                m_Update.TryDeregisterUpdate(this);
                Set(m_To);
            }
            else
            {
                Set(Color.Lerp(m_From, m_To, t));
            }
        }

        private void Set(Color inColor)
        {
            color = inColor;
            // Raised on every tick of a fade, even when the colour did not change.
            onChanged?.Invoke(inColor);
        }
    }

    /// <summary>
    /// Fade drawn over the whole screen.
    /// </summary>
    static public class RenderFadePass
    {
        static private ScreenFade s_Fade = new ScreenFade();

        static public Color currentColor { get { return s_Fade.color; } }

        static public event Action<Color> onFade
        {
            // Subscriptions go straight to the shared fade's event.
            add { s_Fade.onChanged += value; }
            remove { s_Fade.onChanged -= value; }
        }

        static public void Fade(Color inTarget, float inDuration) { s_Fade.Fade(inTarget, inDuration); }
    }

    /// <summary>
    /// Fade drawn over the screen outside the masked objects (the VR pause menu).
    /// </summary>
    static public class RenderMaskedFadePass
    {
        /// <summary>
        /// A separate instance, so its colour is unaffected by RenderFadePass; it exposes no change
        /// event.
        /// </summary>
        static private ScreenFade s_Fade = new ScreenFade();

        static public Color currentColor { get { return s_Fade.color; } }

        static public void Fade(Color inTarget, float inDuration) { s_Fade.Fade(inTarget, inDuration); }
    }

    /// <summary>
    /// Draws the highlighted objects' outlines and overlays.
    /// </summary>
    static public class RenderHighlightObjectsPass
    {
        static public bool enabled = true;
        static public Color overrideColor = Color.white;
        static public bool useOverrideColor;
    }
}
