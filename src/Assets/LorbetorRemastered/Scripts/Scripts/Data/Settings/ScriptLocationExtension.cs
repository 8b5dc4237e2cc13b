/*
 * Turns a script location into an absolute path by joining its relative path onto the folder for
 * its root kind; workshop locations use the folder for their steamId.
 */
using System.IO;

namespace Lorbetor
{
    public static class ScriptLocationExtension
    {
        public static string FullPath(this ScriptLocation location)
        {
            switch (location.root)
            {
                case ScriptRootDir.Scripts:
                    return Path.Combine(IOUtil.ScriptsDirectory, location.relativePath);
                case ScriptRootDir.Workshop:
                    return Path.Combine(SteamWorkshop.GetScriptsFolder(location.steamId), location.relativePath);
                case ScriptRootDir.PrebuiltRobot:
                    return Path.Combine(IOUtil.PrebuiltRobotsDirectory, location.relativePath);
                case ScriptRootDir.LorbetorRepairRobots:
                    return Path.Combine(IOUtil.LorbetorRepairRobotsDirectory, location.relativePath);
                default:
                    // An unrecognised root yields null rather than a path, so callers must check
                    // the result.
                    return null;
            }
        }
    }
}
