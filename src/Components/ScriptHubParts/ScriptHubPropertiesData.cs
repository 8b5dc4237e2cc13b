/*
 * Holds a microcontroller part's properties: a name string, empty by default, and a ScriptHubData
 * value. ScriptHubData is not one of the five kinds the base Serialize writes, so the base skips
 * it, and SerializeCustom reads or writes it under the same key after the base properties.
 */
using System;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// The properties of a microcontroller (script hub) part: its script and port settings.
    /// </summary>
    [Serializable]
    public class ScriptHubPropertiesData : ConfigurablePropertiesData
    {
        /// <summary>
        /// Key of the ScriptHubData property.
        /// </summary>
        public const string scriptHubDataKey = "scriptHubData";

        private readonly Property<ScriptHubData> m_ScriptHubData = new Property<ScriptHubData>();

        public ScriptHubPropertiesData()
        {
            Add("name", new StringProperty(string.Empty));
            Add(scriptHubDataKey, m_ScriptHubData);
        }

        protected override void SerializeCustom(Serializer ioSerializer)
        {
            ScriptHubData data = m_ScriptHubData.Value;
            ioSerializer.Object(scriptHubDataKey, ref data);
            // Only reading stores the result back; when writing, the property's current value was
            // handed to the serializer.
            if (ioSerializer.IsReading)
                m_ScriptHubData.Value = data;
        }
    }
}
