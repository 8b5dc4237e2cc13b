/*
 * Holds one source mesh, copies of its vertex arrays and first-submesh indices, and generated
 * meshes keyed by integer size offset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    public class MeshCache
    {
        public Dictionary<Vector3Int, Mesh> cache = new Dictionary<Vector3Int, Mesh>();
        public Mesh original;
        public Vector3[] vertices;
        public Vector2[] uvs;
        public Vector3[] normals;
        public Color[] colors;
        public int[] indices;
        public MeshTopology topology;
    }
}
