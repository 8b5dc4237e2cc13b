/*
 * Blocks blacklisted characters while the user types. Awake copies the CharList into a set and
 * hooks ValidateChar into either the KeyboardInputField or the TMP_InputField, as
 * m_UseKeyboardInput selects.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class InputFieldFilter : MonoBehaviour
    {
        [SerializeField] private CharList m_BlackList = null;
        [SerializeField] private bool m_UseKeyboardInput = false;

        [SerializeField, HideIfField("m_UseKeyboardInput")] private TMP_InputField m_InputField = null;
        [SerializeField, ShowIfField("m_UseKeyboardInput")] private KeyboardInputField m_KeyboardInputField = null;

        /// <summary>
        /// A set gives a constant-time lookup for each typed character.
        /// </summary>
        private HashSet<char> m_DisallowedChars = new HashSet<char>();

        private void Awake()
        {
            using (var charList = PooledList<char>.Create())
            {
                m_BlackList.GetList(charList);
                for(int i = 0; i < charList.Count; ++i)
                {
                    m_DisallowedChars.Add(charList[i]);
                }
            }

            if(m_UseKeyboardInput)
            {
                m_KeyboardInputField.onValidateInput += ValidateChar;
            }
            else
            {
                m_InputField.onValidateInput += ValidateChar;
            }
        }

        /// <summary>
        /// Runs once per typed character. Returning '\0' makes the input field drop a blacklisted
        /// character, and any other character passes through unchanged.
        /// </summary>
        private char ValidateChar(string a, int _, char addedChar)
        {
            if(m_DisallowedChars.Contains(addedChar))
            {
                return '\0';
            }
            return addedChar;
        }
    }
}
