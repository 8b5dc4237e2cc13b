/*
 * Hand-mounted eyedropper panel. Open and Close only toggle its GameObject. The preview image and
 * debug text are exposed read-only so a session can tint the preview.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class VREyedropperHandUI : MonoBehaviour
    {
        [SerializeField] private Image m_ColorPreviewImage = null;
        [SerializeField] private TextMeshProUGUI m_DebugText = null;

        public Image ColorPreviewImage { get { return m_ColorPreviewImage; } }
        public TextMeshProUGUI DebugText { get { return m_DebugText; } }
        
        public void Open()
        {
            gameObject.SetActive(true);
        }
        
        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
