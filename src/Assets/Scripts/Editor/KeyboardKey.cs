/*
 * Represents one on-screen keyboard key: what it does, the plain and shifted text it types, and
 * the widgets that show it. Its shiftMode and isHighlighted setters both recolor the key through
 * UpdateColors, and a shift key also switches its icon for caps lock. Press timing lives on the
 * key. OnPressDown must be called on every press, because pressCount (double presses) and
 * TryRepeat (auto-repeat while held) both measure from the time it records.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class KeyboardKey : MonoBehaviour
    {
        public enum Behavior
        {
            Character = 0,
            Enter = 2,
            Shift,
            Backspace,
            Clear,
            Done,
            Cancel,
            Copy,
            Paste
        }

        /// <summary>
        /// Times in seconds, always compared against Time.realtimeSinceStartup, so they are not
        /// affected by Time.timeScale.
        /// </summary>
        public const float DoublePressThreshold = 0.35f;
        public const float StartRepeatThreshold = 0.7f;
        public const float RepeatRate = 0.1f;

        [SerializeField]
        private Behavior m_Behavior;
        [SerializeField]
        private string m_Character;
        [SerializeField]
        private string m_ShiftCharacter;
        [SerializeField]
        private Sprite m_LockSprite;
        [SerializeField]
        private Text m_Text;
        [SerializeField]
        private Image m_Icon;
        [SerializeField]
        private Image m_Background;
        [SerializeField, HideInInspector]
        private RectTransform m_RectTransform;
        [SerializeField, HideInInspector]
        private Sprite m_Sprite;
        [SerializeField, HideInInspector]
        private Color m_Color;
        [SerializeField]
        private bool m_Repeats;
        [SerializeField]
        private Color m_HighlightTextColor = Color.yellow;
        [SerializeField]
        private Color m_HighlightBackgroundColor = Color.blue;

        [SerializeField, HideInInspector]
        private Color m_BackgroundColor;

        private ShiftMode m_ShiftMode;
        private bool m_IsHighlighted;

        /// <summary>
        /// Time of the last OnPressDown. It is the reference for counting multiple presses and the
        /// start of the initial repeat delay.
        /// </summary>
        private float m_PressTime;
        private int m_PressCount;

        private bool m_Repeating;
        private float m_RepeatTime;

        public Behavior behavior {
            get { return m_Behavior; }
        }

        public string character {
            // A shift mode whose value compares above zero selects the shifted character;
            // otherwise the plain character is returned.
            get { return (m_ShiftMode > 0) ? m_ShiftCharacter : m_Character; }
        }

        public RectTransform rectTransform {
            get { return m_RectTransform; }
        }

        public bool repeats {
            get { return m_Repeats; }
        }

        public ShiftMode shiftMode {
            get { return m_ShiftMode; }
            set
            {
                // Returning early on an unchanged value means a key's label and colors are only
                // rewritten when its mode really changes, even when every key is sent the same
                // mode.
                if (value != m_ShiftMode)
                {
                    m_ShiftMode = value;

                    // if we are a character button, update the text
                    if (m_Behavior == Behavior.Character && m_Text) {
                        m_Text.text = character;
                    }

                    // if we are a shift key, update the icon layout if necessary
                    else if (m_Behavior == Behavior.Shift)
                    {
                        if (m_Icon && m_LockSprite) {
                            // Only caps lock swaps in the lock sprite. Clearing overrideSprite
                            // brings back the icon's normal sprite for every other mode.
                            m_Icon.overrideSprite = (m_ShiftMode == ShiftMode.CapsLock) ? m_LockSprite : null;
                        }
                        UpdateColors();
                    }
                }
            }
        }

        public bool isHighlighted {
            get { return m_IsHighlighted; }
            set
            {
                if (value != m_IsHighlighted)
                {
                    m_IsHighlighted = value;
                    // Losing the highlight clears the press history, so presses made before and
                    // after the cursor leaves the key never combine into a double press.
                    if (!m_IsHighlighted)
                    {
                        m_PressCount = 0;
                        m_PressTime = 0;
                    }

                    UpdateColors();
                }
            }
        }

        public int pressCount {
            get { return m_PressCount; }
        }

        // OnPressDown
        public void OnPressDown()
        {
            float curTime = Time.realtimeSinceStartup;
            // Example: presses at 1.00 s and 1.20 s are 0.20 s apart, under 0.35, so pressCount
            // becomes 2. A third press at 1.70 s is 0.50 s later, so the count resets to 1.
            m_PressCount = ((curTime - m_PressTime) < DoublePressThreshold) ? m_PressCount + 1 : 1;
            m_PressTime = curTime;

            // A new press restarts auto-repeat, so TryRepeat stays false until
            // StartRepeatThreshold has passed since this press.
            m_RepeatTime = 0;
            m_Repeating = false;
        }

        // if the key is repeated
        // this does not do perform the action itself, just checks if the action should be repeated
        public bool TryRepeat()
        {
            // Example with a press at t=0: polls before 0.7 s return false. The poll at or after
            // 0.7 s returns true and starts repeating. After that, true comes back at most once
            // per 0.1 s, measured from the last true.
            float curTime = Time.realtimeSinceStartup;
            if (m_Repeating && (curTime - m_RepeatTime) >= RepeatRate)
            {
                m_RepeatTime = curTime;
                m_Repeating = true;
                return true;
            }
            else if (!m_Repeating && (curTime - m_PressTime) >= StartRepeatThreshold)
            {
                m_RepeatTime = curTime;
                m_Repeating = true;
                return true;
            }

            return false;
        }

        // update the text/background colors based on the highlight state
        private void UpdateColors()
        {
            if (m_Text) {
                m_Text.color = (m_IsHighlighted == true) ? m_HighlightTextColor : m_Color;
            }

            if (m_Icon) {
                m_Icon.color = (m_IsHighlighted == true) ? m_HighlightTextColor : m_Color;
            }

            // The background stays highlighted for a shift key in any mode other than Default, so
            // an active shift or caps lock shows even when the cursor is not on the key. Text and
            // icon return to m_Color, and the background returns to m_BackgroundColor.
            m_Background.color = (m_IsHighlighted == true || (m_Behavior == Behavior.Shift && m_ShiftMode != Lorbetor.ShiftMode.Default)) ? m_HighlightBackgroundColor : m_BackgroundColor;
        }
    }
}
