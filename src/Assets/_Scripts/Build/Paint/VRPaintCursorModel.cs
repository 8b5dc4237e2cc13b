/*
 * Shows the VR paint cursor for the active paint mode. Each mode has a cursor model and a material
 * renderer. ClearModels hides all of them plus the interaction point. SetModels clears first, then
 * turns on one pair and tints it from the PaintThemeManager, so the cursor previews what will be
 * applied.
 */
using UnityEngine;

namespace Lorbetor
{
    public class VRPaintCursorModel : MonoBehaviour
    {
        [SerializeField] private GameObject m_ThemeCursorModel = null;
        [SerializeField] private GameObject m_FillCursorModel = null;
        [SerializeField] private GameObject m_DetailCursorModel = null;
        
        [SerializeField] private Lorbetor.Materials.LorbetorMaterialRenderer m_ThemeRenderer = null;
        [SerializeField] private Lorbetor.Materials.LorbetorMaterialRenderer m_FillRenderer = null;
        [SerializeField] private Lorbetor.Materials.LorbetorMaterialRenderer m_DetailRenderer = null;
        
        [SerializeField] private GameObject m_PaintInteractionPoint = null;

        public void ClearModels()
        {
            m_PaintInteractionPoint.SetActive(false);
            
            m_ThemeCursorModel.SetActive(false);
            m_FillCursorModel.SetActive(false);
            m_DetailCursorModel.SetActive(false);
            
            m_ThemeRenderer.gameObject.SetActive(false);
            m_FillRenderer.gameObject.SetActive(false);
            m_DetailRenderer.gameObject.SetActive(false);
        }
        
        //Used for VR
        public void SetModels(PaintTool.PaintMode inPaintMode, PaintThemeManager inManager)
        {
            // Clearing first guarantees only one mode's model is visible. A mode not listed below
            // leaves everything hidden.
            ClearModels();
            switch (inPaintMode)
            {
                case PaintTool.PaintMode.ThemeRoller:
                    SetThemeRollerActive(inManager.ActivePaintToolRollerTheme);
                    break;
                
                case PaintTool.PaintMode.VertexFill:
                    SetFillBucketActive(inManager.activeVertexColor);
                    break;
                
                case PaintTool.PaintMode.VertexBrush:
                    SetDetailBrushActive(inManager.activeVertexColor);
                    break;
            }
        }
        
        private void SetThemeRollerActive(PaintTheme inPaintTheme)
        {
            m_ThemeCursorModel.SetActive(true);
            m_ThemeRenderer.gameObject.SetActive(true);
            
            // The roller preview takes the theme's whole definition rather than a single color.
            m_ThemeRenderer.lorbetorMaterial.currentDefinition = inPaintTheme.definition;
        }

        private void SetFillBucketActive(Color inColor)
        {
            m_FillCursorModel.SetActive(true);
            m_FillRenderer.gameObject.SetActive(true);
            // Every color slot of the fill preview is overwritten with the active vertex color,
            // then SyncChanges is called to apply the override.
            m_FillRenderer.lorbetorMaterial.OverrideAllColors(inColor);
            m_FillRenderer.lorbetorMaterial.SyncChanges();
        }

        private void SetDetailBrushActive(Color inColor)
        {
            m_DetailCursorModel.SetActive(true);
            m_DetailRenderer.gameObject.SetActive(true);
            // Same steps as the fill preview, applied to the detail brush renderer.
            m_DetailRenderer.lorbetorMaterial.OverrideAllColors(inColor);
            m_DetailRenderer.lorbetorMaterial.SyncChanges();
        }
    }
}
