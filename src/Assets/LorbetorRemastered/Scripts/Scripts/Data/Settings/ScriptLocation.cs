/*
 * Names a robot script file by a root folder, a path under it and a Steam id, and reads or writes
 * all three through BeauData under the keys root, path and steamId. UserScript builds one for the
 * player's own scripts folder with the id left at 0.
 */
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// Folder a robot script's path is relative to.
    /// </summary>
    public enum ScriptRootDir
    {
        /// <summary>The player's scripts folder.</summary>
        Scripts = 0,
        /// <summary>A Steam Workshop item's scripts folder.</summary>
        Workshop = 1,
        /// <summary>The prebuilt robots shipped with the game.</summary>
        PrebuiltRobot = 2,
        /// <summary>The robots of the repair challenges.</summary>
        LorbetorRepairRobots = 3,

        /// <summary>
        /// Aliases share their values, so Managed == Scripts and a switch can't list both as case
        /// labels.
        /// </summary>
        Managed = Scripts,
        Prebuilt = PrebuiltRobot,
        LorbetorRepairAssets = LorbetorRepairRobots
    }

    /// <summary>
    /// Where a robot script file is: a root folder and a path under it.
    /// </summary>
    public struct ScriptLocation : ISerializedObject
    {
        public ScriptRootDir root;
        public string relativePath;
        public ulong steamId;

        /// <summary>
        /// A script in the player's scripts folder.
        /// </summary>
        static public ScriptLocation UserScript(string inRelativePath)
        {
            return new ScriptLocation()
            {
                root = ScriptRootDir.Scripts,
                relativePath = inRelativePath,
                steamId = 0
            };
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Enum("root", ref root);
            // The key is "path", not the field's name: renaming the field keeps saved data
            // readable, while renaming the key does not.
            ioSerializer.Serialize("path", ref relativePath, string.Empty);
            ioSerializer.Serialize("steamId", ref steamId);
        }
    }
}
