/*
 * Draws a Lorbetor material on a fixed list of renderers through one shared property block. It
 * fills one color per slot and the pattern texture. The material comes from the preset when first
 * read, or from the setter. The renderer listens to the material's onSync event and redraws on
 * every sync, and unhooks when the material is swapped or the component is destroyed.
 * SetOverridePattern swaps the renderers' shared materials for a single pattern material. It keeps
 * the materials they had at the first call so it can put them back later.
 */
using UnityEngine;

namespace Lorbetor.Materials
{
    /// <summary>
    /// Draws a Lorbetor material on renderers: each color slot and the pattern are set on the renderers' property blocks.
    /// Starts from its preset; a pattern material may be drawn instead of the material (the ghost of a placed robot).
    /// </summary>
    public class LorbetorMaterialRenderer : MonoBehaviour
    {
        /// <summary>
        /// Shader property of the color of a slot.
        /// </summary>
        static public string ColorProperty(int inSlotIdx)
        {
            // Slot numbers are appended as they are, so slot 0 gives "_Color0" and slot 9 gives
            // "_Color9".
            return "_Color" + inSlotIdx.ToString();
        }

        public const string PatternProperty = "_PatternTex";

        [SerializeField] private LorbetorMaterialPreset m_Preset = null;
        [SerializeField] private Renderer[] m_Renderers = new Renderer[0];

        /// <summary>
        /// Created lazily by the lorbetorMaterial getter; this component subscribes to its onSync
        /// for as long as it holds it.
        /// </summary>
        private LorbetorMaterial m_Material;
        private Material m_OverridePattern;
        /// <summary>
        /// One entry per renderer, captured on the first SetOverridePattern call only. An entry is
        /// null where the renderer slot was empty.
        /// </summary>
        private Material[][] m_OriginalMaterials;
        /// <summary>
        /// One block is reused for every renderer and every Apply, so nothing is allocated per
        /// redraw.
        /// </summary>
        private MaterialPropertyBlock m_Block;

        /// <summary>
        /// The preset the renderer starts from.
        /// </summary>
        public LorbetorMaterialPreset Preset
        {
            get { return m_Preset; }
        }

        /// <summary>
        /// The renderers drawn.
        /// </summary>
        public Renderer[] renderers
        {
            get { return m_Renderers; }
        }

        /// <summary>
        /// The material drawn; made from the preset when first asked for.
        /// </summary>
        public LorbetorMaterial lorbetorMaterial
        {
            get
            {
                // With no preset the material gets a null definition; what that draws is up to
                // LorbetorMaterial.
                if (m_Material == null)
                    SetMaterial(new LorbetorMaterial(m_Preset != null ? m_Preset.definition : null));
                return m_Material;
            }
            set
            {
                SetMaterial(value);
            }
        }

        private void SetMaterial(LorbetorMaterial inMaterial)
        {
            // Setting the same material again returns early, so the handler is not added twice and
            // no redraw happens.
            if (m_Material == inMaterial)
                return;
            // Unhooking the old material stops its later syncs from redrawing this renderer.
            if (m_Material != null)
                m_Material.onSync -= OnMaterialSync;
            m_Material = inMaterial;
            if (m_Material != null)
                m_Material.onSync += OnMaterialSync;
            Apply();
        }

        /// <summary>
        /// Back to the preset's paint, with nothing painted over it.
        /// </summary>
        public void ResetToPreset()
        {
            // Reading through the property creates the material from the preset if none exists
            // yet.
            LorbetorMaterial material = lorbetorMaterial;
            // Overrides and the pattern are cleared and the definition is reset before a single
            // SyncChanges, so the changes go out together.
            material.ClearAllColorOverrides();
            material.patternOverrideId = string.Empty;
            material.currentDefinition = m_Preset != null ? m_Preset.definition : null;
            material.SyncChanges();
        }

        /// <summary>
        /// Draws the renderers with the given material instead (none: back to their own).
        /// </summary>
        public void SetOverridePattern(Material inPattern)
        {
            // Captured once, so later calls restore the materials from before the first override,
            // not the override in place.
            if (m_OriginalMaterials == null)
            {
                m_OriginalMaterials = new Material[m_Renderers.Length][];
                for (int i = 0; i < m_Renderers.Length; ++i)
                    m_OriginalMaterials[i] = m_Renderers[i] ? m_Renderers[i].sharedMaterials : null;
            }

            m_OverridePattern = inPattern;
            for (int i = 0; i < m_Renderers.Length; ++i)
            {
                Renderer renderer = m_Renderers[i];
                if (!renderer)
                    continue;

                if (inPattern != null)
                {
                    // Every submaterial slot gets the pattern, and at least one slot exists even
                    // if the renderer had none. For example, 3 submaterials give an array of 3
                    // pattern entries.
                    Material[] materials = new Material[Mathf.Max(1, renderer.sharedMaterials.Length)];
                    for (int m = 0; m < materials.Length; ++m)
                        materials[m] = inPattern;
                    renderer.sharedMaterials = materials;
                }
                else if (m_OriginalMaterials[i] != null)
                {
                    renderer.sharedMaterials = m_OriginalMaterials[i];
                }
            }
            // The property block is set again after the materials change so colors and pattern
            // stay on the new materials.
            Apply();
        }

        private void OnMaterialSync(LorbetorMaterial inMaterial)
        {
            Apply();
        }

        /// <summary>
        /// Sets the colors and the pattern on every renderer.
        /// </summary>
        private void Apply()
        {
            // Nothing is drawn until a material exists, which happens at the first read of
            // lorbetorMaterial or the first set.
            if (m_Material == null || m_Renderers == null)
                return;

            if (m_Block == null)
                m_Block = new MaterialPropertyBlock();

            // Clearing first drops the pattern texture of an earlier Apply when the current
            // pattern has none.
            m_Block.Clear();
            for (int slot = 0; slot < LorbetorMaterialDefinition.SlotCount; ++slot)
                m_Block.SetColor(ColorProperty(slot), m_Material.GetColor(slot));

            Material pattern = m_Material.currentPattern;
            // A pattern without a main texture adds nothing, so the shader keeps its own texture.
            if (pattern != null && pattern.mainTexture != null)
                m_Block.SetTexture(PatternProperty, pattern.mainTexture);

            for (int i = 0; i < m_Renderers.Length; ++i)
            {
                if (m_Renderers[i])
                    m_Renderers[i].SetPropertyBlock(m_Block);
            }
        }

        /// <summary>
        /// Removes the handler so the material, which may outlive this component, no longer calls
        /// into it.
        /// </summary>
        private void OnDestroy()
        {
            if (m_Material != null)
                m_Material.onSync -= OnMaterialSync;
        }
    }
}
