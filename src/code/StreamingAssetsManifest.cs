/*
 * An asset, created from the Lorbetor menu, that lists StreamingAssetPath entries for the prebuilt
 * robots and exposes them as a read-only list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The files shipped with the game in the streaming assets folder that it lists: the prebuilt robots.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Streaming Assets Manifest", fileName = "StreamingAssetsManifest")]
    public class StreamingAssetsManifest : ScriptableObject
    {
        /// <summary>
        /// Starts as an empty array, so the list is empty rather than null.
        /// </summary>
        [SerializeField] private StreamingAssetPath[] m_PrebuiltRobots = new StreamingAssetPath[0];

        /// <summary>
        /// Robot files shipped with the game.
        /// </summary>
        public IReadOnlyList<StreamingAssetPath> prebuiltRobots
        {
            get { return m_PrebuiltRobots; }
        }
    }
}
