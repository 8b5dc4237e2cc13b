/*
 * Drives a radial fill on the sprite's material by writing 1 minus fill to its _Cutoff float, so a
 * fill of 0.25 sets a cutoff of 0.75.
 */
using UnityEngine;

namespace Lorbetor {
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteRadialFill : MonoBehaviour {
        [SerializeField, HideInInspector] private SpriteRenderer m_Renderer = null;

        private float m_Fill;
        public float fill {
            set {
                m_Fill = value;
                (m_Renderer).material.SetFloat("_Cutoff", 1 - (m_Fill));
            }
        }

        private void OnValidate() {
            m_Renderer = GetComponent<SpriteRenderer>();
        }
    }
}
