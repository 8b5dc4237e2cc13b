/*
 * Animates a VR tool button in and out by scale and reflects its icon data, toggle state and
 * highlight in its sprite, label and background colour. Assigning iconData snaps the button hidden
 * and replays the show animation; clearing it hides the button with an animation. Press input
 * arrives through OnDown, OnUp and OnCancel, which drive the highlight state. These fire the
 * matching events only when the highlight actually changed or was held. All animations share one
 * routine handle, so starting one replaces whatever was running.
 */
using System;
using System.Collections;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public sealed class VRToolButton : MonoBehaviour
    {
        /// <summary>
        /// Scale read from the transform in Awake, before it is zeroed.
        /// </summary>
        private float m_DefaultScale = 1f;
        /// <summary>
        /// Scale targeted by the show and unhighlight animations; highlight targets this times
        /// m_GrowScale, for example 1 × 1.2 = 1.2.
        /// </summary>
        private float m_BaseScale = 1f;
        private float m_GrowScale = 1.2f;

        [SerializeField, FormerlySerializedAs("buttonText")] private TextMeshPro m_ButtonText = null;
        [SerializeField, FormerlySerializedAs("buttonIcon")] private SpriteRenderer m_ButtonIcon = null;
        [SerializeField, FormerlySerializedAs("bgRenderer")] private Renderer m_BgRenderer = null;
        /// <summary>
        /// Created on first use for mesh backgrounds and reused for every colour change after that.
        /// </summary>
        private MaterialPropertyBlock m_BgMPB = null;

        private VRToolIcon m_IconData;
        private bool m_IsToggled = false;
        private bool m_IsHighlighted = false;

        /// <summary>
        /// The single running state animation; every Replace stops the previous one, so show, hide
        /// and highlight never overlap.
        /// </summary>
        private Routine m_ButtonState;
        private bool m_IsVisible = false;

        private bool m_ShowLabel = false;

        public TextMeshPro text
        {
            get { return m_ButtonText; }
        }

        public SpriteRenderer icon
        {
            get { return m_ButtonIcon; }
        }

        public event Action onDown;
        public event Action onUp;
        public event Action onCancel;

        public VRToolIcon iconData
        {
            get { return m_IconData; }
            set
            {
                // Assigning the same icon again does nothing.
                if (iconData != value)
                {
                    m_IconData = value;

                    // A new icon always starts with its label hidden unless the button is
                    // highlighted.
                    SetShowLabel(false);

                    if (m_IconData == null)
                    {
                        Hide();

                        m_IsHighlighted = false;
                    }
                    else
                    {
                        UpdateIconAndLabel();

                        // Snaps to zero scale and inactive, so a visible button replays the show
                        // animation from nothing with the new icon.
                        HideImmediate();

                        if (m_IsHighlighted)
                            Highlight();
                        else
                            Show();
                    }
                }
            }
        }

        public bool isToggled
        {
            get { return m_IsToggled; }
            set
            {
                if (value != m_IsToggled)
                {
                    m_IsToggled = value;

                    // The toggled variants only take effect when the icon data has isToggle set.
                    UpdateIconAndLabel();
                }
            }
        }

        public bool isHighlighted
        {
            get { return m_IsHighlighted; }
        }

        public bool isVisible
        {
            get { return m_IsVisible; }
        }

        public float DefaultScale
        {
            get { return m_DefaultScale; }
        }

        public float BaseScale
        {
            get { return m_BaseScale; }
            set { m_BaseScale = value; }
        }

        private void UpdateIconAndLabel()
        {
            if (m_ButtonIcon != null)
            {
                // Toggled sprite and label are used only when the data allows toggling and the
                // button is toggled on.
                m_ButtonIcon.sprite = m_IconData.isToggle && m_IsToggled ? m_IconData.toggledSprite : m_IconData.sprite;
            }
            if (m_ButtonText != null)
            {
                m_ButtonText.text = m_IconData.isToggle && m_IsToggled ? m_IconData.toggledLabel : m_IconData.label;
            }
            UpdateColor();
        }

        private void UpdateColor()
        {
            SpriteRenderer aSpriteRenderer = m_BgRenderer as SpriteRenderer;
            if (aSpriteRenderer)
            {
                if (m_IsHighlighted)
                {
                    aSpriteRenderer.color = m_IconData.isToggle && m_IsToggled ? m_IconData.toggledHighlightColor : m_IconData.highlightColor;
                }
                else
                {
                    aSpriteRenderer.color = m_IconData.isToggle && m_IsToggled ? m_IconData.toggledColor : m_IconData.color;
                }
            }
            else
            {
                MeshRenderer aMeshRenderer = m_BgRenderer as MeshRenderer;
                if( aMeshRenderer)
                {
                    // A property block changes the colour for this renderer without editing the
                    // shared material.
                    if (m_BgMPB == null)
                        m_BgMPB = new MaterialPropertyBlock();

                    if (m_IsHighlighted)
                    {
                        m_BgMPB.SetColor("_BaseColor", m_IconData.isToggle && m_IsToggled ? m_IconData.toggledHighlightColor : m_IconData.highlightColor);
                    }
                    else
                    {
                        m_BgMPB.SetColor("_BaseColor", m_IconData.isToggle && m_IsToggled ? m_IconData.toggledColor : m_IconData.color);
                    }

                    aMeshRenderer.SetPropertyBlock(m_BgMPB);
                }
            }
        }

        private void Awake()
        {
            // Default scale
            m_DefaultScale = transform.localScale.x;
            m_BaseScale = m_DefaultScale;

            // Set label to off
            m_ButtonText.gameObject.SetActive(false);
            // Set object to 0 scale
            transform.localScale = Vector3.zero;
        }

        public void SetShowLabel(bool show)
        {
            m_ShowLabel = show;
            if (m_ButtonText != null)
                m_ButtonText.gameObject.SetActive(show || m_IsHighlighted);
        }

        public void SetVisible(bool inVisible)
        {
            if (inVisible)
                Show();
            else
                Hide();
        }

        public void SetHighlighted(bool highlight)
        {
            // Highlight changes are ignored while hidden or unchanged, so repeated presses don't
            // restart the animation.
            if (m_IsVisible && highlight != m_IsHighlighted)
            {
                m_IsHighlighted = highlight;
                if (iconData != null)
                {
                    UpdateColor();

                    if (m_IsHighlighted)
                        Highlight();
                    else
                        Unhighlight();
                }
            }
        }

        private void Hide()
        {
            if (m_IsVisible)
            {
                // A button hidden while held reports a cancel first, which also clears the
                // highlight and fires onCancel.
                if (m_IsHighlighted)
                    OnCancel();

                m_IsVisible = false;
                m_IsHighlighted = false;

                if (m_ButtonText != null)
                    m_ButtonText.gameObject.SetActive(false);

                // The hide animation deactivates the GameObject when it finishes.
                m_ButtonState.Replace(this, HideRoutine())
                    .SetPhase(RoutinePhase.Manual);
            }
        }

        private void HideImmediate()
        {
            if (m_IsVisible)
            {
                m_IsVisible = false;
                m_IsHighlighted = false;

                m_ButtonText.gameObject.SetActive(false);
                transform.localScale = Vector3.zero;

                // Stops any running animation so it can't rescale the button after the instant
                // hide.
                m_ButtonState.Stop();

                gameObject.SetActive(false);
            }
        }

        private void Show()
        {
            if (!m_IsVisible && iconData)
            {
                m_IsVisible = true;
                m_ButtonText.gameObject.SetActive(m_ButtonText != null && m_ShowLabel);
                UpdateIconAndLabel();

                gameObject.SetActive(true);

                // A highlighted button grows straight to the enlarged scale instead of the normal
                // one.
                m_ButtonState.Replace(this, m_IsHighlighted ? HighlightRoutine() : ShowRoutine())
                    .SetPhase(RoutinePhase.Manual);
            }
        }

        private void Highlight()
        {
            if (m_IsVisible)
            {
                if (m_ButtonText != null)
                    m_ButtonText.gameObject.SetActive(true);
                gameObject.SetActive(true);

                m_ButtonState.Replace(this, HighlightRoutine())
                    .SetPhase(RoutinePhase.Manual);
            }
        }

        private void Unhighlight()
        {
            if (m_IsVisible)
            {
                if (m_ButtonText != null && !m_ShowLabel)
                    m_ButtonText.gameObject.SetActive(false);

                m_ButtonState.Replace(this, UnhighlightRoutine())
                    .SetPhase(RoutinePhase.Manual);
            }
        }

        public void OnDown()
        {
            SetHighlighted(true);

            // onDown fires only if the button ended up highlighted, which needs it to be visible.
            if (m_IsHighlighted && onDown != null)
                onDown();
        }

        public void OnUp()
        {
            // Captured first because SetHighlighted clears the flag; onUp fires only for a press
            // that had highlighted the button.
            bool wasHighlighted = m_IsHighlighted;
            SetHighlighted(false);

            if (wasHighlighted && onUp != null)
                onUp();
        }

        public void OnCancel()
        {
            bool wasHighlighted = m_IsHighlighted;
            SetHighlighted(false);

            if (wasHighlighted && onCancel != null)
                onCancel();
        }

        /// <summary>
        /// Grows to m_BaseScale over 0.2 seconds.
        /// </summary>
        private IEnumerator ShowRoutine()
        {
            yield return transform.ScaleTo(m_BaseScale, 0.2f, Axis.XYZ)
                .Ease(Curve.CubeOut);
        }

        private IEnumerator HideRoutine()
        {
            yield return transform.ScaleTo(0f, 0.25f, Axis.XYZ)
                .Ease(Curve.QuadOut);
            gameObject.SetActive(false);
        }

        private IEnumerator HighlightRoutine()
        {
            // Overshoots slightly on the way to the enlarged scale, because of the BackOut curve.
            yield return transform.ScaleTo(m_BaseScale * m_GrowScale, 0.2f, Axis.XYZ)
                .Ease(Curve.BackOut);
        }

        private IEnumerator UnhighlightRoutine()
        {
            yield return transform.ScaleTo(m_BaseScale, 0.2f, Axis.XYZ)
                .Ease(Curve.BackOut);
        }

    }
}
