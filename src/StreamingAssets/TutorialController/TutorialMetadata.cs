/*
 * Links a tutorial's id to the controller prefab that runs it. The id is kept as a string and
 * parsed into a Guid the first time it is read.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A tutorial: its id (for the tutorials completed) and the prefab that runs it.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Tutorial/Tutorial Metadata", fileName = "TutorialMetadata")]
    public class TutorialMetadata : ScriptableObject
    {
        [SerializeField] private string m_Id = null;
        [SerializeField] private TutorialController m_Prefab = null;

        [NonSerialized] private Guid m_Guid;

        public Guid guid
        {
            get
            {
                // An empty or null id stays Guid.Empty. A malformed id makes Guid.Parse throw a
                // FormatException when guid is first read.
                if (m_Guid == Guid.Empty && !string.IsNullOrEmpty(m_Id))
                    m_Guid = Guid.Parse(m_Id);
                return m_Guid;
            }
        }

        public TutorialController prefab
        {
            get { return m_Prefab; }
        }
    }
}
