/*
 * Builds a row of buttons by cloning a hidden template, one button per number, each calling back
 * with its own number. Calling Init again destroys the previous buttons first, so the row always
 * matches the latest array.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// A button per number, each calling back with its number.
    /// </summary>
    public class DebugNumberList : MonoBehaviour
    {
        [SerializeField] private Button m_ButtonTemplate = null;

        private readonly List<Button> m_Buttons = new List<Button>();

        /// <summary>
        /// Makes one button per number; clicking one calls inOnClick with its number.
        /// </summary>
        public void Init(Action<int> inOnClick, int[] inNumbers)
        {
            for (int i = 0; i < m_Buttons.Count; ++i)
                Destroy(m_Buttons[i].gameObject);
            m_Buttons.Clear();

            // The template stays hidden and serves only as the source of the clones, which share
            // its parent.
            m_ButtonTemplate.gameObject.SetActive(false);
            // A null array just leaves the list empty.
            if (inNumbers == null)
                return;

            for (int i = 0; i < inNumbers.Length; ++i)
            {
                // Copied into a local so each click handler captures its own number instead of the
                // shared loop index.
                int number = inNumbers[i];
                Button button = Instantiate(m_ButtonTemplate, m_ButtonTemplate.transform.parent);
                button.gameObject.SetActive(true);
                // Searches inactive children too; a button without a label still works.
                TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
                if (label)
                    label.text = number.ToString();
                button.onClick.AddListener(() => inOnClick(number));
                m_Buttons.Add(button);
            }
        }
    }
}
