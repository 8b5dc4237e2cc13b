/*
 * Wraps one ConfigurablePropertiesData and passes every lookup, copy, comparison and clone
 * straight to it, so callers deal with one type whatever kind of data sits inside. The wrapped
 * data is never left null. The parameterless constructor creates an empty one, the other
 * constructor swaps a null argument for an empty one, and Serialize does the same after reading.
 * Clone builds a new wrapper around the data's own Clone, so the two do not share properties.
 */
using System;
using System.Collections.Generic;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// The properties of any kind of part (plain configurable properties, or a script hub's),
    /// seen the same way: by key, copied, cloned and saved.
    /// </summary>
    [Serializable]
    public class ConfigurablePropertiesDataSum : IConfigurableData, ISerializedObject, ISerializedVersion
    {
        /// <summary>
        /// Every member below uses this without a null check, which is why each path that assigns
        /// it replaces null with an empty instance.
        /// </summary>
        private ConfigurablePropertiesData m_Data;

        public ConfigurablePropertiesDataSum()
        {
            m_Data = new ConfigurablePropertiesData();
        }

        public ConfigurablePropertiesDataSum(ConfigurablePropertiesData inData)
        {
            m_Data = inData ?? new ConfigurablePropertiesData();
        }

        /// <summary>
        /// The data wrapped.
        /// </summary>
        public ConfigurablePropertiesData data { get { return m_Data; } }

        /// <summary>
        /// The properties, in order, with their keys.
        /// </summary>
        public IEnumerable<(string key, IProperty property)> pairs { get { return m_Data.pairs; } }

        public IProperty GetProperty(string inKey)
        {
            return m_Data.GetProperty(inKey);
        }

        public Property<T> Get<T>(string inKey)
        {
            return m_Data.GetProperty<T>(inKey);
        }

        public void CopyFrom(IConfigurableData inData)
        {
            m_Data.CopyFrom(inData);
        }

        /// <summary>
        /// A copy with properties of its own.
        /// </summary>
        public ConfigurablePropertiesDataSum Clone()
        {
            return new ConfigurablePropertiesDataSum(m_Data.Clone());
        }

        public bool DataEquals(ConfigurablePropertiesDataSum inOther)
        {
            return inOther != null && m_Data.DataEquals(inOther.m_Data);
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            // the data keeps its own kind (plain or a script hub's) in the file
            ioSerializer.Object("data", ref m_Data);
            if (m_Data == null)
                m_Data = new ConfigurablePropertiesData();
        }

        #endregion // ISerializedObject
    }
}
