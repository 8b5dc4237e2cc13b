/*
 * Wraps an action row with an input code picker and an add button, and keeps them in step with a
 * TransmitterActionHandle. SetActionHandle rebinds the picker and the action's input code
 * subscription only when the handle's transmitter, input code or action differ. It refreshes the
 * add button and the row on every call, because the handle's state can change while those fields
 * stay the same. Add clicks and input code changes are passed up as events carrying the slot.
 * Picker edit events only refresh the button's instruction text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterActionItemSlot : MonoBehaviour
    {
        [SerializeField] private InputCodePropertyControl m_InputPicker = null;
        [SerializeField] private TransmitterActionItem m_Item = null;
        [SerializeField] private Button m_AddButton = null;
        [SerializeField] private TMP_Text m_AddButtonText = null;
        [SerializeField] private Color m_InstructionTextColor = Color.white;
        /// <summary>
        /// This starts clear so that UpdateAddButtonText can capture the text's designed color the
        /// first time it runs.
        /// </summary>
        private Color m_AddTextColor = Color.clear;
        [SerializeField] private I2.Loc.LocalizedString m_AddString = null;
        [SerializeField] private I2.Loc.LocalizedString m_InputString = null;
        [SerializeField] private I2.Loc.LocalizedString m_OutputString = null;

        private TransmitterActionHandle m_Handle;

        // Properties

        public InputCodePropertyControl inputPicker { get { return m_InputPicker; } }
        public TransmitterActionItem item { get { return m_Item; } }
        public TransmitterActionHandle actionHandle { get { return m_Handle; } }

        // Events

        public event Action<TransmitterActionItemSlot> onAddButtonClicked;
        public event Action<TransmitterActionItemSlot> onInputCodeChanged;

        // Lifecycle

        private void Awake()
        {
            m_AddButton.onClick.AddListener(OnAddButtonClicked);
            m_InputPicker.onBeginEdit.AddListener(OnBeginInputEdit);
            m_InputPicker.onEdited.AddListener(OnInputEdited);
            m_InputPicker.onCancelEdit.AddListener(OnCancelInputEdit);
        }

        // Methods

        public void SetActionHandle(TransmitterActionHandle inHandle)
        {
            if (m_Handle.transmitter != inHandle.transmitter ||
                m_Handle.inputCode != inHandle.inputCode ||
                m_Handle.action != inHandle.action)
            {
                if (m_Handle.action != null)
                {
                    m_Handle.action.inputCode.OnValueChanged -= OnInputCodeChanged;
                }

                m_Handle = inHandle;

                if (m_Handle.action != null)
                {
                    m_Handle.action.inputCode.OnValueChanged += OnInputCodeChanged;
                }

                InputCodeProperty inputProperty = null;
                // With no metadata the picker stays hidden. With metadata, it gets a standalone
                // property for a bare nonzero input code, or the action's own property; otherwise
                // it gets none and is hidden.
                if (m_Handle.inputCodeMetadata != null)
                {
                    m_Handle.inputCodeMetadata.ConfigureControl(m_InputPicker);
                    if (m_Handle.inputCode != 0 && m_Handle.action == null)
                    {
                        inputProperty = new InputCodeProperty(m_Handle.inputCode);
                    }
                    else if (m_Handle.action != null)
                    {
                        inputProperty = m_Handle.action.inputCode;
                    }
                }

                m_InputPicker.SetProperty(inputProperty);
                m_InputPicker.gameObject.SetActive(inputProperty != null);
            }

            TransmitterActionHandle.State state = inHandle.state;

            // The button is visible unless the action is added, and clickable only when the slot
            // is empty. While adding, it stays visible but inert so it can show instruction text.
            m_AddButton.gameObject.SetActive(state != TransmitterActionHandle.State.Added);
            m_AddButton.interactable = (state == TransmitterActionHandle.State.Empty);

            m_Item.SetAction(m_Handle.action, state == TransmitterActionHandle.State.Added);

            UpdateAddButtonText();
        }

        private void OnBeginInputEdit(PropertyControl<Int32> inControl)
        {
            UpdateAddButtonText();
        }

        private void OnInputEdited(PropertyControl<Int32> inControl, System.Collections.Generic.IReadOnlyList<Int32> inOldValues)
        {
            UpdateAddButtonText();
        }

        private void OnCancelInputEdit(PropertyControl<Int32> inControl)
        {
            // Cancelling the picker while adding with no input code drops the pending action,
            // which returns the slot to Empty.
            if (m_Handle.state == TransmitterActionHandle.State.Adding && m_Handle.inputCode == 0)
            {
                TransmitterActionHandle newHandle = m_Handle;
                newHandle.action = null;
                SetActionHandle(newHandle);
            }
            UpdateAddButtonText();
        }

        private void UpdateAddButtonText()
        {
            if (m_AddTextColor.a == 0)
            {
                m_AddTextColor = m_AddButtonText.color;
            }

            if (m_Handle.state == TransmitterActionHandle.State.Adding)
            {
                // While adding, the text asks for an input while the picker is editing and for an
                // output otherwise, shown in the instruction color.
                m_AddButtonText.text = m_InputPicker.isEditing ? m_InputString : m_OutputString;
                m_AddButtonText.color = m_InstructionTextColor;
            }
            else
            {
                m_AddButtonText.text = m_AddString;
                m_AddButtonText.color = m_AddTextColor;
            }
        }

        private void OnInputCodeChanged(Int32 inInputCode)
        {
            if (m_Handle.transmitter != null)
            {
                // The action's new input code is mirrored into the stored handle so that later
                // comparisons in SetActionHandle see it.
                m_Handle.inputCode = inInputCode;
                if (onInputCodeChanged != null)
                {
                    onInputCodeChanged(this);
                }
            }
        }

        private void OnAddButtonClicked()
        {
            if (onAddButtonClicked != null)
            {
                onAddButtonClicked(this);
            }
        }
    }
}
