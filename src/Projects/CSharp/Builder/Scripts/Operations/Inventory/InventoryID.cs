/*
 * Numbers each inventory from 0; Count is the number of distinct inventories.
 */
namespace Lorbetor
{
    /// <summary>
    /// Which inventory an asset belongs to.
    /// </summary>
    public enum InventoryID
    {
        Parts = 0,
        /// <summary>
        /// Singular names are aliases: Part and Parts are the same value, 0.
        /// </summary>
        Part = Parts,

        Constructs = 1,
        Construct = Constructs,

        Props = 2,

        /// <summary>
        /// Cosmetic parts: parts, kept with the parts.
        /// </summary>
        Cosmetics = 3,

        Count = 4
    }
}
