/*
 * Gives every listed UI particle the same runtime copy of the original material in Awake, so
 * material changes through one affect all of them but not the asset. An empty list does nothing.
 */
using Coffee.UIExtensions;
using UnityEngine;

namespace Lorbetor
{
    public class SharedMatUIParticle : MonoBehaviour
    {
        //serialized fields
        [SerializeField] private UIParticle[] m_UIParticleSystems;
        [SerializeField] private Material m_OriginalMaterial;

        private void Awake()
        {
            if (m_UIParticleSystems != null && m_UIParticleSystems.Length > 0)
            {
                Material dupedMat = new Material(m_OriginalMaterial);
  
                foreach (UIParticle particle in m_UIParticleSystems)
                {
                    particle.material = dupedMat;
                }
            }
        }

    }
}
