/*
 * Copies RenderFadePass's fade color onto a UI image while enabled and follows each onFade update;
 * on disable it clears the image and unsubscribes.
 */
using Lorbetor.Rendering;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class UIFade : MonoBehaviour {
        [SerializeField] private Image m_Image = null;

        private void OnEnable() {
            SetColor(RenderFadePass.currentColor);
            RenderFadePass.onFade += SetColor;
        }

        private void OnDisable() {
            SetColor(Color.clear);
            RenderFadePass.onFade -= SetColor;
        }

        /// <summary>
        /// The image object stays active only while alpha is above zero.
        /// </summary>
        private void SetColor(Color inColor) {
            m_Image.color = inColor;	
            if (inColor.a > 0 && !m_Image.gameObject.activeSelf) {
                m_Image.gameObject.SetActive(true);
                return;
            }
            if (inColor.a == 0 && m_Image.gameObject.activeSelf) {
                m_Image.gameObject.SetActive(false);
                return;
            }
        }
    }
}
