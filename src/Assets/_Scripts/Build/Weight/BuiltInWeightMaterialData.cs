/*
 * Asset data for a weight material shipped with the game: a localized name, a pattern id, a mass
 * multiplier of 1 by default, and the Guid that robots save to refer to it, parsed from its text
 * form on first read.
 */
using System;
using I2.Loc;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A weight material shipped with the game: its name, pattern, and how much it multiplies a part's mass.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Lorbetor Materials/Built In Weight Material", fileName = "BuiltInWeightMaterial", order = 0)]
    public class BuiltInWeightMaterialData : ScriptableObject
    {
        [SerializeField] private LocalizedString m_DisplayName;
        [SerializeField, Tooltip("Guid of the material, as saved in robots")] private string m_Guid = null;
        [SerializeField, PatternId] private string m_PatternId = null;
        [SerializeField] private float m_MassMultiplier = 1;

        [NonSerialized] private Guid m_ParsedGuid;

        public string DisplayName { get { return m_DisplayName; } }

        public Guid Guid
        {
            get
            {
                // The parse is cached, but while the result is still Guid.Empty, because the text
                // is empty or does not parse, each read tries again and returns Guid.Empty.
                if (m_ParsedGuid == Guid.Empty && !string.IsNullOrEmpty(m_Guid))
                    Guid.TryParse(m_Guid, out m_ParsedGuid);
                return m_ParsedGuid;
            }
        }

        public string PatternID { get { return m_PatternId; } }

        public float MassMultiplier { get { return m_MassMultiplier; } }
    }
}
