using System;
using System.Text.Json;
using Lorbetor.Materials;
using MassProperties;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The engine's part prefabs. A part's data file (Resources/Parts/Prefabs/X.json) names the part's component ("$type")
	/// and holds its serialized fields; the prefab gets what the part's scripts need, as the part's prefab in the editor
	/// holds it, with blank art: the hand's handles (Interactable, Highlightable, AttachGrabbable), a tooltip, a box collider
	/// ("$size", 1 by default), a blank mesh for each mass variant, and the Lorbetor material drawn on them ("$preset", a
	/// Resources path). The part's cached references are wired as the editor's tools would.
	/// </summary>
	static public class Parts
	{
		static public GameObject CreatePrefab(string name, Type type, string json)
		{
			return StandIn.CreatePrefab(name, (go) =>
			{
				Part part = (Part) go.AddComponent(type);
				JsonUtility.FromJsonOverwrite(json, part);
				Build(part, json);
			});
		}

		static private void Build(Part part, string json)
		{
			GameObject go = part.gameObject;
			Vector3 size = Vector3.one;
			string preset = null;
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement value;
				if (doc.RootElement.TryGetProperty("$size", out value))
					size = JsonUtility.FromJson<Vector3>(value.GetRawText());
				if (doc.RootElement.TryGetProperty("$preset", out value))
					preset = value.GetString();
			}

			Interactable interactable = go.GetComponent<Interactable>() ?? go.AddComponent<Interactable>();
			Highlightable highlightable = go.AddComponent<Highlightable>();
			AttachGrabbable grab = go.AddComponent<AttachGrabbable>();
			Tooltip tooltip = go.AddComponent<Tooltip>();

			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			float volume = size.x * size.y * size.z;

			PartMeshVariant[] variants = new PartMeshVariant[(int) MassVariantTag.Num];
			Renderer[] renderers = new Renderer[variants.Length];
			for (int i = 0; i < variants.Length; i++)
			{
				GameObject mesh = new GameObject("Mesh" + ((MassVariantTag) i).ToString());
				mesh.transform.SetParent(go.transform, false);
				mesh.AddComponent<MeshFilter>();
				renderers[i] = mesh.AddComponent<MeshRenderer>();
				variants[i] = mesh.AddComponent<PartMeshVariant>();
				StandIn.Set(variants[i], "m_MassVariantTag", (MassVariantTag) i);
				mesh.SetActive(i == 0);
			}

			LorbetorMaterialRenderer paint = go.AddComponent<LorbetorMaterialRenderer>();
			StandIn.Set(paint, "m_Preset", preset != null ? Resources.Load<LorbetorMaterialPreset>(preset) : null);
			StandIn.Set(paint, "m_Renderers", renderers);

			StandIn.Set(part, "m_Transform", go.transform);
			StandIn.Set(part, "m_Interactable", interactable);
			StandIn.Set(part, "m_Highlightable", highlightable);
			StandIn.Set(part, "m_AttachThrowable", grab);
			StandIn.Set(part, "m_Tooltip", tooltip);
			StandIn.Set(part, "m_PartMaterial", paint);
			StandIn.Set(part, "m_Colliders", new Collider[] { box });
			StandIn.Set(part, "m_ColliderLayer", new int[] { go.layer });
			StandIn.Set(part, "m_Densities", new ColliderDensity[] { new ColliderDensity() { Collider = box, Density = part.GetVariantMass(MassVariantTag.Unspecified) / volume } });
			StandIn.Set(part, "m_ColliderVolumes", new System.Collections.Generic.List<float>() { volume });
			StandIn.Set(part, "m_MeshVariants", variants);
			StandIn.Set(part, "m_VisualBounds", new Bounds(Vector3.zero, size));
		}
	}
}
