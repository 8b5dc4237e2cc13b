/*
 * Serializable tree node holding PropMetadata, used by PropsDatabase.
 */
using System;

namespace Lorbetor
{
    [Serializable]
    public sealed class PropMetadataNode : TreeNode<PropMetadata> { }
}
