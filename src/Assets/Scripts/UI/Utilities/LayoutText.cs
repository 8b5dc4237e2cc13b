/*
 * Exposes a TextMeshPro text and its LayoutElement, so other code can set the text and its layout
 * sizing together.
 */
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class LayoutText : MonoBehaviour 
    {
       
        #region Inspector
        [SerializeField] private TextMeshProUGUI m_Text = null;
        [SerializeField] private LayoutElement m_LayoutElement = null;
        #endregion // Inspector

        public TextMeshProUGUI text => m_Text;
        public LayoutElement layoutElement => m_LayoutElement;
    }
}
