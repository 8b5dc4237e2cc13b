/*
 * Keeps, for each source mesh, a snapshot of its vertex data and a table of meshes built for each
 * size offset. GetMeshCache creates an entry on first request, copying the arrays once and mapping
 * offset zero to the source mesh itself. Clear and ClearImmediate destroy every generated mesh but
 * leave source meshes alone, then drop all entries.
 */
using System;
using System.Collections.Generic;
using Filament.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    /**********************************************************************/
    public class ResizeCache
    {
        private Dictionary<Mesh, MeshCache> m_Cache = new Dictionary<Mesh, MeshCache>();

                /**********************************************************************/
        public MeshCache GetMeshCache(Mesh inOriginalMesh)
        {
            if (!m_Cache.TryGetValue(inOriginalMesh, out MeshCache cached))
            {
                cached = new MeshCache();
                cached.cache[Vector3Int.zero] = inOriginalMesh;
                cached.original = inOriginalMesh;
                cached.vertices = inOriginalMesh.vertices;
                cached.uvs = inOriginalMesh.uv;
                cached.normals = inOriginalMesh.normals;
                cached.colors = inOriginalMesh.colors;
                // Only submesh 0 is read, so the indices and topology of any further submeshes are
                // not captured.
                cached.indices = inOriginalMesh.GetIndices(0);
                cached.topology = inOriginalMesh.GetTopology(0);
                m_Cache[inOriginalMesh] = cached;
            }

            return cached;
        }

        /**********************************************************************/
        public void Clear()
        {
            foreach (var meshCache in m_Cache.Values)
            {
                foreach (var mesh in meshCache.cache.Values)
                {
                    // The Unity truthiness check skips meshes already destroyed, and the
                    // comparison with original keeps the source asset, which is also stored under
                    // offset zero.
                    if (mesh && mesh != meshCache.original)
                    {
                        // Destroy is deferred to the end of the frame; ClearImmediate uses
                        // DestroyImmediate instead, which also works in edit mode.
                        UnityEngine.Object.Destroy(mesh);
                    }
                }
            }

            m_Cache.Clear();
        }

        /**********************************************************************/
        public void ClearImmediate()
        {
            foreach (var meshCache in m_Cache.Values)
            {
                foreach (var mesh in meshCache.cache.Values)
                {
                    if (mesh && mesh != meshCache.original)
                    {
                        UnityEngine.Object.DestroyImmediate(mesh);
                    }
                }
            }

            m_Cache.Clear();
        }
    }
}
