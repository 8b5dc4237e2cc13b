/*
 * Common shape of category and asset data held in tree nodes. It gives a display name, a leaf
 * flag, and the localization key the name comes from, which can be set and read back.
 */
namespace Lorbetor
{
    /// <summary>
    /// Data held by a node of a database tree: a category or an asset.
    /// </summary>
    public interface ITreeNodeData
    {
        string displayName { get; }

        /// <summary>
        /// If the data is a leaf (an asset), not a branch (a category).
        /// </summary>
        bool isLeafData { get; }

        void SetDisplayNameKey(string inNameKey);
        string GetDisplayNameKey();
    }
}
