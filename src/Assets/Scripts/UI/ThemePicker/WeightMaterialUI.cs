/*
 * Manages the weight material panel: three built-in material items (light, medium, heavy), an
 * options panel for the active item, and a button that selects every part using that material.
 * Awake fills the built-in items from the paint theme manager, connects their toggles to the
 * options panel and makes medium the active item. SelectPartsWithMaterial switches the desktop
 * tool if needed and replaces the part selection with all parts whose weight material matches the
 * active item's Guid.
 */
using BeauPools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lorbetor.Materials;

namespace Lorbetor
{
    public class WeightMaterialUI : MonoBehaviour
    {
        [Header("Material Management")]
        [SerializeField] private Button m_NewMaterialButton;
        [SerializeField] private WeightMaterialItem m_LightMaterial;
        [SerializeField] private WeightMaterialItem m_MediumMaterial;
        [SerializeField] private WeightMaterialItem m_HeavyMaterial;
        [SerializeField] private RawImage m_PatternPreviewImage;
        [SerializeField] private TMP_InputField m_MassMultiplierText;
        [SerializeField] private Button m_ApplyToSelectionButton;
        [SerializeField] private Button m_DeleteMaterialButton;
        [SerializeField] private Button m_SelectPartsWithMaterialButton;
        
        [SerializeField] private WeightMaterialItem m_FirstCustomItem;
        
        private WeightMaterialItem m_ActiveMaterialItem;
        
        private PaintThemeManager m_PaintThemeManager;

        #region Unity Events

        private void Awake()
        {
            m_PaintThemeManager = RobotManager.I.paintThemeManager;
            
            // Each handler reacts only to a toggle turning on; turning off leaves the active item
            // and panel unchanged.
            m_LightMaterial.OnToggleValueChanged += ((bool isOn, WeightMaterialItem matItem) => {
                if (isOn) {
                    ShowMaterialOptionsPanel(matItem);
                }
            });
            m_MediumMaterial.OnToggleValueChanged += ((bool isOn, WeightMaterialItem matItem) => {
                if (isOn) {
                    ShowMaterialOptionsPanel(matItem);
                }
            });
            m_HeavyMaterial.OnToggleValueChanged += ((bool isOn, WeightMaterialItem matItem) => {
                if (isOn) {
                    ShowMaterialOptionsPanel(matItem);
                }
            });
            
            // Unknown Guids resolve to the manager's default material, so each item always gets
            // content.
            m_LightMaterial.SetContent(m_PaintThemeManager.GetWeightMaterialOrDefaultMaterial(PaintThemeManager.lightMaterialGuid));
            m_MediumMaterial.SetContent(m_PaintThemeManager.GetWeightMaterialOrDefaultMaterial(PaintThemeManager.mediumMaterialGuid));
            m_HeavyMaterial.SetContent(m_PaintThemeManager.GetWeightMaterialOrDefaultMaterial(PaintThemeManager.heavyMaterialGuid));
            
            m_SelectPartsWithMaterialButton.onClick.AddListener(SelectPartsWithMaterial);

            // Medium becomes the default. The explicit ShowMaterialOptionsPanel call fills the
            // panel even if the toggle notification never reaches the handler above.
            if (m_ActiveMaterialItem == null)
            {
                m_ActiveMaterialItem = m_MediumMaterial;
                m_MediumMaterial.SelectAndNotify();
                ShowMaterialOptionsPanel(m_MediumMaterial);
            }
            
            m_FirstCustomItem.gameObject.SetActive(false);
        }

        private void ShowMaterialOptionsPanel(WeightMaterialItem inWMItem)
        {
            m_ActiveMaterialItem = inWMItem;
            // Looks the material up again by Guid, so the panel shows the manager's current data
            // rather than anything cached in the item.
            UpdateOptionsPanel(m_PaintThemeManager.GetWeightMaterialOrDefaultMaterial(inWMItem.WeightMaterialId));
        }

        void UpdateOptionsPanel(WeightMaterial showWM)
        {
            var builtIn = showWM.IsBuiltIn;
            
            // Built-in materials cannot be deleted, so their delete button is hidden.
            m_DeleteMaterialButton.gameObject.SetActive(!showWM.IsBuiltIn);

            m_PatternPreviewImage.texture = MaterialDatabase.GetPattern(showWM.PatternId).mainTexture;
            
            // "N1" gives one decimal place with group separators in the current culture, for
            // example 1.25 shows as "1.3" and 1500 shows as "1,500.0" in an English culture.
            m_MassMultiplierText.text = showWM.MassMultiplier.ToString("N1");
        }
        #endregion // Unity Events

        void EnsureSelectTool()
        {
            // Only on desktop: if the current tool is not a SelectTool, the Grab tool type is set.
            if (Platform.mode == PlatformMode.Desktop && !(PlayerManager.desktopPlayer.tool is SelectTool))
            {
                PlayerManager.desktopPlayer.SetToolByType(DesktopTool.ToolType.Grab);
            }
        }

        void SelectPartsWithMaterial()
        {
            //In order to run this, we need to make sure the Selection Tool is available, and set active
            EnsureSelectTool();
            
            // Uses the active item's Guid as it is when the button is pressed.
            var currentGuid = m_ActiveMaterialItem.WeightMaterialId;
            
            // The pooled list is released when the using block ends.
            using (var findList = PooledList<Part>.Create())
            {
                RobotManager.I.FindParts((p) =>
                {
                    return p.weightMaterialId.Equals( currentGuid );
                }, findList, true);
                
                // Clearing first makes the selection hold exactly the matching parts, with none
                // left over from before.
                RobotManager.I.partSelection.Clear();
                RobotManager.I.partSelection.Add(findList);
            }
        }
    }
}
