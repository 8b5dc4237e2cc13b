/*
 * Builds one mesh from skinned and plain meshes and draws it with a single material on the root's
 * own MeshFilter and MeshRenderer. Skinned meshes are first baked in their current pose. Append
 * then adds each source mesh, moving its vertices into the root's local space and shifting its
 * triangle indices past those already collected. Every source that is added has its renderer
 * turned off, so the combined mesh takes their place on screen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Merges meshes into one, drawn with one material on the root: fewer renderers for a human.
    /// </summary>
    static public class SkinnedMeshCombiner
    {
        /// <summary>
        /// Bakes the skinned meshes and copies the meshes into one mesh in the root's space,
        /// draws it with the material on the root, and turns the original renderers off.
        /// </summary>
        static public void CombineMeshes(GameObject inRoot, Material inMaterial, List<SkinnedMeshRenderer> inSkinnedMeshes, List<MeshFilter> inMeshFilters)
        {
            Transform root = inRoot.transform;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int> triangles = new List<int>();

            if (inSkinnedMeshes != null)
            {
                for (int i = 0; i < inSkinnedMeshes.Count; ++i)
                {
                    SkinnedMeshRenderer skinned = inSkinnedMeshes[i];
                    if (!skinned || !skinned.sharedMesh)
                        continue;
                    // BakeMesh freezes the current pose, so later animation of the skinned
                    // renderer does not move the combined mesh.
                    Mesh baked = new Mesh();
                    skinned.BakeMesh(baked);
                    Append(baked, skinned.transform, root, vertices, normals, uvs, colors, triangles);
                    skinned.enabled = false;
                }
            }

            if (inMeshFilters != null)
            {
                for (int i = 0; i < inMeshFilters.Count; ++i)
                {
                    MeshFilter filter = inMeshFilters[i];
                    if (!filter || !filter.sharedMesh)
                        continue;
                    Append(filter.sharedMesh, filter.transform, root, vertices, normals, uvs, colors, triangles);
                    MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                    if (renderer)
                        renderer.enabled = false;
                }
            }

            Mesh combined = new Mesh();
            combined.name = inRoot.name + " (combined)";
            combined.SetVertices(vertices);
            // Append pads missing normals, UVs and colours with up, zero and white, which keeps
            // every channel at one entry per vertex so these checks hold.
            if (normals.Count == vertices.Count)
                combined.normals = normals.ToArray();
            if (uvs.Count == vertices.Count)
                combined.SetUVs(0, uvs);
            if (colors.Count == vertices.Count)
                combined.SetColors(colors);
            // All triangles go into submesh 0, so the single material covers every source.
            combined.SetTriangles(triangles, 0);
            combined.RecalculateBounds();

            MeshFilter rootFilter = inRoot.GetComponent<MeshFilter>();
            if (!rootFilter)
                rootFilter = inRoot.AddComponent<MeshFilter>();
            rootFilter.sharedMesh = combined;

            MeshRenderer rootRenderer = inRoot.GetComponent<MeshRenderer>();
            if (!rootRenderer)
                rootRenderer = inRoot.AddComponent<MeshRenderer>();
            rootRenderer.sharedMaterial = inMaterial;
            rootRenderer.enabled = true;
        }

        static private void Append(Mesh inMesh, Transform inSource, Transform inRoot, List<Vector3> ioVertices, List<Vector3> ioNormals, List<Vector2> ioUVs, List<Color> ioColors, List<int> ioTriangles)
        {
            // offset is the number of vertices already gathered. If the first mesh had 100
            // vertices, the second mesh's index 0 becomes 100.
            int offset = ioVertices.Count;
            Vector3[] vertices = inMesh.vertices;
            Vector3[] normals = inMesh.normals;
            Vector2[] uvs = inMesh.uv;
            Color[] colors = inMesh.colors;

            for (int v = 0; v < vertices.Length; ++v)
            {
                // Each vertex goes from the source's local space to world space and then into the
                // root's. A vertex at the origin of a source placed at world (0, 1, 0), under a
                // root at the world origin with no rotation or scale, lands at (0, 1, 0).
                ioVertices.Add(inRoot.InverseTransformPoint(inSource.TransformPoint(vertices[v])));
                ioNormals.Add(normals != null && v < normals.Length ? inRoot.InverseTransformDirection(inSource.TransformDirection(normals[v])) : Vector3.up);
                ioUVs.Add(uvs != null && v < uvs.Length ? uvs[v] : Vector2.zero);
                ioColors.Add(colors != null && v < colors.Length ? colors[v] : Color.white);
            }

            // Mesh.triangles returns the indices of every submesh joined together, so all
            // submeshes of a source are appended.
            int[] triangles = inMesh.triangles;
            for (int t = 0; t < triangles.Length; ++t)
                ioTriangles.Add(triangles[t] + offset);
        }
    }
}
