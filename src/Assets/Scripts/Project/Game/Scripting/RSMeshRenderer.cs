/*
 * Lets scripts swap the mesh shown by a MeshFilter and the material used by a MeshRenderer, chosen
 * by name from an initial asset plus configured lists of alternates. CacheRefs fills in the
 * initial mesh and material from whatever the components already show, and OnInitialized and
 * StopExecuting apply them. The set actions fire a change trigger carrying the new name, but only
 * when the shown asset actually changes. Before persisting, the current asset names are copied
 * into the persist fields. After restore, those names are looked up again through the same search
 * the set actions use.
 */
using UnityEngine;
using RuleScript;
using System;
using RuleScript.Data;
using RuleScript.Runtime;

namespace Lorbetor.Scripting {
    [RSComponent("mesh-renderer"), AddComponentMenu("Scripting/Rendering/RS Mesh Renderer")]
    public sealed class RSMeshRenderer : RSRenderer {
        [Header("Mesh Renderer")]
        [SerializeField, Tooltip("Mesh filter to use for setting meshes")] private MeshFilter m_MeshFilter = null;
        [SerializeField, Tooltip("Mesh renderer to use for applying materials")] private MeshRenderer m_MeshRenderer = null;

        [Header("Available Meshes and Materials")]
        [SerializeField, Tooltip("List of available alternate meshes for this renderer")] private Mesh[] m_AvailableMeshes = null;
        [SerializeField, Tooltip("List of available alternate materials for this renderer")] private Material[] m_AvailableMaterials = null;
        
        [Header("Initial Settings")]
        [SerializeField, Tooltip("Mesh to initially display")] private Mesh m_InitialMesh = null;
        [SerializeField, Tooltip("Material to initially display")] private Material m_InitialMaterial = null;
        
        #region Persist

        /// <summary>
        /// Only names are persisted, not asset references, so a restored name resolves only if it
        /// matches the initial asset or an entry in the matching available list. These fields are
        /// written only in OnPrePersist.
        /// </summary>
        [NonSerialized, RSPersistField] private string m_CurrentMeshName;
        [NonSerialized, RSPersistField] private string m_CurrentMaterialName;

        #endregion // Persist

        #region RSComponent

        public override void OnInitialized() {
            base.OnInitialized();

            // Applies the initial assets. The setters skip null and unchanged values, so nothing
            // is triggered when the components already show them.
            SetMesh(m_InitialMesh);
            SetMaterial(m_InitialMaterial);
        }

        public override void StopExecuting() {
            // Puts the renderer back to its initial assets before the base class stops, firing
            // change triggers only for assets that differ.
            SetMesh(m_InitialMesh);
            SetMaterial(m_InitialMaterial);

            base.StopExecuting();
        }

        protected override void CacheRefs() {
            base.CacheRefs();

            // References must be resolved before the fallbacks below read sharedMesh and
            // sharedMaterial from them.
            RSUtils.CacheComponentRef(this, ref m_MeshRenderer);
            RSUtils.CacheComponentRef(this, ref m_MeshFilter);

            // The Unity object test treats a destroyed asset like null. An unset initial mesh
            // defaults to the filter's current mesh, so a renderer with no configured initial mesh
            // resets to what it showed when references were cached.
            if (!m_InitialMesh) {
                m_InitialMesh = m_MeshFilter.sharedMesh;
            }

            if (!m_InitialMaterial) {
                m_InitialMaterial = m_MeshRenderer.sharedMaterial;
            }
        }

        private Mesh FindMesh(string inMeshName, IScriptContext inContext = null)
        {
            // Search order is the initial mesh first, then the list in index order, and the first
            // name match wins. With an initial mesh named "Crate" and a list entry also named
            // "Crate", the initial one is returned.
            if (m_InitialMesh && m_InitialMesh.name == inMeshName)
            {
                return m_InitialMesh;
            }
            if (m_AvailableMeshes != null)
            {
                for (int i = 0, len = m_AvailableMeshes.Length; i < len; ++i)
                {
                    if (m_AvailableMeshes[i].name == inMeshName)
                    {
                        return m_AvailableMeshes[i];
                    }
                }
            }

            // Without a context a miss is silent. Either way null comes back, and callers treat
            // null as "leave the current mesh alone".
            if (inContext != null)
            {
                inContext.Logger?.Error("Unable to locate mesh with name '{0}' on entity '{1}'", inMeshName, Entity.Name);
            }
            return null;
        }

        private Material FindMaterial(string inMaterialName, IScriptContext inContext = null)
        {
            // Same search order as FindMesh: the initial material wins over any list entry with
            // the same name.
            if (m_InitialMaterial && m_InitialMaterial.name == inMaterialName)
            {
                return m_InitialMaterial;
            }
            if (m_AvailableMaterials != null)
            {
                for (int i = 0, len = m_AvailableMaterials.Length; i < len; ++i)
                {
                    if (m_AvailableMaterials[i].name == inMaterialName)
                    {
                        return m_AvailableMaterials[i];
                    }
                }
            }

            if (inContext != null)
            {
                inContext.Logger?.Error("Unable to locate material with name '{0}' on entity '{1}'", inMaterialName, Entity.Name);
            }
            return null;
        }

        #endregion // RSComponent

        #region Persist

        public override void OnPrePersist() {
            base.OnPrePersist();

            // Captures whatever is shown now, including assets set directly through SetMesh(Mesh)
            // or SetMaterial(Material) that may not be in the available lists.
            m_CurrentMaterialName = m_MeshRenderer.sharedMaterial.name;
            m_CurrentMeshName = m_MeshFilter.sharedMesh.name;
        }

        public override void OnPostRestore(IScriptContext inContext) {
            base.OnPostRestore(inContext);

            // The context overloads log unknown names and leave the current asset unchanged when a
            // name is not found.
            SetMesh(inContext, m_CurrentMeshName);
            SetMaterial(inContext, m_CurrentMaterialName);
        }

        #endregion // Persist

        #region Queries and Actions

        static public class Triggers {
            [RSTrigger("mesh-renderer:on-mesh-changed", Name = "Rendering/Mesh Renderer/On Mesh Changed", Description = "Triggers when the current mesh changes", ParameterType = typeof(string), ParameterName = "Mesh Name")]
            static public readonly RSTriggerId OnMeshChanged;
            
            [RSTrigger("mesh-renderer:on-material-changed", Name = "Rendering/Mesh Renderer/On Material Changed", Description = "Triggers when the current material changes", ParameterType = typeof(string), ParameterName = "Material Name")]
            static public readonly RSTriggerId OnMaterialChanged;
        }

        [RSQuery("mesh-renderer:current-mesh", Name = "Rendering/Mesh Renderer/Current Mesh Name", Description = "Returns the name of the currently displayed mesh")]
        public string CurrentMeshName() {
            // Reads the filter rather than a cached field, so this reflects changes made by any
            // caller. An empty string means no mesh is shown.
            Mesh mesh = m_MeshFilter.sharedMesh;

            if (!mesh) {
                return string.Empty;
            }

            return mesh.name;
        }

        [RSQuery("mesh-renderer:initial-mesh", Name = "Rendering/Mesh Renderer/Initial Mesh Name", Description = "Returns the name of the initially displayed mesh")]
        public string InitialMeshName() {
            // Returns an empty string when there is no initial mesh, matching CurrentMeshName.
            if (!m_InitialMesh) {
                return string.Empty;
            }

            return m_InitialMesh.name;
        }

        [RSQuery("mesh-renderer:current-material", Name = "Rendering/Mesh Renderer/Current Material Name", Description = "Returns the name of the currently displayed material")]
        public string CurrentMaterialName() {
            // Reads the renderer directly, so the result reflects any caller's change. An empty
            // string means no material is set.
            Material material = m_MeshRenderer.sharedMaterial;

            if (!material) {
                return string.Empty;
            }

            return material.name;
        }

        [RSQuery("mesh-renderer:initial-material", Name = "Rendering/Mesh Renderer/Initial Material Name", Description = "Returns the name of the initially displayed material")]
        public string InitialMaterialName() {
            if (!m_InitialMaterial) {
                return string.Empty;
            }

            return m_InitialMaterial.name;
        }

        [RSAction("mesh-renderer:set-mesh", Name = "Rendering/Mesh Renderer/Set Mesh", Description = "Sets the renderer's mesh to the mesh with the given name")]
        public void SetMesh(IScriptContext inContext, [RSParameter("Mesh Name")] string inMeshName) {
            // A name that matches nothing leaves the mesh as it is and fires no trigger.
            Mesh mesh = FindMesh(inMeshName, inContext);
            if (mesh != null) {
                SetMesh(mesh);
            }
        }

        [RSAction("mesh-renderer:reset-mesh", Name = "Rendering/Mesh Renderer/Reset Mesh", Description = "Resets the renderer's mesh to the initial mesh")]
        public void ResetMesh()
        {
            // No trigger fires when the initial mesh is already shown or is null.
            SetMesh(m_InitialMesh);
        }

        public void SetMesh(Mesh inMesh) {
            // The reference comparison stops repeated sets of the same mesh from firing
            // OnMeshChanged again. The trigger passes the new mesh's name as its string parameter.
            if (inMesh != null && m_MeshFilter.sharedMesh != inMesh) {
                m_MeshFilter.sharedMesh = inMesh;
                Entity.Trigger(Triggers.OnMeshChanged, inMesh.name, false);
            }
        }

        [RSAction("mesh-renderer:set-initial-mesh", Name = "Rendering/Mesh Renderer/Set Initial Mesh", Description = "Sets the renderer's initial mesh, and optionally updates the current mesh")]
        public void SetInitialMesh(IScriptContext inContext, [RSParameter("Initial Mesh Name")] string inMeshName, [RSParameter("Reset Current Mesh")] bool inbResetMesh = true) {
            Mesh mesh = FindMesh(inMeshName, inContext);
            // Nothing happens when the named mesh is already the initial one, even with
            // inbResetMesh set: with initial A and current B, SetInitialMesh("A") leaves B shown.
            // After a change, FindMesh and ResetMesh use the new initial mesh.
            if (mesh != null && m_InitialMesh != mesh) {
                m_InitialMesh = mesh;
                if (inbResetMesh)
                {
                    SetMesh(mesh);
                }
            }
        }

        [RSAction("mesh-renderer:set-material", Name = "Rendering/Mesh Renderer/Set Material", Description = "Sets the renderer's material to the material with the given name")]
        public void SetMaterial(IScriptContext inContext, [RSParameter("Material Name")] string inMaterialName) {
            Material material = FindMaterial(inMaterialName, inContext);
            if (material != null) {
                SetMaterial(material);
            }
        }

        [RSAction("mesh-renderer:reset-material", Name = "Rendering/Mesh Renderer/Reset Material", Description = "Resets the renderer's material to the initial material")]
        public void ResetMaterial()
        {
            SetMaterial(m_InitialMaterial);
        }

        public void SetMaterial(Material inMaterial) {
            // As in SetMesh(Mesh), an unchanged or null material fires no OnMaterialChanged
            // trigger.
            if (inMaterial != null && m_MeshRenderer.sharedMaterial != inMaterial) {
                m_MeshRenderer.sharedMaterial = inMaterial;
                Entity.Trigger(Triggers.OnMaterialChanged, inMaterial.name, false);
            }
        }

        [RSAction("mesh-renderer:set-initial-material", Name = "Rendering/Mesh Renderer/Set Initial Material", Description = "Sets the renderer's initial material, and optionally updates the current material")]
        public void SetInitialMaterial(IScriptContext inContext, [RSParameter("Initial Material Name")] string inMaterialName, [RSParameter("Reset Current Material")] bool inbResetMaterial = true) {
            Material material = FindMaterial(inMaterialName, inContext);
            // Same rule as SetInitialMesh: an already-initial material makes this a no-op
            // regardless of inbResetMaterial.
            if (material != null && m_InitialMaterial != material) {
                m_InitialMaterial = material;
                if (inbResetMaterial)
                {
                    SetMaterial(material);
                }
            }
        }

        #endregion // Queries and Actions
    }
}
