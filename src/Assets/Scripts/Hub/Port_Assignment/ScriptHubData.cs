/*
 * Holds a microcontroller's saved settings as serializable structs: the open port page and an
 * optional script location. ScriptHubData writes both under "ports" and "script", and each
 * Serialize both reads and writes, branching on IsReading where the optional value must be
 * rebuilt.
 */
using Algebraic;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// A microcontroller's settings: its port page and the script it runs.
    /// </summary>
    public struct ScriptHubData : ISerializedObject
    {
        public PortAssignmentData portData;
        public ScriptReferenceData scriptData;

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Object("ports", ref portData);
            ioSerializer.Object("script", ref scriptData);
        }
    }

    /// <summary>
    /// The script a microcontroller runs, if any.
    /// </summary>
    public struct ScriptReferenceData : ISerializedObject
    {
        public QuickOption<ScriptLocation> scriptPath;

        public ScriptReferenceData(QuickOption<ScriptLocation> inScriptPath)
        {
            scriptPath = inScriptPath;
        }

        public void Serialize(Serializer ioSerializer)
        {
            ScriptLocation location;
            // When writing, hasScript comes from the option; when reading, it is overwritten by
            // the serialized flag.
            bool hasScript = scriptPath.TryGetValue(out location);
            ioSerializer.Serialize("hasScript", ref hasScript);
            if (hasScript)
            {
                ioSerializer.Object("location", ref location);
                if (ioSerializer.IsReading)
                    scriptPath = new QuickOption<ScriptLocation>(location);
            }
            else if (ioSerializer.IsReading)
            {
                // Reading a false flag resets the option to empty, dropping any script the struct
                // held before.
                scriptPath = default(QuickOption<ScriptLocation>);
            }
        }
    }

    /// <summary>
    /// How the microcontroller's port list is shown: which page of ports is open.
    /// The ports' links to parts are kept by the robot.
    /// </summary>
    public struct PortAssignmentData : ISerializedObject
    {
        public int PageNumber;

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("page", ref PageNumber);
        }
    }
}
