/*
 * Describes one thing a tutorial objective gives back. Which of the arrays is read depends on the
 * type: hotKeys for HotKeys, contextTips for ContextTips. The other types use neither array.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Something that a tutorial keeps from the player until a step is complete.
    /// </summary>
    [Serializable]
    public struct TutorialUnlock
    {
        public enum Type
        {
            /// <summary>Turns the hot keys back on.</summary>
            HotKeys,
            /// <summary>Shows the command tips again.</summary>
            ContextTips,
            /// <summary>Turns the context menu's actions on.</summary>
            MenuActions,
            /// <summary>Lets the player rotate a held part with Alt.</summary>
            RotateWithAlt,
            /// <summary>Lets the player split a robot with Ctrl.</summary>
            SplitWithCtrl,
            /// <summary>Shows the objectives' reset button.</summary>
            ResetButton
        }

        public Type type;
        /// <summary>
        /// These entries are re-enabled in array order, and a null array is skipped.
        /// </summary>
        public HotKeyCode[] hotKeys;
        public ContextHotKeyHUDData[] contextTips;
    }
}
