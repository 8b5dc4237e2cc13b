/*
 * Connects the VR camera settings panel to the shared game settings. Each control is bound to one
 * settings property when the panel is enabled and unbound when it is disabled. The three numeric
 * fields clamp input to ranges set in the inspector and share one format string. Two settings also
 * drive the layout: the target mode picks which option group and which icon are shown, and the
 * auto-rotate toggle gates the angle field. The reset methods hand off to GameSettings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class VRPlayerCameraUI : MonoBehaviour
    {
        [Header("Mode")]
        [SerializeField] private EventToggleGroup m_ModeGroup = null;
        [SerializeField] private Image m_ModeIcon = null;
        [SerializeField] private Image[] m_Icons = null;

        [Header("Step")]
        [SerializeField] private GameObject m_StepOptionsHolder = null;
        /// <summary>
        /// Custom format with optional digits: 2.5 shows as 2.5, 3 as 3, and 0.4 as .4 with no
        /// leading zero.
        /// </summary>
        [SerializeField] private string m_FloatFormat = "{0:#.##}";
        /// <summary>
        /// Clamp ranges for the numeric fields, passed to their bindings through the options in
        /// OnEnable.
        /// </summary>
        [SerializeField] private float m_MinRadius = 0.5f;
        [SerializeField] private float m_MaxRadius = 20f;
        [SerializeField] private float m_MinHeight = 0.5f;
        [SerializeField] private float m_MaxHeight = 20f;
        [SerializeField] private float m_MinAngle = 5f;
        [SerializeField] private float m_MaxAngle = 180f;
        [SerializeField] private KeyboardField m_RadiusField = null;
        [SerializeField] private KeyboardField m_HeightField = null;
        [SerializeField] private Toggle m_AutoRotateToggle = null;
        [SerializeField] private KeyboardField m_AngleField = null;
        [SerializeField] private Toggle m_ShowUIToggle = null;
        [SerializeField] private Toggle m_StepPivotToggle = null;

        [Header("Smooth")]
        [SerializeField] private GameObject m_SmoothOptionsHolder = null;
        [SerializeField] private Toggle m_SmoothRotationToggle = null;
        [SerializeField] private Toggle m_SmoothPivotToggle = null;

        private EnumToggleGroupPropertyBinding<VRTargetMode> m_ModeBinding;
        private FloatFieldPropertyBinding m_RadiusBinding;
        private FloatFieldPropertyBinding m_HeightBinding;
        private TogglePropertyBinding m_AutoRotateBinding;
        private FloatFieldPropertyBinding m_AngleBinding;
        private TogglePropertyBinding m_StepPivotBinding;
        private TogglePropertyBinding m_ShowUIBinding;

        private TogglePropertyBinding m_SmoothRotationBinding;
        private TogglePropertyBinding m_SmoothPivotBinding;

        private void OnEnable()
        {
            GameSettingsProperties props = GameSettings.properties;
            m_ModeBinding.Bind(m_ModeGroup, props.vrTargetMode);
            // With clamp on, an entry outside min and max is limited to the range; typing 30 for
            // the radius keeps 20 with the default max.
            m_RadiusBinding.Bind(m_RadiusField, props.vrTargetRadius, new FloatFieldPropertyBinding.Options() {
                format = m_FloatFormat, clamp = true, min = m_MinRadius, max = m_MaxRadius
            });
            m_HeightBinding.Bind(m_HeightField, props.vrTargetHeight, new FloatFieldPropertyBinding.Options() {
                format = m_FloatFormat, clamp = true, min = m_MinHeight, max = m_MaxHeight
            });
            m_AutoRotateBinding.Bind(m_AutoRotateToggle, props.vrAutoStepTargetRotation);
            m_AngleBinding.Bind(m_AngleField, props.vrTargetAngle, new FloatFieldPropertyBinding.Options() {
                format = m_FloatFormat, clamp = true, min = m_MinAngle, max = m_MaxAngle
            });
            m_StepPivotBinding.Bind(m_StepPivotToggle, props.vrStepPivotTarget);
            m_ShowUIBinding.Bind(m_ShowUIToggle, props.vrTargetUI);

            m_SmoothRotationBinding.Bind(m_SmoothRotationToggle, props.vrSmoothTargetRotation);
            m_SmoothPivotBinding.Bind(m_SmoothPivotToggle, props.vrSmoothPivotTarget);

            // Subscribing and then calling the handler once syncs the layout with the current
            // value, because the event reports only later changes.
            props.vrTargetMode.OnValueChanged += OnModeChanged;
            OnModeChanged(props.vrTargetMode.Value);

            props.vrAutoStepTargetRotation.OnValueChanged += OnAutoRotateChanged;
            OnAutoRotateChanged(props.vrAutoStepTargetRotation.Value);
        }

        private void OnDisable()
        {
            // Every binding made in OnEnable is released here, so the controls stop writing to the
            // settings while the panel is hidden.
            m_ModeBinding.Unbind();
            m_RadiusBinding.Unbind();
            m_HeightBinding.Unbind();
            m_AutoRotateBinding.Unbind();
            m_AngleBinding.Unbind();
            m_ShowUIBinding.Unbind();
            m_StepPivotBinding.Unbind();
            m_SmoothRotationBinding.Unbind();
            m_SmoothPivotBinding.Unbind();

            // The handlers are removed only while GameSettings reports it is available, so
            // properties are never read from unavailable settings.
            if (GameSettings.available)
            {
                GameSettingsProperties props = GameSettings.properties;
                props.vrTargetMode.OnValueChanged -= OnModeChanged;
                props.vrAutoStepTargetRotation.OnValueChanged -= OnAutoRotateChanged;
            }
        }

        private void OnModeChanged(VRTargetMode inMode)
        {
            // Step shows the step options, Hybrid shows the smooth options, and any other mode
            // hides both groups.
            m_StepOptionsHolder.SetActive(inMode == VRTargetMode.Step);
            m_SmoothOptionsHolder.SetActive(inMode == VRTargetMode.Hybrid);
            // The icon index is the enum's integer value, so m_Icons must follow VRTargetMode's
            // order and cover every value; a shorter array throws.
            m_ModeIcon.sprite = m_Icons[(int) inMode].sprite;
        }

        private void OnAutoRotateChanged(bool inValue)
        {
            // The angle field can be edited only while auto-rotation is on.
            m_AngleField.interactable = inValue;
        }

        public void ResetStep()
        {
            GameSettings.ResetVRCameraStep();
        }

        public void ResetSmooth()
        {
            GameSettings.ResetVRCameraSmooth();
        }
    }
}
