/*
 * Bit flags: each platform is one bit, so All is 3 and a mode may name both platforms.
 */
using System;

namespace Lorbetor
{
    /// <summary>
    /// Platforms an inventory asset is offered on.
    /// </summary>
    [Flags]
    public enum AssetPlatformMode
    {
        None = 0,
        Desktop = 1 << 0,
        VR = 1 << 1,
        All = Desktop | VR
    }
}
