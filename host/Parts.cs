using System;
using System.Collections.Generic;
using System.Text.Json;
using Lorbetor.Materials;
using MassProperties;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The parts' prefabs, as the editor's prefabs of the game hold them, with blank art. A part's data file
	/// (Resources/Parts/Prefabs/X.json, where its metadata Resources/Parts/X.json points) names the part's component ("$type")
	/// and holds its serialized fields; the prefab gets what the part's scripts need: the hand's handles (Interactable,
	/// Highlightable, AttachGrabbable), a tooltip, a box collider of the part's size in grid units ("$size", 1 by default),
	/// a snap zone on each face, a blank mesh for each mass variant with the Lorbetor material drawn on them ("$preset",
	/// a Resources path) and, for a resizable part ("$resizable"), the resizer that scales its mesh, collider and zones.
	/// The part's cached references are wired as the editor's tools would.
	/// </summary>
	static public class Parts
	{
		static public GameObject CreatePrefab(string name, Type type, string json)
		{
			Vector3Int size = Vector3Int.one;
			bool resizable = false;
			string preset = null;
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement value;
				if (doc.RootElement.TryGetProperty("$size", out value))
					size = JsonUtility.FromJson<Vector3Int>(value.GetRawText());
				if (doc.RootElement.TryGetProperty("$resizable", out value))
					resizable = value.GetBoolean();
				if (doc.RootElement.TryGetProperty("$preset", out value))
					preset = value.GetString();
			}
			return Box(name, type, size, resizable, preset != null ? Resources.Load<LorbetorMaterialPreset>(preset) : null,
				(part) => JsonUtility.FromJsonOverwrite(json, part));
		}

		/// <summary>
		/// A box part of the given size in grid units: one collider, a snap zone on each face, a resizer when resizable.
		/// </summary>
		static public GameObject Box(string name, Type type, Vector3Int size, bool resizable, LorbetorMaterialPreset preset, Action<Part> fill)
		{
			return StandIn.CreatePrefab(name, (go) => {
				go.AddComponent<Interactable>();
				Part part = (Part) go.AddComponent(type);
				fill?.Invoke(part);
				AttachGrabbable attach = go.AddComponent<AttachGrabbable>();
				Highlightable highlight = go.AddComponent<Highlightable>();
				Tooltip tooltip = go.AddComponent<Tooltip>();

				GameObject mesh = Child(go, "Mesh");
				mesh.transform.localScale = size;
				PartMeshVariant[] variants = new PartMeshVariant[(int) MassVariantTag.Num];
				Renderer[] renderers = new Renderer[variants.Length];
				for (int i = 0; i < variants.Length; i++)
				{
					GameObject variant = Child(mesh, ((MassVariantTag) i).ToString());
					variant.AddComponent<MeshFilter>();
					renderers[i] = variant.AddComponent<MeshRenderer>();
					variants[i] = variant.AddComponent<PartMeshVariant>();
					StandIn.Set(variants[i], "m_MassVariantTag", (MassVariantTag) i);
					variant.SetActive(i == 0);
				}
				LorbetorMaterialRenderer paint = go.AddComponent<LorbetorMaterialRenderer>();
				StandIn.Set(paint, "m_Preset", preset);
				StandIn.Set(paint, "m_Renderers", renderers);

				GameObject colliderGO = Child(go, "Collider");
				BoxCollider collider = colliderGO.AddComponent<BoxCollider>();
				collider.size = size;
				float volume = size.x * size.y * size.z;

				GameObject snaps = Child(go, "Snaps");
				List<SnapZoneBase> zones = new List<SnapZoneBase>();
				for (int axis = 0; axis < 3; axis++)
				{
					for (int side = 0; side < 2; side++)
					{
						Vector3 normal = Vector3.zero;
						normal[axis] = side == 0 ? -1 : 1;
						zones.Add(Face(snaps, normal, size, zones.Count));
					}
				}

				if (resizable)
				{
					ScaleResizer resizer = go.AddComponent<ScaleResizer>();
					StandIn.Set(resizer, "m_MeshTransform", mesh.transform);
					StandIn.Set(resizer, "m_Size", size);
					StandIn.Set(resizer, "m_MinSize", Vector3Int.one);
					StandIn.Set(resizer, "m_MaxSize", new Vector3Int(10, 10, 10));
					StandIn.Set(part, "m_ResizerComp", resizer);
					colliderGO.AddComponent<BoxColliderResizer>();
					snaps.AddComponent<SnapResizer>();
				}

				StandIn.Set(part, "m_Transform", go.transform);
				StandIn.Set(part, "m_AttachThrowable", attach);
				StandIn.Set(part, "m_Interactable", go.GetComponent<Interactable>());
				StandIn.Set(part, "m_Highlightable", highlight);
				StandIn.Set(part, "m_Tooltip", tooltip);
				StandIn.Set(part, "m_PartMaterial", paint);
				StandIn.Set(part, "m_SnapZones", zones.ToArray());
				StandIn.Set(part, "m_Colliders", new Collider[] { collider });
				StandIn.Set(part, "m_ColliderLayer", new int[] { 0 });
				StandIn.Set(part, "m_Densities", new ColliderDensity[] { new ColliderDensity() { Collider = collider, Density = part.GetVariantMass(MassVariantTag.Unspecified) / volume } });
				StandIn.Set(part, "m_ColliderVolumes", new List<float>() { volume });
				StandIn.Set(part, "m_MeshVariants", variants);
				StandIn.Set(part, "m_VisualBounds", new Bounds(Vector3.zero, size));
			});
		}

		/// <summary>
		/// A face snap zone on the side of the box facing the normal; its forward is the normal, its grid the face's cells.
		/// </summary>
		static private SnapZone Face(GameObject parent, Vector3 normal, Vector3Int size, int id)
		{
			GameObject go = Child(parent, "Snap" + id);
			go.layer = Layers.faceSnap;
			Vector3 half = (Vector3) size * 0.5f;
			go.transform.localPosition = Vector3.Scale(normal, half);
			Vector3 up = Mathf.Abs(normal.y) > 0.5f ? Vector3.forward : Vector3.up;
			go.transform.localRotation = Quaternion.LookRotation(normal, up);

			Vector3 faceSize = Quaternion.Inverse(go.transform.localRotation) * (Vector3) size;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(Mathf.Abs(Mathf.Round(faceSize.x)), Mathf.Abs(Mathf.Round(faceSize.y)), 0.8f);
			SnapZone zone = go.AddComponent<SnapZone>();
			zone.snapID = id;
			return zone;
		}

		static private GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}
	}
}
