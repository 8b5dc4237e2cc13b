using System;
using System.Collections.Generic;
using System.Text.Json;
using Lorbetor.Materials;
using MassProperties;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The parts' prefabs, as the editor's prefabs of the game hold them: a Part on the root with its collider,
	/// its face snap zones and, for a resizable part, the resizer that scales its mesh, collider and zones; blank art.
	/// A part is made one of two ways:
	/// - in code (Register, before the data files): its prefab at "PartPrefabs/&lt;name&gt;" where its metadata
	///   (src/Assets/Resources/Parts) points, or the part built with its metadata at "Parts/&lt;name&gt;" (Parts.Live.cs);
	/// - from its data file (Resources/Parts/Prefabs/X.json, loaded by Assets): it names the part's component ("$type") and
	///   holds its serialized fields; its box is "$size" grid units (1 by default), "$resizable" if it is, and its paint
	///   is the preset at "$preset". It also has a tooltip and a blank mesh for each mass variant.
	/// The parts database (src/Assets/Resources/Inventory/PartsDatabase.json) lists them all, by category.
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
			Add(LED());
			Add(Turret());
			Add(BubbleMachine());
			Add(Propeller());
			Add(Claw());
			Add(Piston());
			Add(Gyroscope());
			Add(Accelerometer());
			Add(IMU());
			Add(DistanceSensor());
			Add(TouchSensor());
			Add(ColorSensor());
			RegisterGadgets();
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
		/// The prefab of a part from its data file.
		/// </summary>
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
			return Box(name, type, size, resizable ? typeof(ScaleResizer) : null, preset != null ? Resources.Load<LorbetorMaterialPreset>(preset) : null,
				(part) => JsonUtility.FromJsonOverwrite(json, part));
		}

		/// <summary>
		/// A box part of the given size in grid units: one collider, a snap zone on each face, a resizer when resizable.
		/// </summary>
		static public GameObject Box(string name, PartType type, Vector3Int size, bool resizable)
		{
			return Box(name, typeof(Part), size, resizable ? typeof(ScaleResizer) : null, null, (part) => StandIn.Set(part, "m_PartType", type));
		}

		/// <summary>
		/// A box part of the given component and size: one collider, a snap zone on each face, the resizer of the given
		/// type if any (a scale resizer scales the mesh and collider; a mesh resizer moves the mesh's and the mesh
		/// collider's outer vertices), a tooltip, a blank mesh for each mass variant (a cube whose vertex colours put it
		/// all in colour slot 0) with the preset's paint on them (a paintable preset if none); then the fill's own pieces.
		/// </summary>
		static public GameObject Box(string name, Type type, Vector3Int size, Type resizerType, LorbetorMaterialPreset preset, Action<Part> fill)
		{
			return StandIn.CreatePrefab(name, (go) => {
				go.AddComponent<Interactable>();
				Part part = (Part) go.AddComponent(type);
				AttachGrabbable attach = go.AddComponent<AttachGrabbable>();
				Highlightable highlight = go.AddComponent<Highlightable>();
				bool meshResized = resizerType != null && typeof(MeshResizer).IsAssignableFrom(resizerType);

				GameObject mesh = Scenes.Child(go, "Mesh");
				if (!meshResized)
					mesh.transform.localScale = size;
				Mesh cube = BlankCube(meshResized ? (Vector3) size : Vector3.one);
				PaintedVariants(part, mesh, cube, preset);

				GameObject colliderGO = Scenes.Child(go, "Collider");
				Collider collider;
				if (meshResized)
					colliderGO.AddComponent<MeshCollider>().sharedMesh = cube;
				else
					colliderGO.AddComponent<BoxCollider>().size = size;
				collider = colliderGO.GetComponent<Collider>();
				float volume = size.x * size.y * size.z;

				GameObject snaps = Scenes.Child(go, "Snaps");
				List<SnapZoneBase> zones = new List<SnapZoneBase>();
				for (int axis = 0; axis < 3; axis++)
				{
					for (int side = 0; side < 2; side++)
					{
						zones.Add(Face(snaps, axis, side, size, zones.Count));
					}
				}

				if (resizerType != null)
				{
					ResizerBase resizer = (ResizerBase) go.AddComponent(resizerType);
					StandIn.Set(resizer, "m_MeshTransform", mesh.transform);
					StandIn.Set(resizer, "m_Size", size);
					StandIn.Set(resizer, "m_MinSize", Vector3Int.one);
					StandIn.Set(resizer, "m_MaxSize", new Vector3Int(10, 10, 10));
					StandIn.Set(part, "m_ResizerComp", resizer);
					if (meshResized)
					{
						StandIn.Set(resizer, "m_Slice", new Bounds(Vector3.zero, (Vector3) size * 0.5f));
						colliderGO.AddComponent<MeshColliderResizer>();
					}
					else
						colliderGO.AddComponent<BoxColliderResizer>();
					snaps.AddComponent<SnapResizer>();
				}

				StandIn.Set(part, "m_Transform", go.transform);
				StandIn.Set(part, "m_AttachThrowable", attach);
				StandIn.Set(part, "m_Interactable", go.GetComponent<Interactable>());
				StandIn.Set(part, "m_Highlightable", highlight);
				StandIn.Set(part, "m_Tooltip", go.AddComponent<Tooltip>());
				StandIn.Set(part, "m_SnapZones", zones.ToArray());
				StandIn.Set(part, "m_Colliders", new Collider[] { collider });
				StandIn.Set(part, "m_ColliderLayer", new int[] { 0 });
				StandIn.Set(part, "m_Densities", new ColliderDensity[] { new ColliderDensity() { Collider = collider, Density = 1 } });
				StandIn.Set(part, "m_ColliderVolumes", new List<float>() { volume });
				StandIn.Set(part, "m_VisualBounds", new Bounds(Vector3.zero, size));
				fill?.Invoke(part);
			});
		}

		/// <summary>
		/// The part's mesh for each mass variant under the mesh holder (the first one shown), with the preset's paint on
		/// them (a paintable preset if none).
		/// </summary>
		static private void PaintedVariants(Part part, GameObject mesh, Mesh cube, LorbetorMaterialPreset preset)
		{
			PartMeshVariant[] variants = new PartMeshVariant[(int) MassVariantTag.Num];
			Renderer[] renderers = new Renderer[variants.Length];
			for (int i = 0; i < variants.Length; i++)
			{
				GameObject variant = Scenes.Child(mesh, ((MassVariantTag) i).ToString());
				variant.AddComponent<MeshFilter>().sharedMesh = cube;
				renderers[i] = variant.AddComponent<MeshRenderer>();
				variant.AddComponent<HighlightRenderer>();
				variant.AddComponent<RendererPropertyBlock>();
				variants[i] = variant.AddComponent<PartMeshVariant>();
				StandIn.Set(variants[i], "m_MassVariantTag", (MassVariantTag) i);
				variant.SetActive(i == 0);
			}
			LorbetorMaterialRenderer paint = part.gameObject.AddComponent<LorbetorMaterialRenderer>();
			StandIn.Set(paint, "m_Renderers", renderers);
			StandIn.Set(paint, "m_Preset", preset ?? PaintablePreset());
			StandIn.Set(part, "m_PartMaterial", paint);
			StandIn.Set(part, "m_MeshVariants", variants);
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
		/// A unit cube centred on its origin, four vertices a face (texture coordinates across each face), its faces in
		/// colour slot 1, the first that the paint fill writes: the red channel of a vertex colour names its colour slot
		/// (1 for slot 0, 0.9 for slot 1...).
		/// </summary>
		static private Mesh BlankCube(Vector3 inSize)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector3> normals = new List<Vector3>();
			List<int> triangles = new List<int>();
			foreach (Vector3 normal in AllFaces)
			{
				Vector3 up = Mathf.Abs(normal.y) > 0.5f ? Vector3.forward : Vector3.up;
				Vector3 right = Vector3.Cross(up, normal);
				int first = vertices.Count;
				for (int corner = 0; corner < 4; corner++)
				{
					Vector2 uv = new Vector2(corner == 1 || corner == 2 ? 1 : 0, corner >= 2 ? 1 : 0);
					vertices.Add(Vector3.Scale(normal + right * (uv.x * 2 - 1) + up * (uv.y * 2 - 1), inSize) * 0.5f);
					uvs.Add(uv);
					normals.Add(normal);
				}
				triangles.AddRange(new int[] { first, first + 1, first + 2, first, first + 2, first + 3 });
			}
			Mesh mesh = new Mesh();
			mesh.name = "BlankCube";
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.normals = normals.ToArray();
			mesh.colors = vertices.ConvertAll((v) => new Color(0.9f, 1, 1)).ToArray();
			mesh.triangles = triangles.ToArray();
			return mesh;
		}

		/// <summary>
		/// A face snap zone on the side of the box facing along the given axis: its forward is the face's normal,
		/// its x and y the next two axes (as the resizer of its snap zones expects), its grid the face's cells.
		/// </summary>
		static private SnapZone Face(GameObject parent, int axis, int side, Vector3Int size, int id)
		{
			GameObject go = Scenes.Child(parent, "Snap" + id);
			go.layer = Layers.faceSnap;
			int u = (axis + 1) % 3, v = (axis + 2) % 3;
			Vector3 normal = Vector3.zero, up = Vector3.zero;
			normal[axis] = side == 0 ? -1 : 1;
			up[v] = 1;
			go.transform.localPosition = normal * (size[axis] * 0.5f);
			go.transform.localRotation = Quaternion.LookRotation(normal, up);

			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(size[u], size[v], 0.8f);
			SnapZone zone = go.AddComponent<SnapZone>();
			zone.snapID = id;
			return zone;
		}
	}
}
