/*
 * Provides a base for VR tool buttons that animate by scale and reflect icon data, an on/off state
 * and highlight through their sprite, text and background colour. Assigning iconData snaps the
 * button hidden and replays its show animation, while clearing it runs an animated hide. OnDown,
 * OnUp and OnCancel drive the highlight and always fire their events. All animations share one
 * routine handle, so each new one replaces the last.
 */
using System;
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    public abstract class VRToolButtonBase : MonoBehaviour
    {
        /// <summary>
        /// Scale for the shown state; highlight targets 1.8 × 1.5 = 2.7.
        /// </summary>
        private float m_DefaultScale = 1.8f;
        private float m_GrowScale = 1.5f;

        public TextMesh buttonText = null;
        public SpriteRenderer buttonIcon = null;
        public Renderer bgRenderer = null;

        private VRToolIcon m_IconData;
        private bool m_IsOn = false;
        private bool m_IsHighlighted = false;

        /// <summary>
        /// Shared by every state animation; Replace stops whichever was running.
        /// </summary>
        private Routine m_ButtonState;
        private bool m_IsVisible = false;

        private bool m_ShowLabel = false;

        public event Action onDown;
        public event Action onUp;
        public event Action onCancel;

        public VRToolIcon iconData
        {
            get { return m_IconData; }
            set
            {
                // Reassigning the same icon does nothing.
                if (iconData != value)
                {
                    m_IconData = value;

                    SetShowLabel(false);

                    if (m_IconData == null)
                    {
                        Hide();

                        m_IsHighlighted = false;
                    }
                    else
                    {
                        UpdateIconAndLabel();

                        // Snaps to hidden so a visible button replays the show animation with the
                        // new icon.
                        HideImmediate();

                        if (m_IsHighlighted)
                            Highlight();
                        else
                            Show();
                    }
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (value != m_IsOn)
                {
                    m_IsOn = value;

                    // The sprite, label and colour are refreshed right away; the alternate
                    // variants apply only when the icon data has isToggle set.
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

        private void UpdateIconAndLabel()
        {
            if (buttonIcon != null)
            {
                // With isToggle set, the toggled sprite and label show while isOn is false, and
                // the normal ones while it is true.
                buttonIcon.sprite = m_IconData.isToggle && !m_IsOn ? m_IconData.toggledSprite : m_IconData.sprite;
            }
            if (buttonText != null)
            {
                buttonText.text = m_IconData.isToggle && !m_IsOn ? m_IconData.toggledLabel : m_IconData.label;
            }
            UpdateColor();
        }

        private void UpdateColor()
        {
            SpriteRenderer aSpriteRenderer = bgRenderer as SpriteRenderer;
            if (aSpriteRenderer)
            {
                if (m_IsHighlighted)
                {
                    aSpriteRenderer.color = m_IconData.isToggle && !m_IsOn ? m_IconData.toggledHighlightColor : m_IconData.highlightColor;
                }
                else
                {
                    aSpriteRenderer.color = m_IconData.isToggle && !m_IsOn ? m_IconData.toggledColor : m_IconData.color;
                }
            }
            else
            {
                MeshRenderer aMeshRenderer = bgRenderer as MeshRenderer;
                if( aMeshRenderer)
                {
                    if (m_IsHighlighted)
                    {
                        // Reading .material gives this renderer its own material instance, so the
                        // colour change affects only this button.
                        aMeshRenderer.material.color = m_IconData.isToggle && !m_IsOn ? m_IconData.toggledHighlightColor : m_IconData.highlightColor;
                    }
                    else
                    {
                        aMeshRenderer.material.color = m_IconData.isToggle && !m_IsOn ? m_IconData.toggledColor : m_IconData.color;
                    }
                }
            }
        }

        private void Awake()
        {
            // Set label to off
            buttonText.gameObject.SetActive(false);
            // Set object to 0 scale
            transform.localScale = Vector3.zero;
        }

        public void SetShowLabel(bool show)
        {
            m_ShowLabel = show;
            if (buttonText != null)
                buttonText.gameObject.SetActive(show || m_IsHighlighted);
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
            // Ignored while hidden or when the state is unchanged.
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

        private void Hide() {
            if (m_IsVisible)
            {
                m_IsVisible = false;
                m_IsHighlighted = false;

                if (buttonText != null)
                    buttonText.gameObject.SetActive(false);

                // The hide animation shrinks the button and then deactivates the GameObject.
                m_ButtonState.Replace(this, HideRoutine());
            }
        }

        private void HideImmediate() {
            if (m_IsVisible)
            {
                m_IsVisible = false;
                m_IsHighlighted = false;

                buttonText.gameObject.SetActive(false);
                transform.localScale = Vector3.zero;

                // Stops a running animation so it can't rescale the button after the instant hide.
                m_ButtonState.Stop();

                gameObject.SetActive(false);
            }
        }

        private void Show() {
            if (!m_IsVisible && iconData)
            {
                m_IsVisible = true;
                buttonText.gameObject.SetActive(buttonText != null && m_ShowLabel);
                UpdateIconAndLabel();

                gameObject.SetActive(true);

                // A button already flagged as highlighted grows to the enlarged scale.
                m_ButtonState.Replace(this, m_IsHighlighted ? HighlightRoutine() : ShowRoutine());
            }
        }

        private void Highlight() {
            if (m_IsVisible)
            {
                if (buttonText != null)
                    buttonText.gameObject.SetActive(true);
                gameObject.SetActive(true);

                m_ButtonState.Replace(this, HighlightRoutine());
            }
        }

        private void Unhighlight() {
            if (m_IsVisible)
            {
                if (buttonText != null && !m_ShowLabel)
                    buttonText.gameObject.SetActive(false);

                m_ButtonState.Replace(this, UnhighlightRoutine());
            }
        }

        public void OnDown()
        {
            SetHighlighted(true);

            // onDown fires on every call, even when the button is hidden and the highlight didn't
            // change.
            if (onDown != null)
                onDown();
        }

        public void OnUp()
        {
            SetHighlighted(false);

            // onUp and onCancel likewise fire whether or not the button was highlighted.
            if (onUp != null)
                onUp();
        }

        public void OnCancel()
        {
            SetHighlighted(false);

            if (onCancel != null)
                onCancel();
        }

        private IEnumerator ShowRoutine()
        {
            yield return transform.ScaleTo(m_DefaultScale, 0.2f, Axis.XYZ)
                .Ease(Curve.CubeOut);
        }

        private IEnumerator HideRoutine()
        {
            yield return transform.ScaleTo(0f, 0.25f, Axis.XYZ)
                .Ease(Curve.QuadOut);
            // Runs only if the shrink finishes without being replaced by another animation.
            gameObject.SetActive(false);
        }

        private IEnumerator HighlightRoutine()
        {
            yield return transform.ScaleTo(m_DefaultScale * m_GrowScale, 0.2f, Axis.XYZ)
                .Ease(Curve.BackOut);
        }

        private IEnumerator UnhighlightRoutine()
        {
            yield return transform.ScaleTo(m_DefaultScale, 0.2f, Axis.XYZ)
                .Ease(Curve.BackOut);
        }

    }
}
