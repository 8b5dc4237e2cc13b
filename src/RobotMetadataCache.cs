/*
 * Loads robot metadata asynchronously by path, through a cache created on the first Get.
 * Serialized fields cap the concurrent requests and deserializations. Each path is mapped to its
 * metadata file by swapping the extension and read in binary format. Results pass through
 * ProcessData, which localizes them and loads their preview image into a texture. Destroying the
 * component clears the cache.
 */
using System.IO;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    public class RobotMetadataCache : MonoBehaviour
    {
        private AsyncDataCache<RobotMetadata> m_Cache;

        [SerializeField] private int m_RequestMax = 5;
        [SerializeField] private int m_DeserializeMax = 5;

        private void OnDestroy()
        {
            if (m_Cache != null)
                m_Cache.Clear();
        }

        #region API

        public bool Get(string inPath, AsyncDataCache<RobotMetadata>.DataDelegate onReturn)
        {
            EnsureCache();
            // The result and the callback timing are those of the cache's own Get.
            return m_Cache.Get(inPath, onReturn);
        }

        public void Remove(string inPath)
        {
            // Calling Remove before any Get does nothing, because no cache exists yet.
            if (m_Cache != null)
                m_Cache.Remove(inPath);
        }

        private void EnsureCache()
        {
            if (m_Cache == null)
            {
                m_Cache = new AsyncDataCache<RobotMetadata>(this,
                    m_RequestMax, m_DeserializeMax, Serializer.Format.Binary, ProcessData, GetMetaPath);
            }
        }

        private void ProcessData(RobotMetadata inData)
        {
            inData.LocalizeIfRequired();
            inData.LoadPreviewFromFile();
            inData.LoadPreviewToTexture2D();
        }

        private string GetMetaPath(string inFilePath)
        {
            // Keeps the directory and file name and replaces only the extension with
            // IOUtil.RobotMetaExt.
            return Path.ChangeExtension(inFilePath, IOUtil.RobotMetaExt);
        }
        #endregion // API
    }
}
