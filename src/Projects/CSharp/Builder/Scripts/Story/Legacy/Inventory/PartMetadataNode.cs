/*
 * Serializable tree node holding PartMetadata, used by PartsDatabase.
 */
using System;

namespace Lorbetor
{
    [Serializable]
    public sealed class PartMetadataNode : TreeNode<PartMetadata> { }
}
