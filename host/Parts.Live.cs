/*
 * Builds robot part prefabs and their inventory assets in code. Each public part method calls
 * StandIn.CreatePrefab with a callback that puts the GameObject together: MakePart or MakeBody for
 * the body, AddProperties for the stored values and AddControllable for the live behaviour. The
 * callback writes the new Part into a local variable, and Metadata reads that variable after
 * CreatePrefab returns, so the callback must have run by then. Metadata wraps the prefab in a
 * PartMetadata asset with its signals and its basic and advanced property controls. Multi-parts
 * (claw, piston, touch sensor) have a massless root with no collider, which owns subparts that
 * have mass, the joints between those subparts, and the colliders of all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
			// MakeBody runs first and sets m_SnapZones to an empty array; the two lines after it
			// then replace that with the part type and the real face zones.
			T part = MakeBody<T>(go, inMass);
			StandIn.Set(part, "m_PartType", inType);
			StandIn.Set(part, "m_SnapZones", MakeSnaps(go, inFaces));
			return part;
		}

		/// <summary>The components every part has, with a unit-cube collider (none if no mass is given: a multi-part's root).</summary>
		static private T MakeBody<T>(GameObject go, float inMass) where T : Part
		{
			T part = go.AddComponent<T>();
			StandIn.Set(part, "m_Transform", go.transform);
			// The Interactable is fetched, not added, so the part takes whatever Interactable the
			// GameObject already carries. The other two components are created here.
			StandIn.Set(part, "m_Interactable", go.GetComponent<Interactable>());
			StandIn.Set(part, "m_Highlightable", go.AddComponent<Highlightable>());
			StandIn.Set(part, "m_AttachThrowable", go.AddComponent<AttachGrabbable>());
			StandIn.Set(part, "m_Mass", inMass);
			// These empty defaults are set before the mass check, so a massless multi-part root
			// also ends with non-null arrays and unit visual bounds.
			StandIn.Set(part, "m_MeshVariants", new PartMeshVariant[0]);
			StandIn.Set(part, "m_VisualBounds", new Bounds(Vector3.zero, Vector3.one));
			StandIn.Set(part, "m_SnapZones", new SnapZoneBase[0]);
			// Multi-part roots pass 0 and stop here with no collider. Any mass at or below zero
			// takes this path, and SetSubparts later gives the root its subparts' colliders
			// instead.
			if (inMass <= 0)
				return part;

			// The collider sits on a child named "Collider", not on the part itself. MotorShaft
			// relies on this when it adds a BoxColliderResizer to colliders[0].gameObject.
			BoxCollider body = Scenes.Child(go, "Collider").AddComponent<BoxCollider>();
			body.size = Vector3.one;
			StandIn.Set(part, "m_Colliders", new Collider[] { body });
			// The density is the mass itself. With a collider volume of 1 (the unit cube, next
			// line), density times volume gives back the mass, e.g. 0.5 × 1 = 0.5 for a DC motor.
			StandIn.Set(part, "m_Densities", new ColliderDensity[] { new ColliderDensity() { Collider = body, Density = inMass } });
			StandIn.Set(part, "m_ColliderVolumes", new List<float>() { 1f });
			// One entry per collider, each 0 (the default layer). This array must stay as long as
			// m_Colliders.
			StandIn.Set(part, "m_ColliderLayer", new int[] { 0 });
			return part;
		}

		/// <summary>A face snap zone on each given face of a unit cube, snap ids in that order.</summary>
		static private SnapZoneBase[] MakeSnaps(GameObject go, Vector3[] inFaces)
		{
			// The index into inFaces becomes the zone's snap id, so callers choose the ids by the
			// order they pass the faces in; an empty face list gives an empty array.
			SnapZoneBase[] zones = new SnapZoneBase[inFaces.Length];
			for (int i = 0; i < inFaces.Length; i++)
			{
				GameObject snap = Scenes.Child(go, "Snap" + i);
				snap.layer = Layers.faceSnap;
				// The zone sits at the centre of its face: for example, Vector3.right × 0.5 gives
				// (0.5, 0, 0).
				snap.transform.localPosition = inFaces[i] * 0.5f;
				// The zone's forward axis points out along the face normal. LookRotation needs an
				// up hint that is not parallel to forward, so the up and down faces (|y| > 0.5)
				// use Vector3.forward as the hint and the side faces use Vector3.up.
				snap.transform.localRotation = Quaternion.LookRotation(inFaces[i], Mathf.Abs(inFaces[i].y) > 0.5f ? Vector3.forward : Vector3.up);
				SnapZone zone = snap.AddComponent<SnapZone>();
				// In the zone's local frame z is the face normal, so this collider covers the full
				// 1×1 face and reaches 0.8 deep along it.
				zone.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0.8f);
				zone.snapID = i;
				zones[i] = zone;
			}
			return zones;
		}

		/// <summary>
		/// A subpart of a multi-part: a part of its own under the root, that comes back to its place when the robot is restored.
		/// Its Interactable is off (as a restore leaves it): the hand hovering its collider hovers the root, the part the robot lists.
		/// </summary>
		static private Part Subpart(MultiPart inRoot, string inName, Vector3 inPosition, float inMass)
		{
			// The position is local to the root; for example, the claw's left finger sits at
			// (-0.3, 0, 0.8) from the claw's origin.
			GameObject go = Scenes.Child(inRoot.gameObject, inName);
			go.transform.localPosition = inPosition;
			// A subpart is always given a positive mass by its callers, so it always gets its own
			// unit collider from MakeBody.
			Part part = MakeBody<Part>(go, inMass);
			part.interactable.enabled = false;
			StandIn.Set(part, "m_MultiPart", inRoot);
			// The default pose is the build pose (local position, no rotation). These are the
			// values a restore returns the subpart to.
			StandIn.Set(part, "m_DefaultPosition", inPosition);
			StandIn.Set(part, "m_DefaultRotation", Quaternion.identity);
			return part;
		}

		/// <summary>
		/// Gives the multi-part its subparts; it lists their colliders as its own (on the default layer), as the part a collider
		/// belongs to (a subpart registers none) and the bounds of its robot.
		/// </summary>
		static private void SetSubparts(MultiPart inRoot, params Part[] inSubparts)
		{
			// Flattens each subpart's colliders in argument order; for a claw with base, left and
			// right fingers of one collider each, this gives three colliders in that order.
			Collider[] colliders = inSubparts.SelectMany((p) => p.colliders).ToArray();
			StandIn.Set(inRoot, "m_Subparts", inSubparts);
			StandIn.Set(inRoot, "m_Colliders", colliders);
			// A new int array is all zeros, so every gathered collider is listed on layer 0, one
			// entry per collider.
			StandIn.Set(inRoot, "m_ColliderLayer", new int[colliders.Length]);
		}

		/// <summary>A joint between two subparts of a multi-part, set up by the preset; its x (the joint's axis) points along the given direction.</summary>
		static private MultiPartJoint Hinge(MultiPart inRoot, string inName, Part inA, Part inB, JointType inType, JointPreset inPreset, Vector3 inAxis)
		{
			GameObject go = Scenes.Child(inRoot.gameObject, inName);
			// The joint's origin is placed on part B's position in world space, e.g. on the
			// finger, rod or plate it moves.
			go.transform.position = inB.transform.position;
			// This rotation turns local x onto inAxis. For Vector3.up that is 90° about z; the
			// claw passes up for one finger and down for the other, so the same joint angle turns
			// them in mirrored directions.
			go.transform.localRotation = Quaternion.FromToRotation(Vector3.right, inAxis);
			MultiPartJoint joint = go.AddComponent<MultiPartJoint>();
			StandIn.Set(joint, "m_PartA", inA);
			StandIn.Set(joint, "m_PartB", inB);
			StandIn.Set(joint, "m_JointType", inType);
			StandIn.Set(joint, "m_Preset", inPreset);
			return joint;
		}

		/// <summary>A trigger zone of a claw, on the given part.</summary>
		static private ClawTrigger ClawZone(Part inPart, MultiPartJoint inJoint)
		{
			GameObject go = Scenes.Child(inPart.gameObject, "Trigger");
			// Half a unit forward from the part's centre puts the trigger on the part's front
			// face.
			go.transform.localPosition = Vector3.forward * 0.5f;
			BoxCollider box = go.AddComponent<BoxCollider>();
			// As a trigger, the box reports overlaps without pushing bodies away.
			box.isTrigger = true;
			ClawTrigger trigger = go.AddComponent<ClawTrigger>();
			// The claw passes null here for its base's main trigger, and the hinge that moves the
			// finger for each finger trigger.
			StandIn.Set(trigger, "m_Joint", inJoint);
			return trigger;
		}

		/// <summary>Gives the part its editable properties, as the prefab's inspector lists them.</summary>
		static public ConfigurableProperties AddProperties(Part inPart, params ConfigurablePropertiesData.Entry[] inEntries)
		{
			// Three links are made: the component holds the data object, the data holds a list
			// copied from the entry array, and the part caches the component.
			ConfigurableProperties props = inPart.gameObject.AddComponent<ConfigurableProperties>();
			ConfigurablePropertiesData data = new ConfigurablePropertiesData();
			StandIn.Set(data, "m_Entries", new List<ConfigurablePropertiesData.Entry>(inEntries));
			StandIn.Set(props, "m_Data", data);
			StandIn.Set(inPart, "m_Properties", props);
			return props;
		}

		static public ConfigurablePropertiesData.Entry Float(string inKey, float inValue)
		{
			// Each helper sets the kind tag and only the matching value field, so Float, Bool and
			// Text entries differ in which value field carries the value.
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
			// The part and its controllable point at each other. The power draw is per part: for
			// example, 1 for motors and claws and 0.1 for LEDs and sensors.
			T controllable = inPart.gameObject.AddComponent<T>();
			StandIn.Set(controllable, "m_Part", inPart);
			StandIn.Set(controllable, "m_PowerDraw", inPowerDraw);
			StandIn.Set(inPart, "m_Controllable", controllable);
			return controllable;
		}

		/// <summary>
		/// The inventory asset of a part prefab, with the given id: its signals, and the properties that the properties tab
		/// lists (basic, then advanced), with the control of each.
		/// </summary>
		static public PartMetadata Metadata(string inId, Part inPrefab, float inCost, SignalMetadata[] inSignals = null, PropertyMetadata[] inBasic = null, PropertyMetadata[] inAdvanced = null)
		{
			PartMetadata meta = StandIn.CreateAsset<PartMetadata>((m) =>
			{
				StandIn.Set(m, "m_Id", inId);
				// The display name key comes from the lowercased id: "DCMotor" gives
				// "parts/dcmotor".
				StandIn.Set(m, "m_DisplayName", new I2.Loc.LocalizedString("parts/" + inId.ToLowerInvariant()));
				StandIn.Set(m, "m_Prefab", inPrefab);
				StandIn.Set(m, "m_Cost", inCost);
				// Every part starts as not paintable; Block switches this on after Metadata
				// returns.
				StandIn.Set(m, "m_IsPaintable", false);
				// A missing array is swapped for an empty one, so the asset never holds null for
				// its property or signal lists.
				StandIn.Set(m, "m_BasicPropertiesMetadata", inBasic ?? new PropertyMetadata[0]);
				StandIn.Set(m, "m_AdvancedPropertiesMetadata", inAdvanced ?? new PropertyMetadata[0]);
				StandIn.Set(m, "m_SignalMetadata", inSignals ?? new SignalMetadata[0]);
			});
			// The asset is named by its id, the same string that builds its display-name key.
			meta.name = inId;
			return meta;
		}

		/// <summary>A property as a part's inspector lists it: the kind of control (the metadata type), the key of the value it edits, its title, then its settings.</summary>
		static private PropertyMetadata Property<T>(string inKey, string inTitle, System.Action<T> inSettings = null) where T : PropertyMetadata
		{
			T meta = StandIn.CreateAsset<T>((m) =>
			{
				StandIn.Set(m, "m_Key", inKey);
				StandIn.Set(m, "m_LocTitle", new I2.Loc.LocalizedString(inTitle));
				// The description uses the same localisation key as the title.
				StandIn.Set(m, "m_LocDescription", new I2.Loc.LocalizedString(inTitle));
				// The settings callback runs after the common key and title fields are set, inside
				// the same creation callback, so it only has to add the fields of its own metadata
				// type.
				inSettings?.Invoke(m);
			});
			// The asset is named after the key it edits, e.g. "maxVelocity".
			meta.name = inKey;
			return meta;
		}

		/// <summary>The part's name, typed in a field.</summary>
		static private PropertyMetadata NameProperty()
		{
			return Property<StringPropertyMetadata>("name", "Name");
		}

		/// <summary>Whether the part works with no signal: a toggle.</summary>
		static private PropertyMetadata AlwaysOnProperty()
		{
			// The key "startOn" matches the Bool("startOn", …) entry that most parts store, so
			// this toggle edits that stored value.
			return Property<AlwaysOnPropertyMetadata>("startOn", "Always On");
		}

		static private PropertyMetadata BoolProperty(string inKey, string inTitle)
		{
			return Property<BoolPropertyMetadata>(inKey, inTitle);
		}

		/// <summary>A value between the given bounds, set with a slider in the given steps.</summary>
		static private PropertyMetadata SliderProperty(string inKey, string inTitle, float inMin, float inMax, float inIncrement)
		{
			// For example, the motor's speed slider runs from 0 to 720 in steps of 10, and its
			// torque slider from 0 to 2000 in steps of 10.
			return Property<FloatPropertyMetadata>(inKey, inTitle, (m) =>
			{
				StandIn.Set(m, "m_MinValue", inMin);
				StandIn.Set(m, "m_MaxValue", inMax);
				StandIn.Set(m, "m_DisplayIncrement", inIncrement);
			});
		}

		/// <summary>
		/// A value whose highest setting grows with the part's size, from the given lowest to the given highest
		/// (a slider from the given minimum; or read only, when it is always at its highest).
		/// </summary>
		static private PropertyMetadata SizedProperty<T>(string inKey, string inTitle, float inLowest, float inHighest, bool inAtMax) where T : PropertyMetadata
		{
			return Property<T>(inKey, inTitle, (m) =>
			{
				StandIn.Set(m, "m_LowestDynamicMax", inLowest);
				StandIn.Set(m, "m_HighestDynamicMax", inHighest);
				StandIn.Set(m, "m_AutoSnapToMaxOnAdjust", inAtMax);
				// Only the slider variant gets a lowest slider value of 0.5; the read-only variant
				// (the piston's force) is left without one.
				if (m is DynamicMaxFloatSliderPropertyMetadata)
					StandIn.Set(m, "m_MinSliderValue", 0.5f);
			});
		}

		/// <summary>The signals of a four-way switch (lights, claws, turrets, bubble machines): toggle, on, off, hold.</summary>
		static public SignalMetadata[] FourWaySignals()
		{
			// Titles map to signal numbers by position: 0 toggle, 1 on, 2 off, 3 hold.
			return Signals("Toggle", "On", "Off", "Hold");
		}

		/// <summary>The signals of a seven-way switch (motors, pistons), by signal number.</summary>
		static public SignalMetadata[] SevenWaySignals()
		{
			// Signal numbers 0 to 6: 0 and 1 are hold, 2 and 3 are toggle, 4 and 5 are on (forward
			// then reverse each time), and 6 is off.
			return Signals("Forward (Hold)", "Reverse (Hold)", "Forward (Toggle)", "Reverse (Toggle)", "Forward (On)", "Reverse (On)", "Off");
		}

		/// <summary>Signal metadata as a part's inspector lists it: each title is the signal of its index.</summary>
		static private SignalMetadata[] Signals(params string[] inTitles)
		{
			SignalMetadata[] signals = new SignalMetadata[inTitles.Length];
			for (int i = 0; i < inTitles.Length; i++)
			{
				// The new value is held as object while its fields are set, then cast back. If
				// SignalMetadata is a value type, this keeps every write on the one boxed copy
				// instead of on temporary copies.
				object signal = new SignalMetadata();
				// The signal number is the title's index in the argument list.
				StandIn.Set(signal, "m_Signal", i);
				StandIn.Set(signal, "m_Title", new I2.Loc.LocalizedString(inTitles[i]));
				signals[i] = (SignalMetadata) signal;
			}
			return signals;
		}

		#endregion // Building blocks

		#region Live parts

		/// <summary>A 1x1x1 block that joins on every face, painted as a box part is.</summary>
		static public PartMetadata Block()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Block", (go) =>
			{
				// With AllFaces in order, the snap ids are 0 right, 1 left, 2 up, 3 down, 4
				// forward and 5 back.
				prefab = MakePart<Part>(go, PartType.Shim, 0.2f, AllFaces);
				PaintedVariants(prefab, Scenes.Child(go, "Mesh"), BlankCube(Vector3.one), null);
			});
			PartMetadata meta = Metadata("Block", prefab, 1);
			// This is set after Metadata, because Metadata always writes false to this field.
			StandIn.Set(meta, "m_IsPaintable", true);
			return meta;
		}

		/// <summary>
		/// A DC motor: its shaft is on its right face (snap 0), the axis it turns; it is held by its other faces. Resized, its
		/// body stretches while its shaft (the anchored end of its mesh, and its arrow) keeps to the middle of its right end.
		/// </summary>
		static public PartMetadata DCMotor()
		{
			Part prefab = null;
			StandIn.CreatePrefab("DCMotor", (go) =>
			{
				// The motor uses MakeBody, not MakePart, so that its six face zones can be built
				// by Face under one "Snaps" child, which MotorShaft later gives a SnapResizer.
				prefab = MakeBody<Part>(go, 0.5f);
				StandIn.Set(prefab, "m_PartType", PartType.Motor);
				GameObject snaps = Scenes.Child(go, "Snaps");
				StandIn.Set(prefab, "m_SnapZones", new SnapZoneBase[] { Face(snaps, 0, 1, Vector3Int.one, 0), Face(snaps, 0, 0, Vector3Int.one, 1),
					Face(snaps, 1, 1, Vector3Int.one, 2), Face(snaps, 1, 0, Vector3Int.one, 3), Face(snaps, 2, 1, Vector3Int.one, 4), Face(snaps, 2, 0, Vector3Int.one, 5) });
				// The keys stored here are the ones the slider and toggle metadata below edit.
				// Their starting values fall within the slider ranges, e.g. force 500 within 0 to
				// 2000.
				AddProperties(prefab, Text("name", "Motor"), Bool("isFlipped", false), Bool("startOn", false),
					Float("force", 500), Float("maxVelocity", 180), Float("accelerationTime", 0),
					Float("brakeTime", 0), Float("brakeForce", 200));
				DCMotor motor = AddControllable<DCMotor>(prefab, 1);
				GameObject arrow = Scenes.Child(go, "Arrow");
				// The arrow sits 0.2 past the right face (x = 0.5), on the shaft's side.
				arrow.transform.localPosition = Vector3.right * 0.7f;
				StandIn.Set(motor, "m_Arrow", arrow.transform);
				StandIn.Set(motor, "m_ArrowSprite", arrow.AddComponent<SpriteRenderer>());
				// This call must come after the arrow is placed, because MotorShaft records the
				// arrow's current local position as its anchored origin.
				MotorShaft(prefab, snaps, arrow.transform);
			});
			return Metadata("DCMotor", prefab, 5, SevenWaySignals(),
				new PropertyMetadata[] { NameProperty(), Property<FlipPropertyMetadata>("isFlipped", "Flip"), AlwaysOnProperty(),
					SliderProperty("maxVelocity", "Speed", 0, 720, 10), SliderProperty("force", "Torque", 0, 2000, 10) },
				new PropertyMetadata[] { SliderProperty("accelerationTime", "Acceleration Time", 0, 5, 0.1f),
					SliderProperty("brakeTime", "Brake Time", 0, 5, 0.1f), SliderProperty("brakeForce", "Brake Force", 0, 2000, 10) });
		}

		/// <summary>
		/// The motor's resizer: its mesh, a body cube with the shaft on its right face (the shaft's vertices anchored), stretched
		/// along with its collider and snap zones; the shaft and its arrow kept to the middle of its right end.
		/// </summary>
		static private void MotorShaft(Part inMotor, GameObject inSnaps, Transform inArrow)
		{
			GameObject mesh = Scenes.Child(inMotor.gameObject, "Mesh");
			MeshFilter filter = mesh.AddComponent<MeshFilter>();
			// Two meshes are merged into one: the body cube and a 0.2 × 0.4 × 0.4 shaft block.
			Mesh body = BlankCube(Vector3.one), shaft = BlankCube(new Vector3(0.2f, 0.4f, 0.4f));
			// Body vertices come first, so every shaft vertex index is offset by the body's vertex
			// count.
			List<Vector3> vertices = new List<Vector3>(body.vertices);
			List<int> shaftVertices = new List<int>();
			List<Vector3> shaftOrigins = new List<Vector3>();
			foreach (Vector3 vertex in shaft.vertices)
			{
				// The index is read before the vertex is added, so it is the index the new vertex
				// will have; with a 24-vertex body, the first shaft vertex is 24.
				shaftVertices.Add(vertices.Count);
				// The shaft is moved 0.6 to the right. The same offset position is stored as its
				// anchored origin, so the resizer starts from where the shaft really is.
				shaftOrigins.Add(vertex + Vector3.right * 0.6f);
				vertices.Add(vertex + Vector3.right * 0.6f);
			}
			List<int> triangles = new List<int>(body.triangles);
			foreach (int index in shaft.triangles)
				triangles.Add(index + body.vertexCount);
			Mesh combined = new Mesh();
			combined.name = "Motor";
			combined.vertices = vertices.ToArray();
			// Each attribute is concatenated body first, then shaft, the same order as the
			// vertices. This keeps uv, normal and colour arrays aligned with vertex indices and of
			// the same length.
			combined.uv = body.uv.Concat(shaft.uv).ToArray();
			combined.normals = body.normals.Concat(shaft.normals).ToArray();
			combined.colors = body.colors.Concat(shaft.colors).ToArray();
			// Triangles are assigned after the vertices, because Unity checks triangle indices
			// against the mesh's current vertex count.
			combined.triangles = triangles.ToArray();
			filter.sharedMesh = combined;
			mesh.AddComponent<MeshRenderer>();

			MotorResizer resizer = inMotor.gameObject.AddComponent<MotorResizer>();
			StandIn.Set(resizer, "m_MeshTransform", mesh.transform);
			StandIn.Set(resizer, "m_UseCubeSymmetry", false);
			StandIn.Set(resizer, "m_Slice", new Bounds(Vector3.zero, Vector3.one * 0.5f));
			StandIn.Set(resizer, "m_MinSize", Vector3Int.one);
			// The motor can be resized from one cell up to ten cells along each axis.
			StandIn.Set(resizer, "m_MaxSize", new Vector3Int(10, 10, 10));
			StandIn.Set(resizer, "m_AnchorPosition", SimpleResizeAnchor.Middle);
			// These two lists are parallel: entry i of the origins is the starting local position
			// of anchored transform i.
			StandIn.Set(resizer, "m_AnchoredTransforms", new Transform[] { inArrow });
			StandIn.Set(resizer, "m_AnchoredTransformsLocalOrigins", new List<Vector3>() { inArrow.localPosition });
			StandIn.Set(resizer, "m_AnchoredMesh", filter);
			// Also parallel: each anchored vertex index pairs with the local origin at the same
			// position in shaftOrigins.
			StandIn.Set(resizer, "m_AnchoredVertexIndices", shaftVertices);
			StandIn.Set(resizer, "m_AnchoredVertexLocalOrigins", shaftOrigins);
			StandIn.Set(inMotor, "m_ResizerComp", resizer);
			// colliders[0] is the "Collider" child made by MakeBody, so the resizer goes on that
			// child, not on the part.
			inMotor.colliders[0].gameObject.AddComponent<BoxColliderResizer>();
			inSnaps.AddComponent<SnapResizer>();
		}

		/// <summary>A battery cell, resizable: its capacity is a cell's for each grid cell of its size.</summary>
		static public PartMetadata Battery()
		{
			GameObject prefab = Box("Battery", typeof(Battery), Vector3Int.one, typeof(ScaleResizer), null, (part) =>
			{
				StandIn.Set(part, "m_PartType", PartType.Battery);
				// Cell capacity 20: the capacity is this value for each grid cell of the battery's
				// size.
				StandIn.Set(part, "m_CellCapacity", 20f);
			});
			// Box returns the GameObject, so the Part is fetched from it for the asset.
			return Metadata("Battery", prefab.GetComponent<Part>(), 3);
		}

		/// <summary>A microcontroller: the robot's script hub.</summary>
		static public PartMetadata Microcontroller()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Microcontroller", (go) => prefab = ScriptHub(go));
			return Metadata("Microcontroller", prefab, 10, null,
				new PropertyMetadata[] { NameProperty(), Property<ScriptHubPropertyMetadata>(ScriptHubPropertiesData.scriptHubDataKey, "Script") });
		}

		/// <summary>An LED: a light and its glow, coloured by its colour property.</summary>
		static public PartMetadata LED()
		{
			Part prefab = null;
			StandIn.CreatePrefab("LED", (go) =>
			{
				prefab = MakePart<Part>(go, PartType.Shim, 0.1f, AllFaces);
				ConfigurableProperties props = AddProperties(prefab, Text("name", "LED"), Bool("startOn", false), Bool("pulse", false), Float("pulseTime", 1));
				// The colour goes straight into the stored data, because none of the entry helpers
				// here has a colour kind.
				props.data.data.Add("color", new Property<Color>(Color.red));
				LED led = AddControllable<LED>(prefab, 0.1f);
				Light light = Scenes.Child(go, "Light").AddComponent<Light>();
				light.intensity = 2;
				// dark until it is turned on: OnPower switches them only when its signal changes against the light
				light.enabled = false;
				SpriteRenderer glow = Scenes.Child(go, "Glow").AddComponent<SpriteRenderer>();
				// The glow starts hidden as well, so it and the light start in the same state.
				glow.enabled = false;
				StandIn.Set(led, "m_Light", light);
				StandIn.Set(led, "m_Glow", glow);
			});
			return Metadata("LED", prefab, 2, FourWaySignals(),
				new PropertyMetadata[] { NameProperty(), AlwaysOnProperty(), BoolProperty("pulse", "Pulse"), SliderProperty("pulseTime", "Pulse Time", 0.1f, 5, 0.1f) });
		}

		/// <summary>A turret: shoots pellets from its front face, out of a pool of its own.</summary>
		static public PartMetadata Turret()
		{
			// The pellet prefab is built first, because the turret stores a reference to it.
			Pellet pellet = StandIn.CreatePrefab("Pellet", (go) =>
			{
				Pellet p = go.AddComponent<Pellet>();
				StandIn.Set(p, "m_RB", go.AddComponent<Rigidbody>());
				// A sphere of radius 0.1 with its own Rigidbody, so each pellet moves by physics.
				go.AddComponent<SphereCollider>().radius = 0.1f;
			}).GetComponent<Pellet>();

			Part prefab = null;
			StandIn.CreatePrefab("Turret", (go) =>
			{
				// Snap 0 is the back face and snap 1 the bottom; the front face stays free for the
				// muzzle.
				prefab = MakePart<Part>(go, PartType.Shim, 0.5f, Vector3.back, Vector3.down);
				AddProperties(prefab, Text("name", "Turret"), Float("power", 1), Bool("startOn", false), Float("emitRate", 5));
				ControllableTurret turret = AddControllable<ControllableTurret>(prefab, 2);
				GameObject muzzle = Scenes.Child(go, "Muzzle");
				// The muzzle sits 0.1 past the front face (z = 0.5), where pellets spawn.
				muzzle.transform.localPosition = Vector3.forward * 0.6f;
				StandIn.Set(turret, "pelletPrefab", pellet);
				StandIn.Set(turret, "m_PelletSpawnPoint", muzzle.transform);
				// At most four pellets in the turret's own pool.
				StandIn.Set(turret, "m_pelletLimit", 4);
			});
			return Metadata("Turret", prefab, 8, FourWaySignals(),
				new PropertyMetadata[] { NameProperty(), AlwaysOnProperty(), SliderProperty("power", "Power", 0.1f, 2, 0.1f), SliderProperty("emitRate", "Fire Rate", 1, 10, 1) });
		}

		/// <summary>A bubble machine: its particle system emits bubbles.</summary>
		static public PartMetadata BubbleMachine()
		{
			Part prefab = null;
			StandIn.CreatePrefab("BubbleMachine", (go) =>
			{
				// The same two joining faces as the turret: snap 0 back, snap 1 bottom.
				prefab = MakePart<Part>(go, PartType.Shim, 0.4f, Vector3.back, Vector3.down);
				AddProperties(prefab, Text("name", "Bubble Machine"), Bool("startOn", false), Float("emitRate", 5), Float("perEmission", 2));
				ControllableBubbleMachine machine = AddControllable<ControllableBubbleMachine>(prefab, 2);
				StandIn.Set(machine, "m_particleSystem", Scenes.Child(go, "Bubbles").AddComponent<ParticleSystem>());
			});
			return Metadata("BubbleMachine", prefab, 6, FourWaySignals(),
				new PropertyMetadata[] { NameProperty(), AlwaysOnProperty(), SliderProperty("emitRate", "Rate", 1, 20, 1), SliderProperty("perEmission", "Bubbles", 1, 10, 1) });
		}

		/// <summary>A propeller: spun about its axis (its left, where a motor's shaft holds it), it pushes along that axis.</summary>
		static public PartMetadata Propeller()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Propeller", (go) =>
			{
				// Only one snap zone, the left face (id 0), where a motor's shaft holds it.
				prefab = MakePart<Part>(go, PartType.Shim, 0.2f, Vector3.left);
				// The Propeller component is not a controllable, so this part has no stored
				// properties, signals or property controls.
				StandIn.Set(go.AddComponent<Propeller>(), "m_Part", prefab);
			});
			PartMetadata meta = Metadata("Propeller", prefab, 4);
			// Like paintability on Block, this flag is written after Metadata has built the asset.
			StandIn.Set(meta, "m_IsDangerous", true);
			return meta;
		}

		/// <summary>
		/// A claw: a multi-part whose base holds what it grabs (the body in its grab zone) and whose two fingers close
		/// on hinges driven by the claw; it joins by the base's back face.
		/// </summary>
		static public PartMetadata Claw()
		{
			JointPreset hinge = StandIn.CreateAsset<JointPreset>((p) =>
			{
				// The hinge rotates only about its local x, within -60° to 60°. The drive has
				// spring 1000, damper 10 and maximum force 50.
				p.angularXMotion = ConfigurableJointMotion.Limited;
				p.lowAngularXLimit = new SerializedSoftJointLimit() { limit = -60 };
				p.highAngularXLimit = new SerializedSoftJointLimit() { limit = 60 };
				p.angularXDrive = new SerializedJointDrive() { positionSpring = 1000, positionDamper = 10, maximumForce = 50 };
			});
			hinge.name = "ClawHinge";

			Part prefab = null;
			StandIn.CreatePrefab("Claw", (go) =>
			{
				// Mass 0, so the claw root gets no collider of its own; it gets the subparts'
				// colliders from SetSubparts.
				MultiPart claw = MakeBody<MultiPart>(go, 0);
				// The claw joins by its back face only, snap id 0.
				StandIn.Set(claw, "m_SnapZones", MakeSnaps(go, new Vector3[] { Vector3.back }));
				Part palm = Subpart(claw, "Base", Vector3.zero, 0.3f);
				Part left = Subpart(claw, "FingerLeft", new Vector3(-0.3f, 0, 0.8f), 0.1f);
				Part right = Subpart(claw, "FingerRight", new Vector3(0.3f, 0, 0.8f), 0.1f);
				// The fingers' joints open about opposite axes (up and down), so one drive angle
				// closes them toward each other.
				MultiPartJoint leftHinge = Hinge(claw, "HingeLeft", palm, left, JointType.Hatch, hinge, Vector3.up);
				MultiPartJoint rightHinge = Hinge(claw, "HingeRight", palm, right, JointType.Hatch, hinge, Vector3.down);
				// The argument order sets the collider order: base first, then left and right
				// finger.
				SetSubparts(claw, palm, left, right);
				StandIn.Set(claw, "m_Joints", new MultiPartJointBase[] { leftHinge, rightHinge });
				// Each of the root's snap zones is bound to the base, so whatever joins the claw
				// joins its base subpart.
				foreach (SnapZoneBase zone in claw.snapZones)
					StandIn.Set(zone, "m_Subpart", palm);

				AddProperties(claw, Text("name", "Claw"), Float("force", 100), Bool("startOn", false));
				Claw controllable = AddControllable<Claw>(claw, 1);
				StandIn.Set(controllable, "m_BasePart", palm);
				// The main grab zone sits on the base's front face and has no joint.
				StandIn.Set(controllable, "m_MainTrigger", ClawZone(palm, null));
				StandIn.Set(controllable, "m_Triggers", new ClawTrigger[] { ClawZone(left, leftHinge), ClawZone(right, rightHinge) });
				StandIn.Set(controllable, "m_ParticlesGrab", Scenes.Child(go, "GrabParticles").AddComponent<ParticleSystem>());
				StandIn.Set(controllable, "m_ParticlesBreak", Scenes.Child(go, "BreakParticles").AddComponent<ParticleSystem>());
				StandIn.Set(controllable, "m_soundAttach", Scenes.Child(go, "AttachSound").AddComponent<SoundPlayOneShot>());
				StandIn.Set(controllable, "m_soundBreak", Scenes.Child(go, "BreakSound").AddComponent<SoundPlayOneShot>());
				// The claw is stored as a Part, because the prefab variable is of the base type.
				prefab = claw;
			});
			return Metadata("Claw", prefab, 12, FourWaySignals(),
				new PropertyMetadata[] { NameProperty(), AlwaysOnProperty(), SliderProperty("force", "Grip Force", 10, 500, 10) });
		}

		/// <summary>
		/// A piston: a multi-part two cells long, whose rod slides out of its barrel on a joint the piston drives;
		/// it joins by the barrel's back face, and resizes along its length.
		/// </summary>
		static public PartMetadata Piston()
		{
			// The slide moves only along the joint's local x, which Hinge turns to face forward.
			JointPreset slide = StandIn.CreateAsset<JointPreset>((p) => p.xMotion = ConfigurableJointMotion.Limited);
			slide.name = "PistonSlide";

			Part prefab = null;
			StandIn.CreatePrefab("Piston", (go) =>
			{
				MultiPart piston = MakeBody<MultiPart>(go, 0);
				StandIn.Set(piston, "m_SnapZones", MakeSnaps(go, new Vector3[] { Vector3.back }));
				Part barrel = Subpart(piston, "Barrel", Vector3.zero, 0.3f);
				// The rod sits one unit in front of the barrel, so the piston spans two cells,
				// matching its 1×1×2 starting size.
				Part rod = Subpart(piston, "Rod", Vector3.forward, 0.1f);
				MultiPartJoint drive = Hinge(piston, "Slide", barrel, rod, JointType.Slider, slide, Vector3.forward);
				SetSubparts(piston, barrel, rod);
				StandIn.Set(piston, "m_Joints", new MultiPartJointBase[] { drive });
				foreach (SnapZoneBase zone in piston.snapZones)
					StandIn.Set(zone, "m_Subpart", barrel);

				ScaleResizer resizer = go.AddComponent<ScaleResizer>();
				StandIn.Set(resizer, "m_MeshTransform", Scenes.Child(go, "Mesh").transform);
				// Only z (the length) is resizable, from 2 to 8 cells, with x and y fixed at 1.
				StandIn.Set(resizer, "m_ResizeMask", AxisMask.Z);
				StandIn.Set(resizer, "m_Size", new Vector3Int(1, 1, 2));
				StandIn.Set(resizer, "m_MinSize", new Vector3Int(1, 1, 2));
				StandIn.Set(resizer, "m_MaxSize", new Vector3Int(1, 1, 8));
				StandIn.Set(piston, "m_ResizerComp", resizer);

				AddProperties(piston, Text("name", "Piston"), Float("force", 200), Float("maxVelocity", 2), Float("accelerationTime", 0),
					Bool("startOn", false), Bool("returnToOrigin", false), Bool("oscillate", false), Bool("mapToInput", false));
				StandIn.Set(AddControllable<Piston>(piston, 1), "m_DriveJoints", new MultiPartJointBase[] { drive });
				// Volumes 2 to 8 match the piston's sizes from 1×1×2 to 1×1×8.
				DynamicPropertiesByResize sized = go.AddComponent<DynamicPropertiesByResize>();
				StandIn.Set(sized, "m_Part", piston);
				StandIn.Set(sized, "m_MinVolume", 2f);
				StandIn.Set(sized, "m_MaxVolume", 8f);
				// "{0}" is a format placeholder, filled in when the message is shown.
				StandIn.Set(sized, "m_Increased", new I2.Loc.LocalizedString("{0} increased"));
				StandIn.Set(sized, "m_Decreased", new I2.Loc.LocalizedString("{0} decreased"));
				StandIn.Set(piston, "m_DynamicResizePropsComp", sized);
				prefab = piston;
			});
			return Metadata("Piston", prefab, 10, SevenWaySignals(),
				new PropertyMetadata[] { NameProperty(), AlwaysOnProperty(), SizedProperty<DynamicMaxFloatSliderPropertyMetadata>("maxVelocity", "Speed", 2, 8, false),
					SizedProperty<DynamicMaxFloatReadOnlyPropertyMetadata>("force", "Force", 200, 800, true),
					BoolProperty("returnToOrigin", "Return To Origin"), BoolProperty("oscillate", "Oscillate") },
				new PropertyMetadata[] { SliderProperty("accelerationTime", "Acceleration Time", 0, 5, 0.1f), BoolProperty("mapToInput", "Map To Input") });
		}

		/// <summary>A sensor part: one cell with the given sensor as its controllable, joining by its back face.</summary>
		static private PartMetadata Sensor<T>(string inId, System.Action<GameObject, T> inBuild, PropertyMetadata[] inMetadata, params ConfigurablePropertiesData.Entry[] inProperties) where T : ControllableBase
		{
			Part prefab = null;
			StandIn.CreatePrefab(inId, (go) =>
			{
				// Every sensor joins by its back face (snap id 0) and weighs 0.1.
				prefab = MakePart<Part>(go, PartType.Shim, 0.1f, Vector3.back);
				AddProperties(prefab, inProperties);
				T sensor = AddControllable<T>(prefab, 0.1f);
				// The build callback runs after the controllable exists, so it can fill the
				// sensor's own fields; a null callback adds nothing.
				inBuild?.Invoke(go, sensor);
			});
			// Sensors cost 3 and have no signals. Their property controls are listed as basic.
			return Metadata(inId, prefab, 3, null, inMetadata);
		}

		/// <summary>A gyroscope: reads its body's spin and turn since going live.</summary>
		static public PartMetadata Gyroscope()
		{
			return Sensor<Gyroscope>("Gyroscope", null, new PropertyMetadata[] { NameProperty() }, Text("name", "Gyroscope"));
		}

		/// <summary>An accelerometer: reads its body's acceleration (gravity left out unless asked for).</summary>
		static public PartMetadata Accelerometer()
		{
			return Sensor<Accelerometer>("Accelerometer", null, GravityProperties(), Text("name", "Accelerometer"), Bool("account_for_gravity", false));
		}

		/// <summary>The properties of a sensor of acceleration: its name, and whether it counts gravity in.</summary>
		static private PropertyMetadata[] GravityProperties()
		{
			return new PropertyMetadata[] { NameProperty(), BoolProperty("account_for_gravity", "Account For Gravity") };
		}

		/// <summary>An IMU: acceleration, spin and turn, with its three spinning rings.</summary>
		static public PartMetadata IMU()
		{
			// Three ring transforms are set, one per axis, each a child of the part, with speeds
			// 90 and 180.
			return Sensor<IMU>("IMU", (go, imu) => StandIn.Set(imu, "m_SpinningParts", new IMU.SpinningParts()
			{
				X = Scenes.Child(go, "RingX").transform,
				Y = Scenes.Child(go, "RingY").transform,
				Z = Scenes.Child(go, "RingZ").transform,
				adjustSpeed = 90,
				spinSpeed = 180
			}), GravityProperties(), Text("name", "IMU"), Bool("account_for_gravity", false));
		}

		/// <summary>A distance sensor: its eye on the front face casts a ray forward; its laser shows the ray.</summary>
		static public PartMetadata DistanceSensor()
		{
			return Sensor<DistanceSensor>("DistanceSensor", (go, sensor) =>
			{
				GameObject eye = Scenes.Child(go, "Eye");
				// The eye sits 0.05 past the front face (z = 0.5).
				eye.transform.localPosition = Vector3.forward * 0.55f;
				StandIn.Set(sensor, "m_SensorEye", eye.transform);
				// The laser is a child of the eye, so it starts where the ray does.
				StandIn.Set(sensor, "m_Laser", Scenes.Child(eye, "Laser").AddComponent<LaserBeam>());
			}, new PropertyMetadata[] { NameProperty(), BoolProperty("visible_laser", "Visible Laser") }, Text("name", "Distance Sensor"), Bool("visible_laser", true));
		}

		/// <summary>A colour sensor: its eye on the front face samples the colour of what it looks at (on the default and level layers, parts drawn on the highlight layer).</summary>
		static public PartMetadata ColorSensor()
		{
			return Sensor<ColorSensor>("ColorSensor", (go, sensor) =>
			{
				GameObject eye = Scenes.Child(go, "Eye");
				eye.transform.localPosition = Vector3.forward * 0.55f;
				StandIn.Set(sensor, "m_SensorEye", eye.transform);
				// << binds tighter than |, so the mask is bit 0 (the default layer) plus the bits
				// of Layers.environment and Layers.highlight.
				StandIn.Set(sensor, "m_LayerMask", (LayerMask) (1 | 1 << Layers.environment | 1 << Layers.highlight));
			}, new PropertyMetadata[] { NameProperty() }, Text("name", "Color Sensor"));
		}

		/// <summary>
		/// A touch sensor: a multi-part whose front plate springs on a slide against its base; pressed in, it reads the spring's force.
		/// </summary>
		static public PartMetadata TouchSensor()
		{
			JointPreset spring = StandIn.CreateAsset<JointPreset>((p) => p.xMotion = ConfigurableJointMotion.Limited);
			spring.name = "TouchSpring";

			Part prefab = null;
			StandIn.CreatePrefab("TouchSensor", (go) =>
			{
				MultiPart sensor = MakeBody<MultiPart>(go, 0);
				StandIn.Set(sensor, "m_SnapZones", MakeSnaps(go, new Vector3[] { Vector3.back }));
				Part body = Subpart(sensor, "Base", Vector3.zero, 0.1f);
				// The plate starts 0.6 forward of the base, just past the base's front face; the
				// slide joint lets it move along that line.
				Part plate = Subpart(sensor, "Plate", Vector3.forward * 0.6f, 0.05f);
				MultiPartJoint joint = Hinge(sensor, "Spring", body, plate, JointType.Slider, spring, Vector3.forward);
				SetSubparts(sensor, body, plate);
				StandIn.Set(sensor, "m_Joints", new MultiPartJointBase[] { joint });
				foreach (SnapZoneBase zone in sensor.snapZones)
					StandIn.Set(zone, "m_Subpart", body);

				// The stored max_force of 10 lies within the slider's range of 1 to 100.
				AddProperties(sensor, Text("name", "Touch Sensor"), Float("max_force", 10));
				TouchSensor touch = AddControllable<TouchSensor>(sensor, 0.1f);
				StandIn.Set(touch, "m_JointReference", joint);
				GameObject top = Scenes.Child(plate.gameObject, "TopEdge");
				// The top edge sits 0.2 forward of the plate's centre. The bottom edge is the
				// plate's own transform, so the sensor measures between the two.
				top.transform.localPosition = Vector3.forward * 0.2f;
				StandIn.Set(touch, "m_TopEdge", top.transform);
				StandIn.Set(touch, "m_BotEdge", plate.transform);
				prefab = sensor;
			});
			return Metadata("TouchSensor", prefab, 3, null, new PropertyMetadata[] { NameProperty(), SliderProperty("max_force", "Max Force", 1, 100, 1) });
		}

		#endregion // Live parts
	}
}
