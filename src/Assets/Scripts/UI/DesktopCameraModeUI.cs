/*
 * Binds a toggle group and the desktop camera mode setting in both directions and shows the active
 * mode's icon. Toggle positions are one lower than the enum values, so mode value 1 maps to toggle
 * 0 and icon 0. The settings listener is added on enable and removed on disable, but the removal
 * happens only while GameSettings is still available.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BeauPools;
using BeauRoutine.Extensions;
using BeauRoutine;
using I2.Loc;

namespace Lorbetor
{
    public class DesktopCameraModeUI : MonoBehaviour
    {
        [SerializeField] private Image m_Icon;
        [SerializeField] private EventToggleGroup m_ToggleGroup;
        [SerializeField] private Image[] m_ModeIcons;

        private void Awake()
        {
            m_ToggleGroup.onToggleChanged.AddListener(OnToggleChanged);
        }

        private void OnEnable()
        {
            GameSettings.properties.desktopCameraMode.OnValueChanged += OnModeChanged;
            int index = (int)GameSettings.properties.desktopCameraMode.Value - 1;
            
            m_ToggleGroup.currentToggleIndex = index;

            // Guards the icon lookup; for example, a mode value of 0 gives index -1 and leaves the
            // icon as it was.
            if (index >= 0 && index < m_ModeIcons.Length)
            {
                m_Icon.sprite = m_ModeIcons[index].sprite;
            }
        }

        private void OnDisable()
        {
            if (GameSettings.available)
            {
                GameSettings.properties.desktopCameraMode.OnValueChanged -= OnModeChanged;
            }
        }

        private void OnToggleChanged(Toggle inToggle)
        {
            // Converts back by adding one, so toggle 2 becomes mode value 3. The value is applied
            // only if it lies between Standard and Builder.
            DesktopCameraMode mode = (DesktopCameraMode)(m_ToggleGroup.currentToggleIndex + 1);
            if (mode >= DesktopCameraMode.Standard && mode <= DesktopCameraMode.Builder)
            {
                GameSettings.properties.desktopCameraMode.Value = mode;
                m_Icon.sprite = m_ModeIcons[m_ToggleGroup.currentToggleIndex].sprite;
            }
        }

        private void OnModeChanged(DesktopCameraMode inMode)
        {
            // Keeps the toggles in line when the mode changes elsewhere, using the same minus-one
            // offset.
            m_ToggleGroup.currentToggleIndex = (int)inMode - 1;
        }
    }
}
