/*
 * Drives a button's background, icon and text from one of five per-state configs. An instant
 * transition applies the chosen config directly. An animated transition first captures the live
 * colours as the start, then picks the target config and returns a zero-to-one tween. Each tween
 * step blends start and target into one reused cache config and applies it. Colours blend over
 * time, while the icon and text switch to the target's at once, and the override icon and text win
 * over any config when they are set.
 */
using BeauData;
using BeauRoutine;
using BeauRoutine.Extensions;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class LorbetorButtonAnimator : RoutineButtonAnimator {

        #region Types

        /// <summary>
        /// Per-state look, edited in the inspector.
        /// </summary>
        [System.Serializable]
        private class StateConfig {
            [Header("Background")]
            public Color BackgroundColor = Color.white;
            [Header("Icon")]
            public Sprite Icon;
            public Color IconColor = Color.white;
            [Header("Text")]
            public string Text = string.Empty;
            public Color TextColor = Color.white;

            public void CopyFrom(StateConfig inOther) {
                BackgroundColor = inOther.BackgroundColor;
                Icon = inOther.Icon;
                IconColor = inOther.IconColor;
                Text = inOther.Text;
                TextColor = inOther.TextColor;
            }

            /// <summary>
            /// Colours use unclamped lerp, so an eased value outside 0..1 extrapolates past the end
            /// colour; white to black at 0.25 gives (0.75, 0.75, 0.75, 1). Icon and text can't
            /// blend and take the end values at any lerp. ioTarget is created only when null, so
            /// the cache is allocated once and reused.
            /// </summary>
            static public void Lerp(StateConfig inStart, StateConfig inEnd, float inLerp, ref StateConfig ioTarget) {
                if (ioTarget == null) {
                    ioTarget = new StateConfig();
                }

                ioTarget.BackgroundColor = Color.LerpUnclamped(inStart.BackgroundColor, inEnd.BackgroundColor, inLerp);
                ioTarget.IconColor = Color.LerpUnclamped(inStart.IconColor, inEnd.IconColor, inLerp);
                ioTarget.TextColor = Color.LerpUnclamped(inStart.TextColor, inEnd.TextColor, inLerp);
                ioTarget.Icon = inEnd.Icon;
                ioTarget.Text = inEnd.Text;
            }
        }
    
        #endregion // Types

        #region Inspector

        [Header("Targets")]
        [SerializeField] private Graphic m_Background = null;
        [SerializeField] private Image m_Icon = null;
        [SerializeField] private Text m_Text = null;
        [Header("States")]
        [SerializeField] private StateConfig m_NormalConfig = null;
        [SerializeField] private StateConfig m_HighlightedConfig = null;
        [SerializeField] private StateConfig m_PressedConfig = null;
        [SerializeField] private StateConfig m_SelectedConfig = null;
        [SerializeField] private StateConfig m_DisabledConfig = null;

        [SerializeField] private TweenSettings m_TransitionSettings = new TweenSettings(0.2f);

        #endregion // Inspector

        /// <summary>
        /// When non-null, these replace the config's text and icon in ApplyState for every state.
        /// </summary>
        [System.NonSerialized] private string m_OverrideText;
        [System.NonSerialized] private Sprite m_OverrideIcon;

        /// <summary>
        /// Holds only colours captured by CopyState; its icon and text are never read, because Lerp
        /// takes both from the end state.
        /// </summary>
        [System.NonSerialized] private StateConfig m_StartState;
        [System.NonSerialized] private StateConfig m_TargetState;
        /// <summary>
        /// Reused output of Lerp, to avoid a new object per tween step.
        /// </summary>
        [System.NonSerialized] private StateConfig m_StateCache;


        #region Apply
        /// <summary>
        /// Each target is optional and skipped when unassigned; inConfig must be non-null.
        /// </summary>
        void ApplyState(StateConfig inConfig) {
            if (m_Icon) {
                m_Icon.sprite = m_OverrideIcon != null ? m_OverrideIcon : inConfig.Icon;
                m_Icon.color = inConfig.IconColor;
            }
            if (m_Text) {
                m_Text.text = m_OverrideText != null ? m_OverrideText : inConfig.Text;
                m_Text.color = inConfig.TextColor;
            }
            if (m_Background) {
                m_Background.color = inConfig.BackgroundColor;
            }
        }

        /// <summary>
        /// Reads the live colours rather than a config, so a transition that starts while another
        /// is mid-way blends from where the graphics are now instead of jumping. Missing targets
        /// leave the earlier captured colour in place.
        /// </summary>
        void CopyState(ref StateConfig ioConfig) {
            if (ioConfig == null) {
                ioConfig = new StateConfig();
            }

            if (m_Icon) {
                ioConfig.IconColor = m_Icon.color;
            }
            if (m_Text) {
                ioConfig.TextColor = m_Text.color;
            }
            if (m_Background) {
                ioConfig.BackgroundColor = m_Background.color;
            }
        }
        
        /// <summary>
        /// Maps a button state to its inspector config; an unknown state fails an assertion and
        /// yields null.
        /// </summary>
        StateConfig GetConfig(RoutineButton.State inState) {
            switch(inState) {
                case RoutineButton.State.Disabled:
                    return m_DisabledConfig;
                case RoutineButton.State.Highlighted:
                    return m_HighlightedConfig;
                case RoutineButton.State.Normal:
                    return m_NormalConfig;
                case RoutineButton.State.Pressed:
                    return m_PressedConfig;
                case RoutineButton.State.Selected:
                    return m_SelectedConfig;
                default:
                    Filament.Debugging.Assert.Fail("Unknown routine button state {0}", inState);
                    return null;
            }
        }

        #endregion // Apply

        public override void InstantTransitionTo(RoutineButton.State inState) {
            ApplyState(GetConfig(inState));
        }

        /// <summary>
        /// The start colours are captured when this is called, not when the returned tween first
        /// runs; the caller runs the enumerator.
        /// </summary>
        public override System.Collections.IEnumerator TransitionTo(RoutineButton.State inState) {
            // Copy current state
            CopyState(ref m_StartState);

            // Start transition
            m_TargetState = GetConfig(inState);
            return Tween.ZeroToOne(ApplyTween, m_TransitionSettings);
        }

        // Apply transition
        void ApplyTween(float inLerp) {
            // Called with the tween's progress each step.
            StateConfig.Lerp(m_StartState, m_TargetState, inLerp, ref m_StateCache);
            ApplyState(m_StateCache);
        }
    }
}
