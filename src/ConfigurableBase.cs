/*
 * Supplies a part's configurable properties from a serialized data object. Get looks a property up
 * by key straight from that data. The data property wraps the same object in a
 * ConfigurablePropertiesDataSum, created on first access and reused after that.
 */
using BeauData;
using BeauUtil;
using UnityEngine;
using Lorbetor.Robocode;

namespace Lorbetor
{
    /// <summary>
    /// Configurable properties implementation.
    /// </summary>
    public class ConfigurableProperties : PropertiesSource
    {
        [SerializeField]
        private ConfigurablePropertiesData m_Data = new ConfigurablePropertiesData();

        private ConfigurablePropertiesDataSum m_DataWrapped;
        
        public override ConfigurablePropertiesDataSum data
        {
            get
            {
                if (m_DataWrapped == null)
                    m_DataWrapped = new ConfigurablePropertiesDataSum(m_Data);
                return m_DataWrapped;
            }
        }

        /// <summary>
        /// Reads from the serialized data directly, not through the wrapper.
        /// </summary>
        public override Property<T> Get<T>(string inKey)
        {
            return m_Data.GetProperty<T>(inKey);
        }
    }
}
