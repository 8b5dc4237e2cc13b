/*
 * Makes a serializable tree node that holds construct metadata.
 */
using System;

namespace Lorbetor
{
    [Serializable]
    public sealed class ConstructMetadataNode : TreeNode<ConstructMetadata> { }
}
