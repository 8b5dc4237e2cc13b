/*
 * Exposes a script hub's property data. Get reads straight from the data object, while data wraps
 * it in a ConfigurablePropertiesDataSum that is built on first access and reused afterwards.
 */
using Filament.Extensions;
using LorbetorCode;

namespace Lorbetor
{
    /**********************************************************************/
    public class ScriptHubProperties : PropertiesSource
    {
        private ConfigurablePropertiesDataSum m_DataSum;

        public override ConfigurablePropertiesDataSum data
        {
            get
            {
                if(m_DataSum == null)
                    m_DataSum = new ConfigurablePropertiesDataSum(m_Data);
                
                return m_DataSum;
            }
        }

        public override Property<T> Get<T>(string inKey)
        {
            return m_Data.Get<T>(inKey);
        }

        /// <summary>
        /// Set by its field initialiser, so it exists before data or Get is first used.
        /// </summary>
        private ScriptHubPropertiesData m_Data = new ScriptHubPropertiesData();
    }
}
