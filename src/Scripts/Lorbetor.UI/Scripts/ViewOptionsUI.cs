/*
 * Links five toggles to display-option properties in GameSettings only while the panel is enabled.
 * Each TogglePropertyBinding pairs one toggle with one property; OnEnable binds all five and
 * OnDisable unbinds them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ViewOptionsUI : MonoBehaviour
    {
        [SerializeField] private Toggle m_ShowBoundsToggle = null;
        [SerializeField] private Toggle m_ShowRodXRaysToggle = null;
        [SerializeField] private Toggle m_ShowTooltipGuidesToggle = null;
        [SerializeField] private Toggle m_CommandTipsToggle = null;
        [SerializeField] private Toggle m_GuideLinesToggle = null;

        private TogglePropertyBinding m_BoundsBinding;
        private TogglePropertyBinding m_RodXRaysBinding;
        private TogglePropertyBinding m_TooltipGuideBinding;
        private TogglePropertyBinding m_CommandTipsBinding;
        private TogglePropertyBinding m_GuideLinesBinding;

        private void OnEnable()
        {
            var props = GameSettings.properties;
            m_BoundsBinding.Bind(m_ShowBoundsToggle, props.showBuildZoneBounds);
            m_RodXRaysBinding.Bind(m_ShowRodXRaysToggle, props.showRodXRays);
            m_TooltipGuideBinding.Bind(m_ShowTooltipGuidesToggle, props.showTooltipGuides);
            m_CommandTipsBinding.Bind(m_CommandTipsToggle, props.showCommandTips);
            m_GuideLinesBinding.Bind(m_GuideLinesToggle, props.showGuideLines);
        }

        /// <summary>
        /// Unbinds every binding that OnEnable set, so a disabled panel no longer follows or writes
        /// those settings.
        /// </summary>
        private void OnDisable()
        {
            m_BoundsBinding.Unbind();
            m_RodXRaysBinding.Unbind();
            m_TooltipGuideBinding.Unbind();
            m_CommandTipsBinding.Unbind();
            m_GuideLinesBinding.Unbind();
        }
    }
}
