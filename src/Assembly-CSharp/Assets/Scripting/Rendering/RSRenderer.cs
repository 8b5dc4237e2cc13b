/*
 * Exposes a ColorGroup's color, alpha and visibility to rule scripts as queries, actions and
 * triggers, and subclasses add what they render. CacheRefs captures the group's starting color and
 * visibility. OnInitialized, StopExecuting and the Reset Visuals action all return to that
 * snapshot through ResetToInitialState. Color and alpha are driven separately: SetColorInternal
 * keeps the current alpha and SetAlphaInternal touches only alpha, so a color tween and an alpha
 * tween can run at once, each in its own Routine. The m_Current fields record the latest requested
 * values for persistence, and OnPostRestore writes them back onto the group.
 */
using System;
using System.Collections;
using BeauRoutine;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent]
    public abstract class RSRenderer : RSComponent, IRSPersistListener
    {
        /// <summary>
        /// Trigger ids raised on the owning entity. The parameter types declared here match the
        /// values passed to Entity.Trigger below: a Color for color changes, a float for alpha and
        /// a bool for visibility.
        /// </summary>
        static public class Triggers
        {
            [RSTrigger("renderer:on-color-changed", Name = "Rendering/Renderer/On Color Changed", Description = "Triggers when the color of the renderer changes", ParameterType = typeof(Color), ParameterName = "Color")]
            public readonly static RSTriggerId OnColorChanged;

            [RSTrigger("renderer:on-alpha-changed", Name = "Rendering/Renderer/On Alpha Changed", Description = "Triggers when the alpha of the renderer changes", ParameterType = typeof(float), ParameterName = "Alpha")]
            public readonly static RSTriggerId OnAlphaChanged;

            [RSTrigger("renderer:on-became-visible", Name = "Rendering/Renderer/On Became Visible", Description = "Triggers when the renderer becomes visible to a camera")]
            public readonly static RSTriggerId OnBecameVisible;

            [RSTrigger("renderer:on-became-invisible", Name = "Rendering/Renderer/On Became Invisible", Description = "Triggers when the renderer becomes invisible to a camera")]
            public readonly static RSTriggerId OnBecameInvisible;

            [RSTrigger("renderer:on-visible-changed", Name = "Rendering/Renderer/On Visible Changed", Description = "Triggers when the renderer's visibility state changes", ParameterType = typeof(bool), ParameterName = "Is Visible")]
            public readonly static RSTriggerId OnVisibleChanged;

        }

        #region Inspector

        [SerializeField]
        [Tooltip("Color group, to support color and alpha transitions")]
        private ColorGroup m_ColorGroup = null;

        #endregion // Inspector

        /// <summary>
        /// Snapshot taken in CacheRefs. It is written only when a ColorGroup is present, so without
        /// one it keeps its default value.
        /// </summary>
        [NonSerialized] private Color m_InitialColor;
        [NonSerialized] private bool m_InitialVisible;
        /// <summary>
        /// Running color and alpha transitions. Each is stopped or replaced before a new value is
        /// written, so an old tween cannot overwrite that value on its next step.
        /// </summary>
        [NonSerialized] private Routine m_ColorTween;
        [NonSerialized] private Routine m_AlphaTween;

        /// <summary>
        /// Values persisted with the entity. During a tween they hold the requested end value, not
        /// the in-between value, because TweenColor and TweenAlpha write them before starting.
        /// </summary>
        [NonSerialized, RSPersistField] private Color m_CurrentColor;
        [NonSerialized, RSPersistField] private float m_CurrentAlpha;
        [NonSerialized, RSPersistField] private bool m_CurrentVisible;

        #region Overrides

        protected virtual void ResetToInitialState(bool inbDispatchTriggers)
        {
            // Stopping the tweens first keeps a running transition from writing over the reset
            // values on its next update.
            m_ColorTween.Stop();
            m_AlphaTween.Stop();

            if (m_ColorGroup)
            {
                // Color and alpha are restored separately because SetColorInternal ignores the
                // alpha of its argument. Both go through the internal setters, so any value that
                // differs from the current one raises its change trigger.
                SetColorInternal(m_InitialColor);
                SetAlphaInternal(m_InitialColor.a);
                m_ColorGroup.Visible = m_InitialVisible;
            }
        }

        /// <summary>
        /// Writes only the RGB part and carries over the group's current alpha. Example: current
        /// (1, 0, 0, 0.5) and input (0, 1, 0, 1) give (0, 1, 0, 0.5). The change trigger fires only
        /// when the resulting color differs, so tween steps that produce the same value stay
        /// silent.
        /// </summary>
        protected void SetColorInternal(Color inColor)
        {
            if (m_ColorGroup)
            {
                Color currentColor = m_ColorGroup.Color;
                Color newColor = inColor.WithAlpha(currentColor.a);

                if (currentColor != newColor)
                {
                    m_ColorGroup.Color = newColor;
                    Entity.Trigger(Triggers.OnColorChanged, newColor);
                }
            }
        }

        /// <summary>
        /// Compares alpha exactly and fires the change trigger, with the new alpha as its
        /// parameter, only when the value differs.
        /// </summary>
        protected void SetAlphaInternal(float inAlpha)
        {
            if (m_ColorGroup)
            {
                float currentAlpha = m_ColorGroup.GetAlpha();
                float newAlpha = inAlpha;

                if (currentAlpha != newAlpha)
                {
                    m_ColorGroup.SetAlpha(newAlpha);
                    Entity.Trigger(Triggers.OnAlphaChanged, newAlpha);
                }
            }
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
            // Runs after the base initialization and resets from the snapshot taken in CacheRefs.
            ResetToInitialState(false);
        }

        public override void StopExecuting()
        {
            // The visuals are reset before the base class stops execution.
            ResetToInitialState(false);
            base.StopExecuting();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();

            // Fills m_ColorGroup through RSUtils.CacheComponentRef. The group's color and
            // visibility at this moment become the state every reset returns to.
            RSUtils.CacheComponentRef(this, ref m_ColorGroup);
            if (m_ColorGroup)
            {
                m_InitialColor = m_ColorGroup.Color;
                m_InitialVisible = m_ColorGroup.Visible;
            }
        }

        #endregion // Overrides

        #region Events

        /// <summary>
        /// Unity sends this message when the renderer on this GameObject is no longer seen by any
        /// camera. Both the specific trigger and the general visibility trigger fire, the latter
        /// with false. The Entity check skips dispatch while no entity is attached.
        /// </summary>
        protected void OnBecameInvisible()
        {
            if (Entity)
            {
                Entity.Trigger(Triggers.OnBecameInvisible, null);
                Entity.Trigger(Triggers.OnVisibleChanged, false);
            }
        }

        /// <summary>
        /// Counterpart of OnBecameInvisible; here the general visibility trigger carries true.
        /// </summary>
        protected void OnBecameVisible()
        {
            if (Entity)
            {
                Entity.Trigger(Triggers.OnBecameVisible, null);
                Entity.Trigger(Triggers.OnVisibleChanged, true);
            }
        }

        #endregion // Events

        #region Persistence

        /// <summary>
        /// Captures the state to persist. While a tween runs, the stored value is left as the
        /// tween's target, so a restore lands on the end value rather than a midway frame. Without
        /// a ColorGroup it writes white, alpha 1 and visible.
        /// </summary>
        public virtual void OnPrePersist()
        {
            if (m_ColorGroup)
            {
                m_CurrentVisible = m_ColorGroup.Visible;

                if (!m_ColorTween)
                    m_CurrentColor = m_ColorGroup.GetColor();

                if (!m_AlphaTween)
                    m_CurrentAlpha = m_ColorGroup.GetAlpha();
            }
            else
            {
                m_CurrentColor = Color.white;
                m_CurrentAlpha = 1;
                m_CurrentVisible = true;
            }
        }

        public virtual void OnPostPersist()
        {
            
        }

        public virtual void OnPreRestore(IScriptContext inContext)
        {
            
        }

        public virtual void OnPostRestore(IScriptContext inContext)
        {
            if (m_ColorGroup)
            {
                // Writes the persisted values straight onto the group through its own setters,
                // color first and then alpha, so no change triggers fire on restore.
                m_ColorGroup.SetColor(m_CurrentColor);
                m_ColorGroup.SetAlpha(m_CurrentAlpha);
                m_ColorGroup.Visible = m_CurrentVisible;
            }
        }

        #endregion // Persistence

        #region Rule Script

        /// <summary>
        /// Returns the current color.
        /// </summary>
        [RSQuery("renderer:color", Name = "Rendering/Renderer/Current Color", Description = "Returns the current color of the renderer")]
        public Color GetColor()
        {
            // Answers white when no ColorGroup is present.
            return m_ColorGroup ? m_ColorGroup.Color : Color.white;
        }

        /// <summary>
        /// Returns the current alpha.
        /// </summary>
        [RSQuery("renderer:alpha", Name = "Rendering/Renderer/Current Alpha", Description = "Returns the current alpha of the renderer")]
        public float GetAlpha()
        {
            // Answers 1 when no ColorGroup is present.
            return m_ColorGroup ? m_ColorGroup.GetAlpha() : 1;
        }

        /// <summary>
        /// Returns if the color is being tweened.
        /// </summary>
        [RSQuery("renderer:is-tweening-color", Name = "Rendering/Renderer/Is Tweening Color", Description = "Returns if the renderer is tweening its color")]
        public bool IsTweeningColor()
        {
            // The Routine converts to true while its transition is running.
            return m_ColorTween;
        }

        /// <summary>
        /// Returns if the alpha is being tweened.
        /// </summary>
        [RSQuery("renderer:is-tweening-alpha", Name = "Rendering/Renderer/Is Tweening Alpha", Description = "Returns if the renderer is tweening its alpha")]
        public bool IsTweeningAlpha()
        {
            return m_AlphaTween;
        }

        /// <summary>
        /// Resets the renderer to its initial state.
        /// </summary>
        [RSAction("renderer:reset-visuals", Name = "Rendering/Renderer/Reset Visuals", Description = "Resets the renderer to its initial state")]
        public void ResetVisuals()
        {
            // Passes whether the script is currently executing as the dispatch flag.
            ResetToInitialState(m_IsExecuting);
        }

        /// <summary>
        /// Sets the color.
        /// </summary>
        [RSAction("renderer:set-color", Name = "Rendering/Renderer/Set Color", Description = "Sets the color of the renderer instantly")]
        public void SetColor([RSParameter("Target Color")] Color inTarget)
        {
            // Stopping the tween first keeps it from overriding the instant value on its next
            // step.
            m_ColorTween.Stop();
            m_CurrentColor = inTarget;
            SetColorInternal(inTarget);
        }

        /// <summary>
        /// Transitions the color to the target color, and optionally waits for it to finish.
        /// </summary>
        [RSAction("renderer:tween-color", Name = "Rendering/Renderer/Tween Color", Description = "Transitions the color of the renderer over time")]
        public IEnumerator TweenColor([RSParameter("Target Color")] Color inTarget, [RSParameter("Transition Duration")] float inDuration, [RSParameter("Easing Curve")] Curve inCurve = Curve.Linear, [RSParameter("Wait to Complete?")] bool inbWaitToComplete = false)
        {
            // Returning null lets the calling script continue at once, with nothing to wait on.
            if (!m_ColorGroup)
                return null;

            // A zero or negative duration becomes an instant set, which also stops any running
            // color tween.
            if (inDuration <= 0)
            {
                SetColor(inTarget);
                return null;
            }

            // Recorded before the tween starts so that persistence sees the target. Replace stops
            // any earlier color tween on this component and starts the new one in the entity's
            // update phase. Each step goes through SetColorInternal, so the alpha of the tweened
            // color is dropped and a trigger fires on each step that changes the color.
            m_CurrentColor = inTarget;
            m_ColorTween.Replace(this, Tween.Color(GetColor(), inTarget, SetColorInternal, inDuration, ColorUpdate.FullColor)
                .Ease(inCurve))
                .SetPhase(Entity.UpdatePhase);
            
            // Returning the routine's wait pauses the script until the transition ends.
            if (inbWaitToComplete)
                return m_ColorTween.Wait();
            else
                return null;
        }

        /// <summary>
        /// Stops the current color transition.
        /// </summary>
        [RSAction("renderer:stop-tweening-color", Name = "Rendering/Renderer/Stop Color Tween", Description = "Stops the current color transition")]
        public void StopTweeningColor()
        {
            m_ColorTween.Stop();
        }

        /// <summary>
        /// Sets the alpha.
        /// </summary>
        [RSAction("renderer:set-alpha", Name = "Rendering/Renderer/Set Alpha", Description = "Sets the alpha of the renderer instantly")]
        public void SetAlpha([RSParameter("Target Alpha")] float inTarget)
        {
            m_AlphaTween.Stop();
            m_CurrentAlpha = inTarget;
            SetAlphaInternal(inTarget);
        }

        /// <summary>
        /// Transitions the alpha to the target alpha, and optionally waits for it to finish.
        /// </summary>
        [RSAction("renderer:tween-alpha", Name = "Rendering/Renderer/Tween Alpha", Description = "Transitions the alpha of the renderer over time")]
        public IEnumerator TweenAlpha([RSParameter("Target Alpha")] float inTarget, [RSParameter("Transition Duration")] float inDuration, [RSParameter("Easing Curve")] Curve inCurve = Curve.Linear, [RSParameter("Wait to Complete?")] bool inbWaitToComplete = false)
        {
            if (!m_ColorGroup)
                return null;

            // As with color, a zero or negative duration sets alpha instantly and stops any
            // running alpha tween.
            if (inDuration <= 0)
            {
                SetAlpha(inTarget);
                return null;
            }

            m_CurrentAlpha = inTarget;
            // Starts from the current alpha and replaces any earlier alpha tween. Each step goes
            // through SetAlphaInternal, which fires the alpha trigger when the value changes.
            m_AlphaTween.Replace(this, Tween.Float(GetAlpha(), inTarget, SetAlphaInternal, inDuration)
                .Ease(inCurve))
                .SetPhase(Entity.UpdatePhase);
            
            if (inbWaitToComplete)
                return m_AlphaTween.Wait();
            else
                return null;
        }

        /// <summary>
        /// Stops the current alpha transition.
        /// </summary>
        [RSAction("renderer:stop-tweening-alpha", Name = "Rendering/Renderer/Stop Alpha Tween", Description = "Stops the current alpha transition")]
        public void StopTweeningAlpha()
        {
            m_AlphaTween.Stop();
        }

        #endregion // Rule Script
    }
}
