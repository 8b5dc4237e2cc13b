/*
 * Binds a theme picker button to the active spawn-part theme. A pick writes the theme into the
 * paint theme manager, and the button's preview is refreshed on pick, on enable and when the
 * manager reports that the active spawn-part theme changed.
 */
using BeauCast;
using UnityEngine;

using UnityEngine.Serialization;
using BeauUtil;

namespace Lorbetor
{
    public class ThemeSpawnPartUI : MonoBehaviour
    {
        [SerializeField]
        private ThemePickerUI m_ThemePickerUI = null;

        [SerializeField]
        private ThemePickerButton m_ThemePickerButton;

        private void Awake()
        {
            // The callback sets the manager's theme and refreshes the preview right away, without
            // waiting for the change message.
            m_ThemePickerButton.Init(m_ThemePickerUI, (PaintTheme selTheme) =>
            {
                RobotManager.I.paintThemeManager.ActiveSpawnPartTheme = selTheme;
                UpdatePicker();
            });
            
            Messenger.Require(this).Register(PaintThemeManager.Message.OnActiveSpawnPartThemeChanged, UpdatePicker);
        }

        private void OnEnable()
        {
            UpdatePicker();
        }

        private void UpdatePicker()
        {
            // Uses the PaintTheme overload, which puts the theme into the preview directly without
            // an id lookup.
            m_ThemePickerButton.UpdateDisplay(RobotManager.I.paintThemeManager.ActiveSpawnPartTheme);
        }
    }
}
