/*
 * A serializable, read-only description of one signal: an integer id, a localized title and an
 * icon, set in the inspector and exposed only through getters.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Describes one signal a controllable part responds to.
    /// </summary>
    [Serializable]
    public struct SignalMetadata
    {
        [SerializeField] private int m_Signal;
        [SerializeField] private LocalizedString m_Title;
        [SerializeField] private Sprite m_Icon;

        public int signal { get { return m_Signal; } }
        /// <summary>
        /// Relies on LocalizedString's implicit conversion to string.
        /// </summary>
        public string title { get { return m_Title; } }
        public Sprite icon { get { return m_Icon; } }
    }
}
