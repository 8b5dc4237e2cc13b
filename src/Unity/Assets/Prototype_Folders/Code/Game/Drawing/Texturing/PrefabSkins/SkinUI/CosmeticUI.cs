/*
 * Runs the paint-mode hotbar. Four toggles set the paint tool mode, and three picker buttons write
 * a vertex color, a roller theme and a texture pattern id. All of these values live in the robot
 * manager's paint theme manager, not in this component. Every write, and every mode or
 * roller-theme change message, ends in UpdatePickers. UpdatePickers re-reads the manager,
 * refreshes the three previews, shows only the tool item for the current mode and swaps the hotbar
 * icon.
 */
using BeauCast;
using BeauUtil;
using Lorbetor;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PaintModeUI : MonoBehaviour
    {
        /// <summary>
        /// AssignPaintToolMode sets this group's index from the mode's integer value, so the
        /// toggles must be ordered like the PaintMode enum.
        /// </summary>
        [SerializeField] private EventToggleGroup m_ToggleGroup = null;
        [SerializeField] private Toggle m_PaintRollerButton = null;
        [SerializeField] private Toggle m_VertexFillButton = null;
        [SerializeField] private Toggle m_VertexBrushButton = null;
        [SerializeField] private Toggle m_TextureBrushButton = null;
        [SerializeField] private ColorPalettePickerUI m_ColorPalettePickerUI = null;
        /// <summary>
        /// Shown only in the two vertex modes; hidden in OnDisable.
        /// </summary>
        [SerializeField] private GameObject m_ColorPickerToolItem = null;
        [SerializeField] private ColorPickerButton m_ColorPickerButton = null;

        [SerializeField] private ThemePickerUI m_ThemePickerUI = null;
        [SerializeField] private GameObject m_ThemePickerToolItem = null;
        [SerializeField] private ThemePickerButton m_ThemePickerButton = null;

        [SerializeField] private ThemeTexturePickerUI m_TexturePickerUI = null;
        [SerializeField] private GameObject m_TexturePickerToolItem = null;
        [SerializeField] private TexturePickerButton m_TexturePickerButton = null;

        /// <summary>
        /// Set by UpdatePickers to one of the four mode sprites below.
        /// </summary>
        [Header("Hotbar Tool Icon")]
        [SerializeField] private Image m_HotbarToolIcon = null;

        [SerializeField] private Sprite m_PaintRollerModeSprite = null;
        [SerializeField] private Sprite m_PaintFillModeSprite = null;
        [SerializeField] private Sprite m_PaintDetailModeSprite = null;
        [SerializeField] private Sprite m_PaintTextureModeSprite = null;

        /// <summary>
        /// Keeps the message registrations made in Awake tied to this component.
        /// </summary>
        private Messenger m_Messenger;

        private void Awake()
        {
            // Bind Editor Event Listeners
            m_ColorPickerButton.Init(m_ColorPalettePickerUI, (Color selColor) =>
            {
                // The color is written to the shared manager first, and UpdatePickers then reads
                // it back, so every display reflects the manager rather than the lambda argument.
                Singleton<RobotManager>.I.paintThemeManager.activeVertexColor = selColor;
                UpdatePickers();
            });

            m_ThemePickerButton.Init(m_ThemePickerUI, (PaintTheme selTheme) =>
            {
                // Update Current Paint Theme
                Singleton<RobotManager>.I.paintThemeManager.ActivePaintToolRollerTheme = selTheme;
                UpdatePickers();
            });
            m_TexturePickerButton.Init(m_TexturePickerUI, (string selTex) =>
            {
                Singleton<RobotManager>.I.paintThemeManager.ActiveTextureBrushPatternId = selTex;
                UpdatePickers();
            });

            // onValueChanged fires when a toggle turns on and when it turns off. Only the "on"
            // edge assigns a mode, so the toggle the group switches off does not reassign
            // anything.
            m_PaintRollerButton.onValueChanged.AddListener((bool value) =>
            {
                if (value)
                {
                    AssignPaintToolMode(PaintTool.PaintMode.ThemeRoller);
                }
            });

            m_VertexFillButton.onValueChanged.AddListener((bool value) =>
            {
                if (value)
                {
                    AssignPaintToolMode(PaintTool.PaintMode.VertexFill);
                }
            });

            m_VertexBrushButton.onValueChanged.AddListener((bool value) =>
            {
                if (value)
                {
                    AssignPaintToolMode(PaintTool.PaintMode.VertexBrush);
                }
            });

            m_TextureBrushButton.onValueChanged.AddListener((bool value) =>
            {
                if (value)
                {
                    AssignPaintToolMode(PaintTool.PaintMode.TextureBrush);
                }
            });

            // Brings the previews in line with the manager's state before any message arrives.
            UpdatePickers();

            // Mode changes and roller-theme changes made elsewhere also refresh this UI. Color and
            // texture edits made here refresh through the picker callbacks above.
            m_Messenger = Messenger.Require(this)
                .Register(PaintThemeManager.Message.OnPaintModeChange, UpdatePickers)
                .Register(PaintThemeManager.Message.OnActivePaintRollerThemeChanged, UpdatePickers);
        }

        private void OnEnable()
        {
            // Tool-item visibility is applied only while active in the hierarchy and is hidden on
            // disable, so it must be re-applied each time the object is enabled.
            UpdatePickers();
        }

        private void OnDisable()
        {
            m_ColorPickerToolItem.SetActive(false);
            m_ThemePickerToolItem.SetActive(false);
            m_TexturePickerToolItem.SetActive(false);
        }

        private void AssignPaintToolMode(PaintTool.PaintMode inPaintMode)
        {
            // Writes the manager first, then mirrors the mode into the toggle group. For example,
            // VertexFill selects the toggle at VertexFill's enum position.
            Singleton<RobotManager>.I.paintThemeManager.activePaintToolMode = inPaintMode;
            m_ToggleGroup.currentToggleIndex = (int)inPaintMode;
        }

        private void UpdatePickers()
        {
            PaintThemeManager themeManager = Singleton<RobotManager>.I.paintThemeManager;
            m_ColorPickerButton.UpdateDisplay(themeManager.activeVertexColor);
            m_ThemePickerButton.UpdateDisplay(themeManager.ActivePaintToolRollerTheme);
            m_TexturePickerButton.UpdateDisplay(themeManager.ActiveTextureBrushPatternId);

            // Skipped while inactive. OnDisable has already hidden all three items, and OnEnable
            // calls this method again.
            if (gameObject.activeInHierarchy)
            {
                // Both vertex modes share the color picker, so each mode shows exactly one tool
                // item.
                m_ColorPickerToolItem.SetActive(themeManager.activePaintToolMode == PaintTool.PaintMode.VertexFill ||
                    themeManager.activePaintToolMode == PaintTool.PaintMode.VertexBrush);

                m_ThemePickerToolItem.SetActive(themeManager.activePaintToolMode == PaintTool.PaintMode.ThemeRoller);

                m_TexturePickerToolItem.SetActive(themeManager.activePaintToolMode == PaintTool.PaintMode.TextureBrush);
            }

            // A mode not listed here leaves the icon as it was.
            switch (themeManager.activePaintToolMode)
            {
                case PaintTool.PaintMode.ThemeRoller:
                    m_HotbarToolIcon.sprite = m_PaintRollerModeSprite;
                    break;
                case PaintTool.PaintMode.VertexFill:
                    m_HotbarToolIcon.sprite = m_PaintFillModeSprite;
                    break;
                case PaintTool.PaintMode.VertexBrush:
                    m_HotbarToolIcon.sprite = m_PaintDetailModeSprite;
                    break;
                case PaintTool.PaintMode.TextureBrush:
                    m_HotbarToolIcon.sprite = m_PaintTextureModeSprite;
                    break;
            }
        }
    }
}
