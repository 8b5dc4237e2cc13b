/*
 * Keeps one keyboard instance per mode. GetKeyboard returns the cached instance for a mode. If
 * there is none, it finds the prefab entry for that mode, prefers the keyboard whose language
 * matches the system language, instantiates it and caches it. RemoveKeyboard must be called when a
 * keyboard goes away, so the cache never hands back a destroyed instance and activeKeyboard is
 * cleared as well.
 */
using BeauUtil;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    [ResourcePrefab("Singletons/KeyboardManager")]
    public class KeyboardManager : BeauUtil.Singleton<KeyboardManager>
    {
        private List<Keyboard> m_Keyboards = new List<Keyboard>();

        [System.Serializable]
        public struct KeyboardPrefabsMap
        {
            public Keyboard.Mode mode;
            public Keyboard[] keyboards;
        }

        [SerializeField]
        private KeyboardPrefabsMap[] m_KeyboardPrefabs;

        [System.NonSerialized]
        internal Keyboard activeKeyboard;

        public Keyboard GetKeyboard(Keyboard.Mode inMode)
        {
            for (int i = 0, n = m_Keyboards.Count; i < n; ++i)
            {
                if(m_Keyboards[i].mode == inMode)
                {
                    return m_Keyboards[i];
                }
            }

            // instantiate a keyboard
            for (int i = 0, n = m_KeyboardPrefabs.Length; i < n; ++i)
            {
                if (m_KeyboardPrefabs[i].mode == inMode)
                {
                    Keyboard keyboardToInstantiate = null;
                    // attempt to find a keyboard with a matching language
                    for (int j = 0, k = m_KeyboardPrefabs[i].keyboards.Length; j < k; ++j)
                    {
                        // exact match
                        if(m_KeyboardPrefabs[i].keyboards[j].language == Application.systemLanguage)
                        {
                            keyboardToInstantiate = m_KeyboardPrefabs[i].keyboards[j];
                            break;
                        }
                        // if we haven't found a usable keyboard yet, save this one to be used as a fallback
                        else if (keyboardToInstantiate == null)
                        {
                            keyboardToInstantiate = m_KeyboardPrefabs[i].keyboards[j];
                        }
                    }

                    // if we have found a keyboard, instantiate it and add it to our list
                    if (keyboardToInstantiate)
                    {
                        Keyboard createdKeyboard = Instantiate(keyboardToInstantiate);
                        m_Keyboards.Add(createdKeyboard);

                        return createdKeyboard;
                    }

                    // otherwise return null
                    return null;
                }
            }

            return null;
        }

        // remove a keyboard from our list, after it has been deleted or destroyed
        public void RemoveKeyboard(Keyboard inKeyboard)
        {
            m_Keyboards.Remove(inKeyboard);
            if(activeKeyboard == inKeyboard)
            {
                activeKeyboard = null;
            }
        }
    }
}
