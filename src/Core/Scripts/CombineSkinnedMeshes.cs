/*
 * Passes the listed skinned meshes and mesh filters, with humanMaterial, to
 * SkinnedMeshCombiner.CombineMeshes once at Start, to be combined on this object.
 */
using System.Collections.Generic;
using UnityEngine;
using Lorbetor.Materials;

namespace Lorbetor
{
    public class CombineSkinnedMeshes : MonoBehaviour
    {
        public Material humanMaterial;
        public List<SkinnedMeshRenderer> skinnedMeshes;
        public List<MeshFilter> meshFilters;
        public LorbetorMaterialPreset lorbetorMaterialPreset;


        // Start is called before the first frame update
        void Start()
        {
            SkinnedMeshCombiner.CombineMeshes(gameObject, humanMaterial, skinnedMeshes, meshFilters);
        }
    }
}
