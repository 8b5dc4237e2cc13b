/*
 * Shows one of four mutually exclusive pictures in a tutorial panel: a sprite, one key, a WASD
 * cluster or a pair of keys. Each case of SetImage first hides the holders it does not use, then
 * shows the needed ones and gives their labels hot key codes. Where a key goes depends on its
 * binding and name, as reported by the HotKeyManager singleton. Space goes to the space holder, a
 * key with a longer name to the modifier holder, and any other key to the plain holder.
 */
using Filament.Ui;
using TMPro;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor {
    public class TutorialImage : MonoBehaviour {
        [SerializeField] private Image m_SpriteImage = null;

        [SerializeField] private GameObject m_WASDHolder = null;
        [SerializeField] private HotKeyLabel[] m_WASDLabels = null;

        [SerializeField] private GameObject m_SingleKeyHolder = null;
        [SerializeField] private HotKeyLabel m_SingleKeyLabel = null;

        [SerializeField] private GameObject m_ModifierKeyHolder = null;
        [SerializeField] private HotKeyLabel m_ModifierKeyLabel = null;

        [SerializeField] private GameObject m_SpaceKeyHolder = null;
        [SerializeField] private HotKeyLabel m_SpaceKeyLabel = null;

        [SerializeField] private GameObject m_DoubleKeyHolder = null;
        [SerializeField] private HotKeyLabel m_DoubleKeyLabel1 = null;
        [SerializeField] private HotKeyLabel m_DoubleKeyLabel2 = null;

        public enum Layout {
            Sprite,
            SingleKey,
            WASD,
            DoubleKey
        }

        /// <summary>
        /// Every case hides the other holders before showing its own, so nothing from a previous
        /// layout stays visible.
        /// </summary>
        public void SetImage(Layout inLayout, Sprite inSprite, HotKeyCode[] inHotKeys) {
            switch (inLayout) {
                case Layout.Sprite: {
                    m_WASDHolder.SetActive(false);
                    m_SingleKeyHolder.gameObject.SetActive(false);
                    m_DoubleKeyHolder.gameObject.SetActive(false);
                    m_ModifierKeyHolder.gameObject.SetActive(false);
                    m_SpaceKeyHolder.gameObject.SetActive(false);
                    m_SpriteImage.gameObject.SetActive(true);
                    // Labels are left untouched; only the sprite is replaced.
                    m_SpriteImage.sprite = inSprite;
                    break;
                }
                case Layout.SingleKey: {
                    m_WASDHolder.SetActive(false);
                    m_SpriteImage.gameObject.SetActive(false);
                    m_SingleKeyHolder.gameObject.SetActive(false);
                    m_DoubleKeyHolder.gameObject.SetActive(false);
                    m_ModifierKeyHolder.gameObject.SetActive(false);
                    m_SpaceKeyHolder.gameObject.SetActive(false);
                    // A null or empty array falls back to the default HotKeyCode instead of
                    // throwing.
                    var hotKeyCode = inHotKeys == null || inHotKeys.Length == 0 ? default : inHotKeys[0];
                    var hotKeyProperty = Singleton<HotKeyManager>.I.GetProperty(hotKeyCode);
                    // A key bound to Space uses the space holder. A key whose name has more than
                    // one character uses the modifier holder. Anything else uses the plain holder,
                    // including a code with no property.
                    if (hotKeyProperty != null && hotKeyProperty.Value.key == KeyCode.Space) {
                        m_SpaceKeyHolder.gameObject.SetActive(true);
                        m_SpaceKeyLabel.hotKey = hotKeyCode;
                    } else if (hotKeyProperty != null && Singleton<HotKeyManager>.I.GetKeyName(hotKeyCode).Length > 1) {
                        m_ModifierKeyHolder.gameObject.SetActive(true);
                        m_ModifierKeyLabel.hotKey = hotKeyCode;
                    } else {
                        m_SingleKeyHolder.gameObject.SetActive(true);
                        m_SingleKeyLabel.hotKey = hotKeyCode;
                    }
                    break;
                }
                // Each key is routed on its own, so holders can mix: Space plus a one-character
                // key shows the space holder and the double holder with only its second label set.
                // Two long-named keys both go to the modifier holder, whose label keeps the second
                // code.
                case Layout.DoubleKey: {
                    m_WASDHolder.SetActive(false);
                    m_SpriteImage.gameObject.SetActive(false);
                    m_SingleKeyHolder.gameObject.SetActive(false);
                    m_DoubleKeyHolder.gameObject.SetActive(false);
                    m_ModifierKeyHolder.gameObject.SetActive(false);
                    m_SpaceKeyHolder.gameObject.SetActive(false);
                    var hotKeyCode1 = inHotKeys == null || inHotKeys.Length == 0 ? default : inHotKeys[0];
                    var hotKeyProperty1 = Singleton<HotKeyManager>.I.GetProperty(hotKeyCode1);
                    if (hotKeyProperty1 != null && hotKeyProperty1.Value.key == KeyCode.Space) {
                        m_SpaceKeyHolder.gameObject.SetActive(true);
                        m_SpaceKeyLabel.hotKey = hotKeyCode1;
                    } else if (hotKeyProperty1 != null && Singleton<HotKeyManager>.I.GetKeyName(hotKeyCode1).Length > 1) {
                        m_ModifierKeyHolder.gameObject.SetActive(true);
                        m_ModifierKeyLabel.hotKey = hotKeyCode1;
                    } else {
                        m_DoubleKeyHolder.gameObject.SetActive(true);
                        m_DoubleKeyLabel1.hotKey = hotKeyCode1;
                    }
                    // Fewer than two codes gives the default code for the second slot.
                    var hotKeyCode2 = inHotKeys == null || inHotKeys.Length < 2 ? default : inHotKeys[1];
                    var hotKeyProperty2 = Singleton<HotKeyManager>.I.GetProperty(hotKeyCode2);
                    if (hotKeyProperty2 != null && hotKeyProperty2.Value.key == KeyCode.Space) {
                        m_SpaceKeyHolder.gameObject.SetActive(true);
                        m_SpaceKeyLabel.hotKey = hotKeyCode2;
                    } else if (hotKeyProperty2 != null && Singleton<HotKeyManager>.I.GetKeyName(hotKeyCode2).Length > 1) {
                        m_ModifierKeyHolder.gameObject.SetActive(true);
                        m_ModifierKeyLabel.hotKey = hotKeyCode2;
                    } else {
                        m_DoubleKeyHolder.gameObject.SetActive(true);
                        m_DoubleKeyLabel2.hotKey = hotKeyCode2;
                    }
                    break;
                }
                case Layout.WASD: {
                    m_SingleKeyHolder.gameObject.SetActive(false);
                    m_DoubleKeyHolder.gameObject.SetActive(false);
                    m_ModifierKeyHolder.gameObject.SetActive(false);
                    m_SpaceKeyHolder.gameObject.SetActive(false);
                    m_SpriteImage.gameObject.SetActive(false);
                    m_WASDHolder.SetActive(true);
                    // With fewer than four codes a warning is logged and the labels keep their old
                    // codes, though the WASD holder is still shown; codes past the fourth are
                    // ignored.
                    if (inHotKeys.Length >= 4) {
                        for (int i = 0; i < 4; i++) {
                            m_WASDLabels[i].hotKey = inHotKeys[i];
                        }
                    } else {
                        Debug.LogWarning("[TutorialImage] Insufficient hot key codes for WASD layout.");
                    }
                    break;
                }
                default: {
                    Debug.LogWarning("[TutorialImage] Invalid layout.");
                    break;
                }
            }
        }
    }
}
