/*
 * Holds the label text and two tinted graphics of one inventory tag. InventoryTagList writes the
 * title and both colors through these read-only accessors, which return the references assigned in
 * the Inspector.
 */
using TMPro;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class InventoryTagItem : MonoBehaviour
    {
        #region Inspector

        [SerializeField]
        private TMP_Text m_Text;

        [SerializeField]
        private Graphic m_PrimaryGraphic;

        [SerializeField]
        private Graphic m_SecondaryGraphic;

        #endregion

        public TMP_Text text
        {
            get { return m_Text; }
        }

        public Graphic primaryGraphic
        {
            get { return m_PrimaryGraphic; }
        }

        public Graphic secondaryGraphic
        {
            get { return m_SecondaryGraphic; }
        }
    }
}
