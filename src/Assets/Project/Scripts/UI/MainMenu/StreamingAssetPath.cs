/*
 * Wraps a relative path that Unity serializes and turns it, on demand, into a full path under
 * Application.streamingAssetsPath, with backslashes replaced by forward slashes.
 */
using System;
using System.IO;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A file shipped with the game, given relative to the streaming assets folder.
    /// </summary>
    [Serializable]
    public struct StreamingAssetPath
    {
        [SerializeField] private string m_RelativePath;

        public StreamingAssetPath(string inRelativePath)
        {
            m_RelativePath = inRelativePath;
        }

        /// <summary>
        /// Path under the streaming assets folder.
        /// </summary>
        public string relativePath
        {
            get { return m_RelativePath; }
        }

        /// <summary>
        /// Full path of the file, with forward slashes.
        /// </summary>
        public string fullPath
        {
            get
            {
                // No path gives null, not the folder itself.
                if (string.IsNullOrEmpty(m_RelativePath))
                    return null;
                // Path.Combine returns a rooted second path unchanged, so such a value ignores the
                // streaming assets folder.
                return Path.Combine(Application.streamingAssetsPath, m_RelativePath).Replace('\\', '/');
            }
        }

        public override string ToString()
        {
            // A default-constructed value returns null here.
            return m_RelativePath;
        }
    }
}
