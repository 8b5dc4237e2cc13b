/*
 * Applies the default material of a transmitter ID's preset to a part renderer, immediately if the
 * component is active and otherwise when it is next enabled.
 */
using BeauRoutine;
using BeauUtil;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor {
    public class TransmitterColorizer : MonoBehaviour {
        [SerializeField] private LorbetorMaterialRenderer m_PartMaterial = null;

        private LorbetorMaterial m_Material;

        public void SetID(TransmitterID inID) {
            TransmitterMetadata meta = Singleton<RobotManager>.I.transmitterManager.resources.GetTransmitterMetadata(inID);
            // Null when the metadata has no preset.
            m_Material = meta.preset?.definition.defaultMaterial;

            if (isActiveAndEnabled) {
                m_PartMaterial.lorbetorMaterial = m_Material;
            }
        }

        private void OnEnable() {
            // Applied through Routine.StartCall, and only when a material is set, so a null never
            // overwrites the renderer's material here.
            Routine.StartCall(() => {
                if (m_Material != null) {
                    m_PartMaterial.lorbetorMaterial = m_Material;
                }
            });
        }
    }
}
