/*
 * Extends HotKeyLabel to also pick a key-cap background: a name of exactly one character shows the
 * single-key image, and any longer or empty name shows the wide one.
 */
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class HotKeyLabelWithImage : HotKeyLabel
    {
        [SerializeField] private Image m_singleKeyImage = null;
        [SerializeField] private Image m_wideKeyImage = null;

        protected override void OnHotKeyChanged(HotKey inHotKey)
        {
            var name = HotKeyManager.keyCodeNames.GetName(inHotKey);
            text = name;

            m_singleKeyImage.gameObject.SetActive(name.Length == 1);
            m_wideKeyImage.gameObject.SetActive(!(name.Length == 1));
        }
    }
}
