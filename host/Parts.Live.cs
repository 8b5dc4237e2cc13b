using System;
using System.Collections.Generic;
using MassProperties;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The editor's baking of part prefabs, done in code: a part is a unit cube with its collider, a snap zone on each
	/// face it joins by, its properties and its controllable, with the fields the editor caches filled in; each part
	/// gets its PartMetadata asset. This file holds the parts that work in live mode (motors, batteries, lights ...).
	/// </summary>
	static public partial class Parts
	{
		/// <summary>Faces of a unit cube, as snap zone directions.</summary>
		static public readonly Vector3[] AllFaces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };

		#region Building blocks

		/// <summary>
		/// Makes the GameObject a part: its collider, a snap zone on each given face (snap ids in that order), and the
		/// components every part has (Interactable, AttachGrabbable, Highlightable), cached as the editor does.
		/// </summary>
		static public T MakePart<T>(GameObject go, PartType inType, float inMass, params Vector3[] inFaces) where T : Part
		{
			T part = go.AddComponent<T>();
			AttachGrabbable attach = go.AddComponent<AttachGrabbable>();
			Highlightable highlight = go.AddComponent<Highlightable>();

			BoxCollider body = Child(go, "Collider").AddComponent<BoxCollider>();
			body.size = Vector3.one;

			SnapZoneBase[] zones = new SnapZoneBase[inFaces.Length];
			for (int i = 0; i < inFaces.Length; i++)
			{
				GameObject snap = Child(go, "Snap" + i);
				snap.layer = Layers.faceSnap;
				snap.transform.localPosition = inFaces[i] * 0.5f;
				snap.transform.localRotation = Quaternion.LookRotation(inFaces[i], Mathf.Abs(inFaces[i].y) > 0.5f ? Vector3.forward : Vector3.up);
				SnapZone zone = snap.AddComponent<SnapZone>();
				zone.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0.8f);
				zone.snapID = i;
				zones[i] = zone;
			}

			StandIn.Set(part, "m_PartType", inType);
			StandIn.Set(part, "m_Mass", inMass);
			StandIn.Set(part, "m_Transform", go.transform);
			StandIn.Set(part, "m_Interactable", go.GetComponent<Interactable>());
			StandIn.Set(part, "m_Highlightable", highlight);
			StandIn.Set(part, "m_AttachThrowable", attach);
			StandIn.Set(part, "m_SnapZones", zones);
			StandIn.Set(part, "m_Colliders", new Collider[] { body });
			StandIn.Set(part, "m_Densities", new ColliderDensity[] { new ColliderDensity() { Collider = body, Density = inMass } });
			StandIn.Set(part, "m_ColliderVolumes", new List<float>() { 1f });
			StandIn.Set(part, "m_ColliderLayer", new int[] { 0 });
			StandIn.Set(part, "m_VisualBounds", new Bounds(Vector3.zero, Vector3.one));
			StandIn.Set(part, "m_MeshVariants", new PartMeshVariant[0]);
			return part;
		}

		/// <summary>Gives the part its editable properties, as the prefab's inspector lists them.</summary>
		static public ConfigurableProperties AddProperties(Part inPart, params ConfigurablePropertiesData.Entry[] inEntries)
		{
			ConfigurableProperties props = inPart.gameObject.AddComponent<ConfigurableProperties>();
			ConfigurablePropertiesData data = new ConfigurablePropertiesData();
			StandIn.Set(data, "m_Entries", new List<ConfigurablePropertiesData.Entry>(inEntries));
			StandIn.Set(props, "m_Data", data);
			StandIn.Set(inPart, "m_Properties", props);
			return props;
		}

		static public ConfigurablePropertiesData.Entry Float(string inKey, float inValue)
		{
			return new ConfigurablePropertiesData.Entry() { key = inKey, kind = ConfigurablePropertiesData.ValueKind.Float, floatValue = inValue };
		}

		static public ConfigurablePropertiesData.Entry Bool(string inKey, bool inValue)
		{
			return new ConfigurablePropertiesData.Entry() { key = inKey, kind = ConfigurablePropertiesData.ValueKind.Bool, boolValue = inValue };
		}

		static public ConfigurablePropertiesData.Entry Text(string inKey, string inValue)
		{
			return new ConfigurablePropertiesData.Entry() { key = inKey, kind = ConfigurablePropertiesData.ValueKind.String, stringValue = inValue };
		}

		/// <summary>Gives the part its controllable.</summary>
		static public T AddControllable<T>(Part inPart, float inPowerDraw) where T : ControllableBase
		{
			T controllable = inPart.gameObject.AddComponent<T>();
			StandIn.Set(controllable, "m_Part", inPart);
			StandIn.Set(controllable, "m_PowerDraw", inPowerDraw);
			StandIn.Set(inPart, "m_Controllable", controllable);
			return controllable;
		}

		/// <summary>The inventory asset of a part prefab, with the given id.</summary>
		static public PartMetadata Metadata(string inId, Part inPrefab, float inCost)
		{
			PartMetadata meta = StandIn.CreateAsset<PartMetadata>((m) =>
			{
				StandIn.Set(m, "m_Id", inId);
				StandIn.Set(m, "m_Prefab", inPrefab);
				StandIn.Set(m, "m_Cost", inCost);
				StandIn.Set(m, "m_IsPaintable", false);
				StandIn.Set(m, "m_BasicPropertiesMetadata", new PropertyMetadata[0]);
				StandIn.Set(m, "m_AdvancedPropertiesMetadata", new PropertyMetadata[0]);
				StandIn.Set(m, "m_SignalMetadata", new SignalMetadata[0]);
			});
			meta.name = inId;
			return meta;
		}

		static private GameObject Child(GameObject inParent, string inName)
		{
			GameObject go = new GameObject(inName);
			go.transform.SetParent(inParent.transform, false);
			return go;
		}

		#endregion // Building blocks

		#region Live parts

		/// <summary>A 1x1x1 block that joins on every face.</summary>
		static public PartMetadata Block()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Block", (go) => prefab = MakePart<Part>(go, PartType.Shim, 0.2f, AllFaces));
			return Metadata("Block", prefab, 1);
		}

		/// <summary>A DC motor: its shaft is on its right face (snap 0), the axis it turns; it is held by its other faces.</summary>
		static public PartMetadata DCMotor()
		{
			Part prefab = null;
			StandIn.CreatePrefab("DCMotor", (go) =>
			{
				prefab = MakePart<Part>(go, PartType.Motor, 0.5f, AllFaces);
				AddProperties(prefab, Text("name", "Motor"), Bool("isFlipped", false), Bool("startOn", false),
					Float("force", 500), Float("maxVelocity", 180), Float("accelerationTime", 0),
					Float("brakeTime", 0), Float("brakeForce", 200));
				DCMotor motor = AddControllable<DCMotor>(prefab, 1);
				GameObject arrow = Child(go, "Arrow");
				StandIn.Set(motor, "m_Arrow", arrow.transform);
				StandIn.Set(motor, "m_ArrowSprite", arrow.AddComponent<SpriteRenderer>());
			});
			return Metadata("DCMotor", prefab, 5);
		}

		/// <summary>A battery cell.</summary>
		static public PartMetadata Battery()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Battery", (go) =>
			{
				prefab = MakePart<Battery>(go, PartType.Battery, 1f, AllFaces);
				StandIn.Set(prefab, "m_CellCapacity", 20f);
			});
			return Metadata("Battery", prefab, 3);
		}

		/// <summary>A microcontroller: the robot's script hub.</summary>
		static public PartMetadata Microcontroller()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Microcontroller", (go) => prefab = ScriptHub(go));
			return Metadata("Microcontroller", prefab, 10);
		}

		/// <summary>A parts database holding the live parts.</summary>
		static public PartsDatabase LiveDatabase()
		{
			PartMetadata[] parts = { Block(), DCMotor(), Battery(), Microcontroller() };
			return StandIn.CreateAsset<PartsDatabase>((db) =>
			{
				PartMetadataNode[] nodes = new PartMetadataNode[parts.Length];
				for (int i = 0; i < parts.Length; i++)
					nodes[i] = new PartMetadataNode() { id = i + 1, data = parts[i] };
				StandIn.Set(db, "m_Assets", nodes);
			});
		}

		#endregion // Live parts
	}
}
