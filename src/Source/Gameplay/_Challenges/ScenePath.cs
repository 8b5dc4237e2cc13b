/*
 * Wraps a project-relative scene path in a serializable struct, so assets can set it and read it
 * back; a default value holds a null path.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Path of a scene asset, relative to the project ("Assets/Scenes/Level.unity").
    /// </summary>
    [Serializable]
    public struct ScenePath
    {
        [SerializeField] private string m_RelativePath;

        public ScenePath(string inRelativePath)
        {
            m_RelativePath = inRelativePath;
        }

        public string relativePath
        {
            get { return m_RelativePath; }
        }

        public override string ToString()
        {
            return m_RelativePath;
        }
    }
}
