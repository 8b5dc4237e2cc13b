/*
 * Draws one weight material as a selectable list entry with a pattern preview and optional name.
 * Init, which only runs once, connects the toggle and the optional delete button to the
 * OnToggleValueChanged and OnTrashClicked callbacks, passing this item along. SetContent stores
 * the material's Guid, which owners then use to look the material up in the paint theme manager.
 */
using System;
using Lorbetor.Materials;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class WeightMaterialItem : MonoBehaviour
    {
        [ReadOnly][SerializeField] 
        private Toggle                  m_Toggle        = null;
        [SerializeField] 
        private RawImage                m_PatternImage  = null;
        
        [Header("Optional Fields")]
        [SerializeField]
        private TextMeshProUGUI         m_NameText      = null;
        [SerializeField]
        private TextMeshProUGUI         m_MassMultiplierText  = null;

        [SerializeField] 
        private Button                  m_DeleteMaterialButton  = null;

        public Action<bool, WeightMaterialItem>     OnToggleValueChanged;
        public Action<WeightMaterialItem>           OnTrashClicked;

        /// <summary>
        /// Stays Guid.Empty until SetContent runs.
        /// </summary>
        private Guid m_WeightMaterialGuid;
        public Guid WeightMaterialId
        {
            get { return m_WeightMaterialGuid; }
        }
        
        private bool m_IsInitialized = false;

        #region Unity Events

        void Awake() {
            Init();
        }

        #endregion // Unity Events
        
        /// <summary>
        /// The flag keeps repeated calls from adding duplicate listeners; the toggle is reset to
        /// off before its listener is attached, so that reset raises no callback.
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
                m_Toggle.isOn = false;
                //Toggle Descriptor
                m_Toggle.onValueChanged.AddListener((isOn) =>
                {
                    OnToggleValueChanged?.Invoke(isOn, this);
                });
            }
            
            if (m_DeleteMaterialButton != null)
            {
                m_DeleteMaterialButton.onClick.AddListener(() =>
                {
                    OnTrashClicked?.Invoke(this);
                });
            }
        }

        /// <summary>
        /// The preview texture comes from the material's PatternId through MaterialDatabase.
        /// </summary>
        public void SetContent(WeightMaterial inWeightMaterial)
        {
            //NAME
            if (m_NameText != null)
            {
                m_NameText.text = inWeightMaterial.weightMaterialName;
            }

            m_WeightMaterialGuid = inWeightMaterial.weightMaterialGuid;
            m_PatternImage.texture = MaterialDatabase.GetPattern(inWeightMaterial.PatternId).mainTexture;
        }

        /// <summary>
        /// An item that is already on is switched off and back on, because Toggle only raises
        /// onValueChanged when the value changes.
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
        /// Assignment replaces any handlers added with +=, for example those WeightMaterialUI adds
        /// in Awake.
        /// </summary>
        public void SetToggleCallback(Action<bool, WeightMaterialItem> inOnToggleValueChanged) {
            OnToggleValueChanged = inOnToggleValueChanged;
        }
    }
}
