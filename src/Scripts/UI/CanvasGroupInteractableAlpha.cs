/*
 * Keeps a CanvasGroup's alpha tied to its interactable flag: alpha is 1 when interactable and
 * m_DisabledAlpha (default 0.5) when not. OnEnable applies the same rule again.
 */
using UnityEngine;

namespace Lorbetor {
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupInteractableAlpha : MonoBehaviour {

        [SerializeField, HideInInspector] private CanvasGroup m_CanvasGroup;
        [SerializeField] private float m_DisabledAlpha = 0.5f;

        /// <summary>
        /// Reset runs only when the component is added or reset in the editor. Because the field is
        /// hidden, this is the only place it gets set.
        /// </summary>
        private void Reset()
        {
            m_CanvasGroup = GetComponent<CanvasGroup>();
        }

        public bool interactable {
            get { return m_CanvasGroup.interactable; }
            set { 
                // Alpha is written only when the flag actually changes. An alpha set elsewhere
                // stays until the next change or the next enable.
                if (m_CanvasGroup.interactable != value) {
                    m_CanvasGroup.interactable = value;
                    m_CanvasGroup.alpha = (value ? 1 : m_DisabledAlpha);
                }
            }
        }

        private void OnEnable()
        {
            m_CanvasGroup.alpha = (m_CanvasGroup.interactable ? 1 : m_DisabledAlpha);
        }
    }
}
