/*
 * Property toggle with an extra button that inverts every bound boolean property in one go.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class FlipPropertyToggle : PropertyToggle
    {
        [SerializeField] private Button m_FlipButton = null;

        protected override void Awake()
        {
            base.Awake();
            
            if (m_FlipButton != null)
            {
                m_FlipButton.onClick.AddListener(OnFlipButton);
            }
        }

        private void OnFlipButton()
        {
            // All inversions happen between BeginEdit and EndEdit, so they are grouped as a single
            // edit of this control.
            BeginEdit();
            // With no bound properties, the edit still begins and ends but nothing changes.
            if (properties != null)
            {
                var all = properties.all;
                for(int i = 0; i < all.Count; i++)
                {
                    all[i].Value = !all[i].Value;
                }
            }
            EndEdit();
        }
    }
}
