/*
 * A debug counter: the minus and plus buttons step the held number by one, show it and report it
 * through OnChange, while SetValue lets the owner show a number without that report.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// A number with minus and plus buttons.
    /// </summary>
    public class DebugCounterButtons : MonoBehaviour
    {
        /// <summary>
        /// A non-generic subclass so that Unity can serialize the event and show it in the
        /// Inspector.
        /// </summary>
        [Serializable] public class ChangeEvent : UnityEvent<int> { }

        [SerializeField] private Button m_MinusButton = null;
        [SerializeField] private Button m_PlusButton = null;
        [SerializeField] private TMP_Text m_ValueText = null;
        [SerializeField] private ChangeEvent m_OnChange = new ChangeEvent();

        /// <summary>
        /// Zero until SetValue is called; the text is not updated before then.
        /// </summary>
        private int m_Value;

        /// <summary>
        /// Called with the new number when a button changes it.
        /// </summary>
        public ChangeEvent OnChange { get { return m_OnChange; } }

        private void Awake()
        {
            m_MinusButton.onClick.AddListener(() => Change(-1));
            m_PlusButton.onClick.AddListener(() => Change(1));
        }

        /// <summary>
        /// Shows the number, without calling OnChange.
        /// </summary>
        public void SetValue(int inValue)
        {
            m_Value = inValue;
            m_ValueText.text = inValue.ToString();
        }

        private void Change(int inDelta)
        {
            // There are no bounds: minus from 0 gives -1, and the value can keep going negative.
            SetValue(m_Value + inDelta);
            // Invoked after the text is updated, so listeners see the new number already on
            // screen.
            m_OnChange.Invoke(m_Value);
        }
    }
}
