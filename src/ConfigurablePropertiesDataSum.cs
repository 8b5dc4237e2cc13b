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

        public ushort Version { get { return m_Data.Version; } }

        public void Serialize(Serializer ioSerializer)
        {
            // which kind of data: read back into the same kind
            string kind = ioSerializer.IsWriting ? m_Data.GetType().FullName : null;
            ioSerializer.Serialize("kind", ref kind);
            if (ioSerializer.IsReading && !string.IsNullOrEmpty(kind) && kind != m_Data.GetType().FullName)
            {
                Type type = typeof(ConfigurablePropertiesData).Assembly.GetType(kind);
                if (type != null && typeof(ConfigurablePropertiesData).IsAssignableFrom(type))
                    m_Data = (ConfigurablePropertiesData) Activator.CreateInstance(type);
            }

            m_Data.Serialize(ioSerializer);
        }

        #endregion // ISerializedObject
    }
}
