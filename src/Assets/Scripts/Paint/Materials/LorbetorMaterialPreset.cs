/*
 * Holds one material definition as an asset. Its definition getter never returns null: a missing
 * definition is replaced by a new default one on first read.
 */
using UnityEngine;

namespace Lorbetor.Materials
{
    /// <summary>
    /// A material definition kept as an asset: the paint a part has when nothing is painted over it.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor Materials/Material Preset", fileName = "LorbetorMaterialPreset", order = 0)]
    public class LorbetorMaterialPreset : ScriptableObject
    {
        /// <summary>
        /// The field starts with a new definition, but a serialized asset can still leave it null.
        /// The getter below covers that case.
        /// </summary>
        [SerializeField] private LorbetorMaterialDefinition m_Definition = new LorbetorMaterialDefinition();

        public LorbetorMaterialDefinition definition
        {
            get
            {
                if (m_Definition == null)
                    m_Definition = new LorbetorMaterialDefinition();
                return m_Definition;
            }
        }
    }
}
