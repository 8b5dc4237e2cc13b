/*
 * Holds one serialized node of a tree: its id, its parent's id, a payload of type T, and an
 * enabled flag and platform mask that together decide where it is offered. nodeData exposes the
 * payload through ITreeNodeData only when the payload implements it, and IsEnabledFor combines the
 * flag with the mask.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A node of a database tree: its id, the id of the category it is in (0 for the trunk), its data,
    /// and whether it is offered, and on which platforms.
    /// </summary>
    [Serializable]
    public class TreeNode<T>
    {
        [SerializeField] protected int m_Id;
        [SerializeField] protected int m_ParentId;
        /// <summary>
        /// New nodes start enabled and offered on every platform.
        /// </summary>
        [SerializeField] protected bool m_Enabled = true;
        [SerializeField] protected AssetPlatformMode m_Platforms = AssetPlatformMode.All;
        [SerializeField] protected T m_Data;

        public TreeNode() { }

        public int id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// Id of the category node this node is in.
        /// </summary>
        public int parentId
        {
            get { return m_ParentId; }
            set { m_ParentId = value; }
        }

        /// <summary>
        /// If the node is offered.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// Platforms the node is offered on.
        /// </summary>
        public AssetPlatformMode platforms
        {
            get { return m_Platforms; }
            set { m_Platforms = value; }
        }

        public T data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        /// <summary>
        /// The data, as tree node data.
        /// </summary>
        public ITreeNodeData nodeData
        {
            // An 'as' cast gives null when the data is null or does not implement ITreeNodeData,
            // so callers must check the result.
            get { return m_Data as ITreeNodeData; }
        }

        /// <summary>
        /// If the node is offered on the platform.
        /// </summary>
        public bool IsEnabledFor(AssetPlatformMode inPlatform)
        {
            // The mask is tested bitwise, so any shared bit counts: a node whose mask holds the
            // queried platform's bit among others matches, and a disabled node never matches.
            return m_Enabled && (m_Platforms & inPlatform) != 0;
        }
    }
}
