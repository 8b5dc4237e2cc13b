/*
 * Builds the gadget, gear, sensor and shape parts in code and registers each through Add. Each
 * builder passes a callback to StandIn.CreatePrefab that makes the part with Parts' helpers
 * (MakePart, MakeBody, Subpart, Box, AddProperties, AddControllable) and Scenes.Child. It then
 * writes the part's private fields with StandIn.Set, carrying the built part out through a closure
 * so Metadata can describe it afterward. The gears share Teeth, the ramp uses PlaceVolume and the
 * cockpit Seat, and HandControl builds the hand-pressed controls used by the cockpit's seat button
 * and the record camera's screen. Each call to Teeth also sets the global physics layer matrix.
 */
using Lorbetor.Scripting;
using MassProperties;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The editor's prefabs of the gadget, gear, sensor and shape parts, made in code with blank art: the laser, vacuum,
	/// attractor, force sensor, gears, ramp, cockpit, face screen, camera screen and the record camera.
	/// </summary>
	static public partial class Parts
	{
		static private void RegisterGadgets()
		{
			Add(Laser());
			Add(Vacuum());
			Add(Attractor());
			Add(ForceSensor());
			Add(GearPart());
			Add(RackGearPart());
			Add(RecordCam());
			// A one-cell ramp whose place volume covers its 1×1×1 box.
			Add(Box("Ramp", typeof(Ramp), Vector3Int.one, typeof(RampResizer), null, (part) => PlaceVolume(part, Vector3Int.one)));
			// A 2×1×2 cockpit; Seat adds a ScaleResizer beneath its AnchoredResizer.
			Add(Box("Cockpit", typeof(Cockpit), new Vector3Int(2, 1, 2), typeof(AnchoredResizer), null, (part) => Seat((Cockpit) part)));
			// A plain one-cell Part with the face screen's behaviour added.
			Add(Box("FaceScreen", typeof(Part), Vector3Int.one, null, null, (part) => {
				part.gameObject.AddComponent<Part_FaceScreen>();
				// the eye's shutter animates while live
				Scenes.Child<Animator>(part.gameObject, "Eye").gameObject.AddComponent<Part_Shutter_Eye>();
			}));
			// A 2×1×1 screen that scales with its resizer.
			Add(Box("CameraScreen", typeof(Part), new Vector3Int(2, 1, 1), typeof(ScaleResizer), null, (part) => {
				part.gameObject.AddComponent<CameraScreen>();
				// the screen's canvas keeps the part's size
				CanvasSizeMatcher matcher = Scenes.Child<CanvasSizeMatcher>(part.gameObject, "Screen");
				// The matcher follows the part's own resizer, found on the part, so the canvas
				// follows every resize.
				StandIn.Set(matcher, "m_Resizer", part.GetComponent<ResizerBase>());
				StandIn.Set(matcher, "m_Canvas", Menu.UI<Canvas>(matcher.transform, "Canvas"));
				// The size modifier is set to 100 on both axes.
				StandIn.Set(matcher, "m_SizeModifier", new Vector2(100, 100));
			}));
		}

		/// <summary>A laser: its beam out of the front face, on while its signal holds; coloured by its colour property.</summary>
		static public PartMetadata Laser()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Laser", (go) =>
			{
				// The laser is a Shim part.
				prefab = MakePart<Part>(go, PartType.Shim, 0.2f, Vector3.back, Vector3.down);
				ConfigurableProperties props = AddProperties(prefab, Text("name", "Laser"), Bool("startOn", false));
				// The colour is put straight into the property data under "color", with red as its
				// default.
				props.data.data.Add("color", new Property<Color>(Color.red));
				Laser laser = AddControllable<Laser>(prefab, 0.5f);
				GameObject beam = Scenes.Child(go, "Beam");
				// The beam starts half a unit forward, on the front face of a one-cell part; its
				// line runs 20 units along +z from there.
				beam.transform.localPosition = Vector3.forward * 0.5f;
				LineRenderer line = beam.AddComponent<LineRenderer>();
				line.SetPositions(new Vector3[] { Vector3.zero, Vector3.forward * 20 });
				// The beam stays hidden until the laser turns it on.
				beam.SetActive(false);
				StandIn.Set(laser, "m_Laser", line);
				StandIn.Set(laser, "m_Glow", Scenes.Child(go, "Glow").AddComponent<SpriteRenderer>());
				StandIn.Set(laser, "m_AudioObject", go.AddComponent<Beaudio.AudioObject>());
			});
			return Metadata("Laser", prefab, 6, FourWaySignals(), new PropertyMetadata[] { NameProperty(), AlwaysOnProperty() });
		}

		/// <summary>
		/// A vacuum: its mouth on its right face, a cone of suction ahead of it (the suck zone, sized to the power) that pulls
		/// what its rays hit, and its bag at the mouth that swallows small props; flipped, it blows them back out.
		/// </summary>
		static public PartMetadata Vacuum()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Vacuum", (go) =>
			{
				// The vacuum is a Shim part; its mouth is placed half a unit along +x, on the
				// right face.
				prefab = MakePart<Part>(go, PartType.Shim, 0.6f, Vector3.left, Vector3.down);
				AddProperties(prefab, Text("name", "Vacuum"), Float("power", 5), Bool("startOn", false), Bool("isFlipped", false));
				Vacuum vacuum = AddControllable<Vacuum>(prefab, 2);

				GameObject mouth = Scenes.Child(go, "Mouth");
				mouth.transform.localPosition = Vector3.right * 0.5f;
				// The mouth trigger, 0.6 deep and 0.8 square, is what the bag swallows props
				// through.
				BoxCollider sucked = mouth.AddComponent<BoxCollider>();
				sucked.isTrigger = true;
				sucked.size = new Vector3(0.6f, 0.8f, 0.8f);
				VacuumBag bag = mouth.AddComponent<VacuumBag>();
				StandIn.Set(bag, "vacuum", vacuum);

				GameObject cone = Scenes.Child(go, "SuckZone");
				// Worked example: centred 3 along x and 5 long, the suck zone spans x 0.5 to 5.5,
				// starting exactly at the mouth. The centre marker sits at its far end, 5.5, and
				// the radius marker 1 above it, half the zone's height of 2.
				cone.transform.localPosition = Vector3.right * 3;
				BoxCollider zone = cone.AddComponent<BoxCollider>();
				zone.isTrigger = true;
				zone.size = new Vector3(5, 2, 2);
				GameObject center = Scenes.Child(go, "Center");
				center.transform.localPosition = Vector3.right * 5.5f;
				GameObject radius = Scenes.Child(center, "Radius");
				radius.transform.localPosition = Vector3.up;

				// The stuck sound hangs under the suck zone and plays through its own RSSound.
				GameObject sound = Scenes.Child(cone, "StuckSound");
				VacuumStuckSound stuck = sound.AddComponent<VacuumStuckSound>();
				StandIn.Set(stuck, "m_RSSound", sound.AddComponent<RSSound>());

				StandIn.Set(vacuum, "m_SuckZone", zone);
				StandIn.Set(vacuum, "m_SuckedZoneCollider", sucked);
				StandIn.Set(vacuum, "m_CenterMarker", center.transform);
				StandIn.Set(vacuum, "m_RadiusMarker", radius.transform);
				StandIn.Set(vacuum, "m_SuckPS", Scenes.Child(go, "Suck").AddComponent<ParticleSystem>());
				StandIn.Set(vacuum, "m_BlowPS", Scenes.Child(go, "Blow").AddComponent<ParticleSystem>());
				StandIn.Set(vacuum, "m_VacuumStuckSound", stuck);
				StandIn.Set(vacuum, "m_Bag", bag);
				// The vacuum's rays are not drawn.
				StandIn.Set(vacuum, "m_DebugShowRays", false);
			});
			// Four signal modes, each also in a flipped form, give eight signals.
			return Metadata("Vacuum", prefab, 8, Signals("Toggle", "On", "Off", "Hold", "Flip (Toggle)", "Flip (On)", "Flip (Off)", "Flip (Hold)"),
				new PropertyMetadata[] { NameProperty(), Property<FlipPropertyMetadata>("isFlipped", "Flip"), AlwaysOnProperty(), SliderProperty("power", "Power", 1, 10, 1) });
		}

		/// <summary>
		/// Makes a level's small prop body what a vacuum can take (its bag swallows it live and gives it back): its renderer, hidden
		/// when a duster dusts it, and the dust it sheds then; all back when the level leaves live mode.
		/// </summary>
		static public Vacuumable MakeVacuumable(Rigidbody inBody)
		{
			// The renderer is added here; the collider must already be on the body, since
			// GetComponent returns null when there is none.
			inBody.gameObject.AddComponent<MeshRenderer>();
			Vacuumable vacuumable = inBody.gameObject.AddComponent<Vacuumable>();
			vacuumable.objCollider = inBody.GetComponent<Collider>();
			vacuumable.ps = Scenes.Child<ParticleSystem>(inBody.gameObject, "Dust");
			return vacuumable;
		}

		/// <summary>An attractor: pulls or pushes by its seven-way signal, showing which by its icons.</summary>
		static public PartMetadata Attractor()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Attractor", (go) =>
			{
				prefab = MakePart<Part>(go, PartType.Shim, 0.5f, Vector3.back, Vector3.down);
				AddProperties(prefab, Text("name", "Attractor"));
				Attractor attractor = AddControllable<Attractor>(prefab, 1);
				GameObject attract = Scenes.Child(go, "AttractIcon");
				GameObject repel = Scenes.Child(go, "RepelIcon");
				// Both icons start hidden, and the attractor shows one by its signal.
				attract.SetActive(false);
				repel.SetActive(false);
				StandIn.Set(attractor, "m_AttractIcon", attract);
				StandIn.Set(attractor, "m_RepelIcon", repel);
			});
			return Metadata("Attractor", prefab, 8, SevenWaySignals(), new PropertyMetadata[] { NameProperty() });
		}

		/// <summary>
		/// A force sensor: a multi-part whose plate is held to its base by a slider joint that its preset locks; it reads the force and torque that
		/// the plate's side puts through that joint, in the base's frame. It joins by the base's back face.
		/// </summary>
		static public PartMetadata ForceSensor()
		{
			// The preset asset is left with its fields at their defaults and is only given a name.
			JointPreset locked = StandIn.CreateAsset<JointPreset>((p) => { });
			locked.name = "ForceSensorJoint";

			Part prefab = null;
			StandIn.CreatePrefab("ForceSensor", (go) =>
			{
				MultiPart sensor = MakeBody<MultiPart>(go, 0);
				// Two snap zones, back and front; below, the back one joins the base and the front
				// one the plate, so the sensor attaches by its base.
				StandIn.Set(sensor, "m_SnapZones", MakeSnaps(go, new Vector3[] { Vector3.back, Vector3.forward }));
				Part body = Subpart(sensor, "Base", Vector3.zero, 0.1f);
				// The plate sits half a unit ahead of the base, and the slider joint runs along +z
				// between them.
				Part plate = Subpart(sensor, "Plate", Vector3.forward * 0.5f, 0.05f);
				MultiPartJoint joint = Hinge(sensor, "Joint", body, plate, JointType.Slider, locked, Vector3.forward);
				SetSubparts(sensor, body, plate);
				StandIn.Set(sensor, "m_Joints", new MultiPartJointBase[] { joint });
				StandIn.Set(sensor.snapZones[0], "m_Subpart", body);
				StandIn.Set(sensor.snapZones[1], "m_Subpart", plate);

				AddProperties(sensor, Text("name", "Force Sensor"));
				ForceSensor force = AddControllable<ForceSensor>(sensor, 0.1f);
				StandIn.Set(force, "m_JointReference", joint);
				// Each subpart's first collider is taken as its plate box; each also gets a "Bar"
				// box of its own.
				StandIn.Set(force, "m_PlateA", (BoxCollider) body.colliders[0]);
				StandIn.Set(force, "m_PlateB", (BoxCollider) plate.colliders[0]);
				StandIn.Set(force, "m_BarA", Scenes.Child(body.gameObject, "Bar").AddComponent<BoxCollider>());
				StandIn.Set(force, "m_BarB", Scenes.Child(plate.gameObject, "Bar").AddComponent<BoxCollider>());
				// The weights fall linearly from 1 at 0 to 0 at 1, e.g. 0.75 at 0.25.
				StandIn.Set(force, "m_Weights", AnimationCurve.Linear(0, 1, 1, 0));
				prefab = sensor;
			});
			// The force sensor is given no signal list.
			return Metadata("ForceSensor", prefab, 4, null, new PropertyMetadata[] { NameProperty() });
		}

		/// <summary>
		/// A gear two cells across, turning about its forward axis; its teeth's trigger rings it. Its front and back faces hold
		/// what snaps on them at its axle, their one fixed snap point, where a face of its grid would have none.
		/// </summary>
		static public GameObject GearPart()
		{
			return Box("Gear", typeof(Gear), new Vector3Int(2, 2, 1), null, null, (part) =>
			{
				// The teeth's trigger is 2.2×2.2×0.6, reaching 0.1 past each edge of the 2×2×1
				// gear.
				Teeth((GearBase) part, new Vector3(2.2f, 2.2f, 0.6f), Vector3.zero);
				// Snap zones 4 and 5, the front and back faces, are replaced in place: the grid
				// zone is destroyed, and a FixedSnapZone with the same ID and one snap point at
				// the face's centre goes on the same object and back into the same array slot.
				for (int i = 4; i < 6; i++)
				{
					GameObject face = part.snapZones[i].gameObject;
					Object.DestroyImmediate(part.snapZones[i]);
					FixedSnapZone axle = face.AddComponent<FixedSnapZone>();
					axle.snapID = i;
					StandIn.Set(axle, "m_SnapPoints", new Vector3[] { Vector3.zero });
					part.snapZones[i] = axle;
				}
			});
		}

		/// <summary>A rack: a gear that runs straight along its length (resized along x), its teeth on its front.</summary>
		static public GameObject RackGearPart()
		{
			return Box("RackGear", typeof(RackGear), new Vector3Int(3, 1, 1), typeof(TwoOneResizer), null, (part) =>
			{
				// Only resizing along x is allowed.
				StandIn.Set(part.resizer, "m_ResizeMask", AxisMask.X);
				// The rack's teeth are 3×1×0.3, placed 0.6 forward; the box's front face is at
				// 0.5, so they span z 0.45 to 0.75.
				Teeth((GearBase) part, new Vector3(3, 1, 0.3f), Vector3.forward * 0.6f);
			});
		}

		/// <summary>
		/// The trigger of a gear's teeth: off while the robot is frozen; touching another gear's, they mesh. It is on the gear
		/// layer, which the project's layer matrix lets meet only itself.
		/// </summary>
		static private GameObject Teeth(GearBase inGear, Vector3 inSize, Vector3 inPosition)
		{
			// The Gear layer is set to ignore every layer but itself; each call repeats the same
			// settings, and when no such layer exists NameToLayer gives -1 and the loop does
			// nothing.
			int layer = LayerMask.NameToLayer("Gear");
			for (int i = 0; i < 32 && layer >= 0; i++)
				Physics.IgnoreLayerCollision(layer, i, i != layer);
			GameObject go = Scenes.Child(inGear.gameObject, "Teeth");
			go.layer = layer;
			go.transform.localPosition = inPosition;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = inSize;
			go.AddComponent<GearTrigger>().gear = inGear;
			inGear.trigger = go;
			return go;
		}

		/// <summary>The volume a part is placed by, over its box, following its resizes: a rod snap volume, on the layer a SnapVolume meets.</summary>
		static private void PlaceVolume(Part inPart, Vector3Int inSize)
		{
			GameObject go = Scenes.Child(inPart.gameObject, "PlaceVolume");
			// The volume is put on the rod snap layer.
			go.layer = Layers.rodSnap;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = inSize;
			SnapVolume volume = go.AddComponent<SnapVolume>();
			// The volume's resizer makes it follow the part's resizes.
			go.AddComponent<SnapVolumeResizer>();
			inPart.placeSnapVolume = volume;
		}

		/// <summary>
		/// A cockpit's seat, at its back corner as the cockpit is resized, with the player's scale marker and the button that seats
		/// the VR player; the seat's collider, one of the part's, moves with it.
		/// </summary>
		static private void Seat(Cockpit inCockpit)
		{
			// The AnchoredResizer here is the one Box added for the cockpit.
			AnchoredResizer anchored = (AnchoredResizer) inCockpit.resizer;
			ScaleResizer scale = inCockpit.gameObject.AddComponent<ScaleResizer>();
			StandIn.Set(scale, "m_MeshTransform", inCockpit.transform.Find("Mesh"));
			// The base scale starts at the cockpit's 2×1×2 box and can grow to 6 on each axis.
			StandIn.Set(scale, "m_Size", new Vector3Int(2, 1, 2));
			StandIn.Set(scale, "m_MaxSize", new Vector3Int(6, 6, 6));
			GameObject seat = Scenes.Child(inCockpit.gameObject, "Seat");
			// The seat starts at (0.5, 0, 0.5), and its collider is placed at the same point.
			seat.transform.localPosition = new Vector3(0.5f, 0, 0.5f);
			inCockpit.playerScaleObj = Scenes.Child(seat, "PlayerScale");
			GameObject seatCollider = Scenes.Child(inCockpit.gameObject, "SeatCollider");
			seatCollider.transform.localPosition = seat.transform.localPosition;
			BoxCollider box = seatCollider.AddComponent<BoxCollider>();
			seatCollider.AddComponent<ColliderPositionResizer>();
			Collider body = inCockpit.colliders[0];
			StandIn.Set(inCockpit, "m_Colliders", new Collider[] { body, box });
			// The collider, layer, density and volume lists run in parallel: index 0 is the body,
			// index 1 the seat box. The body's volume is 4 (its 2×1×2 cells) and the seat's is 1,
			// the default 1×1×1 BoxCollider.
			StandIn.Set(inCockpit, "m_ColliderLayer", new int[] { 0, 0 });
			StandIn.Set(inCockpit, "m_Densities", new ColliderDensity[] { inCockpit.densities[0], new ColliderDensity() { Collider = box, Density = 1 } });
			StandIn.Set(inCockpit, "m_ColliderVolumes", new System.Collections.Generic.List<float>() { 4, 1 });
			// The anchored resizer resizes through the scale resizer and keeps the seat anchored
			// as it does, from a local origin of zero.
			StandIn.Set(anchored, "m_BaseResizer", scale);
			StandIn.Set(anchored, "m_AnchoredTransforms", new Transform[] { seat.transform });
			StandIn.Set(anchored, "m_AnchoredTransformsLocalOrigins", new System.Collections.Generic.List<Vector3>() { Vector3.zero });
			StandIn.Set(anchored, "m_sizeStart", new Vector3Int(2, 1, 2));
			// the seat's button, which seats the VR player in the cockpit and again stands them up: over the seat, clear of the
			// cockpit's colliders, which a hand touching or pointing at it near them would hover before it
			UnityEngine.UI.Button sit = HandControl<UnityEngine.UI.Button>(seat.transform, "SeatButton", new Vector2(40, 40));
			// At 0.01 scale the 40-unit button is 0.4 units wide in world space, placed 2.5 above
			// the seat.
			sit.transform.localPosition = new Vector3(0, 2.5f, 0);
			sit.transform.localScale = Vector3.one * 0.01f;
			// The click listener is stored persistently with the prefab, so copies keep it.
			StandIn.AddPersistentListener(sit.onClick, inCockpit.ToggleUI);
		}

		/// <summary>
		/// A control on a part that a VR hand presses by its laser or by touch, as the tablet's fields: its collider (a trigger, which the
		/// part's body does not take as its own) on the VR UI layer, which the desktop hand does not hover. Its image shows it; a toggle's
		/// lit frame shows it on, and a toggle or field is labelled in the player's language.
		/// </summary>
		static private T HandControl<T>(Transform inParent, string inName, Vector2 inSize) where T : UnityEngine.UI.Selectable
		{
			T control = Menu.UI<T>(inParent, inName);
			((RectTransform) control.transform).sizeDelta = inSize;
			// The control's own Image serves as its target graphic.
			control.targetGraphic = control.gameObject.AddComponent<UnityEngine.UI.Image>();
			if (control is UnityEngine.UI.Toggle toggle)
			{
				// A toggle's lit image fills the control and serves as its on graphic.
				toggle.graphic = Menu.UI<UnityEngine.UI.Image>(control.transform, "Lit");
				Scenes.Fill(toggle.graphic.transform);
			}
			// Buttons get no label; toggles and fields get one over the left half, looked up by a
			// term such as "recordcam/FOV" for the field named "FOV".
			if (!(control is UnityEngine.UI.Button))
			{
				TMPro.TextMeshProUGUI label = Menu.UI<TMPro.TextMeshProUGUI>(control.transform, "Label");
				Scenes.Anchor(label.rectTransform, Vector2.zero, new Vector2(0.5f, 1), Vector2.zero, Vector2.zero);
				label.gameObject.AddComponent<I2.Loc.Localize>().Term = "recordcam/" + inName;
			}
			Scenes.TargetableField(control);
			// TargetableField is expected to have added the BoxCollider fetched here.
			control.GetComponent<BoxCollider>().isTrigger = true;
			control.gameObject.layer = Layers.vrUI;
			return control;
		}

		/// <summary>
		/// The record camera: one per game (a singleton part, taken from its own button), a desktop and a VR camera, and its
		/// screen of settings (orbit, distance, field of view) with a toggle for each of its modes, which a VR hand presses.
		/// </summary>
		static public PartMetadata RecordCam()
		{
			Part prefab = null;
			StandIn.CreatePrefab("RecordCam", (go) =>
			{
				// Made as a RecordCam part, with a SingletonPart that shares its Grabbable with a
				// Shrinkable.
				prefab = MakePart<Part>(go, PartType.RecordCam, 0.2f, Vector3.down);
				SingletonPart singleton = go.AddComponent<SingletonPart>();
				Grabbable grab = go.AddComponent<Grabbable>();
				StandIn.Set(singleton, "m_Grabbable", grab);
				// trashed as a part is, shrunk in the trash's zone in the hand's grab
				Shrinkable shrink = go.AddComponent<Shrinkable>();
				StandIn.Set(shrink, "m_Grabbable", grab);
				StandIn.Set(singleton, "m_Shrinkable", shrink);
				StandIn.Set(singleton, "m_Part", prefab);
				RecordCam cam = go.AddComponent<RecordCam>();
				cam.cam_desktop = Scenes.Child(go, "DesktopCamera").AddComponent<Camera>();
				cam.cam_vr = Scenes.Child(go, "VRCamera").AddComponent<Camera>();

				// its screen above it, clear of its body
				RectTransform screen = Menu.UI(go.transform, "Screen");
				// Worked example: at 0.005 scale the 200×250 screen is 1×1.25 units, and its
				// centre sits 1.25 above the part.
				screen.localPosition = Vector3.up * 1.25f;
				screen.localScale = Vector3.one * 0.005f;
				screen.sizeDelta = new Vector2(200, 250);
				screen.gameObject.AddComponent<Canvas>();
				RecordCamScreen settings = screen.gameObject.AddComponent<RecordCamScreen>();
				// Every control on the screen is one 180×24 row.
				Vector2 row = new Vector2(180, 24);
				settings.orbitLerp = HandControl<UnityEngine.UI.InputField>(screen, "OrbitLerp", row);
				settings.orbitSpeed = HandControl<UnityEngine.UI.InputField>(screen, "OrbitSpeed", row);
				settings.orbitDistance = HandControl<UnityEngine.UI.InputField>(screen, "OrbitDistance", row);
				settings.fov = HandControl<UnityEngine.UI.InputField>(screen, "FOV", row);
				// a toggle for each of the camera's modes, under its fields
				StandIn.AddPersistentListener<bool>(HandControl<UnityEngine.UI.Toggle>(screen, "Orbit", row).onValueChanged, settings.Orbit);
				StandIn.AddPersistentListener<bool>(HandControl<UnityEngine.UI.Toggle>(screen, "ShowPlayer", row).onValueChanged, settings.ShowPlayer);
				StandIn.AddPersistentListener<bool>(HandControl<UnityEngine.UI.Toggle>(screen, "FollowPlayer", row).onValueChanged, settings.FollowPlayer);
				StandIn.AddPersistentListener<bool>(HandControl<UnityEngine.UI.Toggle>(screen, "LookAtRobot", row).onValueChanged, settings.LookAtRobot);
				// The eight controls are laid out by name in the order given, fields first.
				Scenes.Line(screen, new Vector2(0.5f, 1), new Vector2(0, -20), new Vector2(0, -30), row, "OrbitLerp", "OrbitSpeed", "OrbitDistance", "FOV", "Orbit", "ShowPlayer", "FollowPlayer", "LookAtRobot");
			});
			// Metadata is given 0 and then marked as a singleton.
			PartMetadata meta = Metadata("RecordCam", prefab, 0);
			StandIn.Set(meta, "m_IsSingleton", true);
			return meta;
		}
	}
}
