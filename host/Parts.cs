using System.Collections.Generic;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The parts' prefabs, as the editor's prefabs of the game hold them: a Part on the root with its collider,
	/// its face snap zones and, for a resizable part, the resizer that scales its mesh, collider and zones; blank art.
	/// Registered as Resources objects before the assets that point at them: a prefab at "PartPrefabs/&lt;name&gt;"
	/// where its metadata (src/Assets/Resources/Parts) points, or a part built with its metadata in code at "Parts/&lt;name&gt;".
	/// The parts database (src/Assets/Resources/Databases/PartsDatabase.json) lists them all.
	/// </summary>
	static public partial class Parts
	{
		public const string PrefabFolder = "PartPrefabs/";

		static public void Register()
		{
			Add(Box("Beam", PartType.Shim, new Vector3Int(3, 1, 1), true));
			Add(Block());
			Add(DCMotor());
			Add(Battery());
			Add(Microcontroller());
			Add(Accelerometer());
		}

		static private void Add(PartMetadata metadata)
		{
			StandIn.RegisterResource("Parts/" + metadata.name, metadata);
		}

		static private void Add(GameObject prefab)
		{
			StandIn.RegisterResource(PrefabFolder + prefab.name, prefab);
		}

		/// <summary>
		/// A box part of the given size in grid units: one collider, a snap zone on each face, a resizer when resizable.
		/// </summary>
		static public GameObject Box(string name, PartType type, Vector3Int size, bool resizable)
		{
			return StandIn.CreatePrefab(name, (go) => {
				go.AddComponent<Interactable>();
				Part part = go.AddComponent<Part>();
				AttachGrabbable attach = go.AddComponent<AttachGrabbable>();
				Highlightable highlight = go.AddComponent<Highlightable>();

				GameObject mesh = Child(go, "Mesh");
				mesh.transform.localScale = size;
				mesh.AddComponent<MeshFilter>();
				LorbetorMaterialRenderer paint = go.AddComponent<LorbetorMaterialRenderer>();
				StandIn.Set(paint, "m_Renderers", new Renderer[] { mesh.AddComponent<MeshRenderer>() });
				StandIn.Set(paint, "m_Preset", PaintablePreset());
				StandIn.Set(part, "m_PartMaterial", paint);

				GameObject colliderGO = Child(go, "Collider");
				BoxCollider collider = colliderGO.AddComponent<BoxCollider>();
				collider.size = size;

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

				StandIn.Set(part, "m_PartType", type);
				StandIn.Set(part, "m_Transform", go.transform);
				StandIn.Set(part, "m_AttachThrowable", attach);
				StandIn.Set(part, "m_Interactable", go.GetComponent<Interactable>());
				StandIn.Set(part, "m_Highlightable", highlight);
				StandIn.Set(part, "m_SnapZones", zones.ToArray());
				StandIn.Set(part, "m_Colliders", new Collider[] { collider });
				StandIn.Set(part, "m_ColliderLayer", new int[] { 0 });
				StandIn.Set(part, "m_Densities", new MassProperties.ColliderDensity[] { new MassProperties.ColliderDensity() { Collider = collider, Density = 1 } });
				StandIn.Set(part, "m_ColliderVolumes", new List<float>() { size.x * size.y * size.z });
				StandIn.Set(part, "m_MeshVariants", new PartMeshVariant[0]);
				StandIn.Set(part, "m_VisualBounds", new Bounds(Vector3.zero, size));
			});
		}

		/// <summary>
		/// The paint of a paintable part: a base slot and the player's custom slots, all on.
		/// </summary>
		static private LorbetorMaterialPreset PaintablePreset()
		{
			return StandIn.CreateAsset<LorbetorMaterialPreset>((preset) => {
				LorbetorColorSlot[] slots = preset.definition.colorSlots;
				for (int i = 0; i <= PaintThemeManager.HIGH_CUSTOM_COLORSLOT_IDX; ++i)
					slots[i] = new LorbetorColorSlot(Color.gray, true);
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
	}
}
