/*
 * Draws one pattern texture as a selectable list entry. Init, which only runs once, connects the
 * toggle and the optional delete button to the OnToggleValueChanged and OnTrashClicked callbacks,
 * passing this item along. SetContent records the pattern id and shows the pattern texture and
 * optional name. Selection can be set with notification (SelectAndNotify) or silently
 * (SetIsOnWithoutNotify).
 */
using System;
using Lorbetor.Materials;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ThemeTextureItem : MonoBehaviour
    {
        [ReadOnly][SerializeField] 
        private Toggle                  m_Toggle        = null;
        [SerializeField]
        private RawImage                m_PatternImage  = null;
        
        [Header("Optional Fields")]
        [SerializeField]
        private TextMeshProUGUI         m_NameText      = null;
        [SerializeField]
        private Button                  m_DeleteTextureButton  = null;

        public Action<bool, ThemeTextureItem>     OnToggleValueChanged;
        public Action<ThemeTextureItem>           OnTrashClicked;

        private string m_PatternId;
        private bool m_IsInitialized = false;
        public string PatternId
        {
            get { return m_PatternId; }
        }

        #region Unity Events

        void Awake() {
            Init();
        }

        #endregion // Unity Events      
        
        /// <summary>
        /// Can be called from Awake and by the owning list; the flag keeps a second call from
        /// adding duplicate listeners or resetting the toggle again.
        /// </summary>
        public void Init()
        {
            if (m_IsInitialized)
            {
                return;
            }

            m_IsInitialized = true;

            if (m_Toggle != null)
            {
                // Turns the toggle off before the listener is attached, so this reset raises no
                // callback.
                m_Toggle.isOn = false;
                //Toggle Descriptor
                m_Toggle.onValueChanged.AddListener((isOn) =>
                {
                    OnToggleValueChanged?.Invoke(isOn, this);
                });
            }
            
            if (m_DeleteTextureButton != null)
            {
                m_DeleteTextureButton.onClick.AddListener(() =>
                {
                    OnTrashClicked?.Invoke(this);
                });
            }
        }

        public void SetContent(ThemeTextureData inTexData)
        {
            // PatternId keeps its last value until SetContent is called; it is the key pickers use
            // to find the selected item.
            m_PatternId = inTexData.PatternID;
            
            //NAME
            if (m_NameText != null)
            {
                m_NameText.text = inTexData.DisplayName;
            }

            m_PatternImage.texture = MaterialDatabase.GetPattern(inTexData.PatternID).mainTexture;
        }

        /// <summary>
        /// A Toggle only notifies when its value changes, so an item that is already on is switched
        /// off and back on to make sure listeners see a true event.
        /// </summary>
        public void SelectAndNotify() {
            if (m_Toggle.isOn) {
                m_Toggle.isOn = false;
            }
            m_Toggle.isOn = true;
        }

        public void SetIsOnWithoutNotify(bool isOn)
        {
            m_Toggle.SetIsOnWithoutNotify(isOn);
        }
        
        /// <summary>
        /// Assigns rather than adds, replacing any callback set before.
        /// </summary>
        public void SetToggleCallback(Action<bool, ThemeTextureItem> inOnToggleValueChanged) {
            OnToggleValueChanged = inOnToggleValueChanged;
        }
    }
}
