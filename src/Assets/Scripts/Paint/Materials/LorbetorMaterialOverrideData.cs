/*
 * Stores the override layer of a LorbetorMaterial, meaning the colors keyed by slot name and a
 * pattern id, in a form BeauData can save. CopyValuesFrom takes a snapshot from a live material or
 * from another record. Clone builds an independent copy, and DataEquals compares two records.
 * Serialize turns each ColorOverride into a private serializable struct on write and back again on
 * read.
 */
using System;
using System.Collections.Generic;
using BeauData;

namespace Lorbetor.Materials
{
    /// <summary>
    /// Saved paint of a part over its theme: the colors painted over slots, and the pattern.
    /// </summary>
    [Serializable]
    public class LorbetorMaterialOverrideData : ISerializedObject, ISerializedVersion
    {
        /// <summary>
        /// ColorOverride has no Serialize method, so this mirror carries the same name and color
        /// for ObjectArray.
        /// </summary>
        private struct SerializedOverride : ISerializedObject
        {
            public string name;
            public UnityEngine.Color color;

            public void Serialize(Serializer ioSerializer)
            {
                ioSerializer.Serialize("name", ref name);
                ioSerializer.Serialize("color", ref color);
            }
        }

        private List<ColorOverride> m_ColorOverrides = new List<ColorOverride>();
        private string m_PatternOverrideId = string.Empty;

        public List<ColorOverride> ColorOverrides
        {
            get { return m_ColorOverrides; }
        }

        public string PatternOverrideId
        {
            get { return m_PatternOverrideId; }
            set { m_PatternOverrideId = value ?? string.Empty; }
        }

        /// <summary>
        /// The clone gets its own list, and the entries are structs, so they are copied.
        /// </summary>
        public LorbetorMaterialOverrideData Clone()
        {
            LorbetorMaterialOverrideData clone = new LorbetorMaterialOverrideData();
            clone.CopyValuesFrom(this);
            return clone;
        }

        /// <summary>
        /// Takes what is painted over the material's definition.
        /// </summary>
        public void CopyValuesFrom(LorbetorMaterial inMaterial)
        {
            // A null material clears everything, leaving an empty record.
            m_ColorOverrides.Clear();
            if (inMaterial == null)
            {
                m_PatternOverrideId = string.Empty;
                return;
            }
            // Takes a snapshot of the material's overrides: later edits to the material do not
            // reach this list.
            m_ColorOverrides.AddRange(inMaterial.ColorOverrides);
            m_PatternOverrideId = inMaterial.patternOverrideId ?? string.Empty;
        }

        public void CopyValuesFrom(LorbetorMaterialOverrideData inData)
        {
            // Copying from itself would clear the list before reading it and lose every entry.
            if (ReferenceEquals(inData, this))
                return;
            m_ColorOverrides.Clear();
            if (inData == null)
            {
                m_PatternOverrideId = string.Empty;
                return;
            }
            m_ColorOverrides.AddRange(inData.m_ColorOverrides);
            m_PatternOverrideId = inData.m_PatternOverrideId;
        }

        /// <summary>
        /// If both hold the same colors over the same slots, and the same pattern.
        /// </summary>
        public bool DataEquals(LorbetorMaterialOverrideData inOther)
        {
            if (inOther == null)
                return false;
            // A null pattern and an empty pattern count as the same.
            if ((m_PatternOverrideId ?? string.Empty) != (inOther.m_PatternOverrideId ?? string.Empty))
                return false;
            if (m_ColorOverrides.Count != inOther.m_ColorOverrides.Count)
                return false;
            for (int i = 0; i < m_ColorOverrides.Count; ++i)
            {
                // Order does not matter, because each entry only needs a match somewhere in the
                // other list, found with ColorOverride.Equals. Example: [Color 1 red, Color 2
                // blue] equals [Color 2 blue, Color 1 red].
                if (!inOther.m_ColorOverrides.Contains(m_ColorOverrides[i]))
                    return false;
            }
            return true;
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            List<SerializedOverride> overrides = null;
            if (ioSerializer.IsWriting)
            {
                overrides = new List<SerializedOverride>(m_ColorOverrides.Count);
                for (int i = 0; i < m_ColorOverrides.Count; ++i)
                    overrides.Add(new SerializedOverride() { name = m_ColorOverrides[i].name, color = m_ColorOverrides[i].color });
            }

            ioSerializer.ObjectArray("colors", ref overrides);
            ioSerializer.Serialize("pattern", ref m_PatternOverrideId, string.Empty);

            if (ioSerializer.IsReading)
            {
                // Reading replaces the current overrides rather than adding to them.
                m_ColorOverrides.Clear();
                if (overrides != null)
                {
                    for (int i = 0; i < overrides.Count; ++i)
                        m_ColorOverrides.Add(new ColorOverride(overrides[i].name, overrides[i].color));
                }
                // Keeps PatternOverrideId non-null after a read, as its setter does.
                if (m_PatternOverrideId == null)
                    m_PatternOverrideId = string.Empty;
            }
        }

        #endregion // ISerializedObject
    }
}
