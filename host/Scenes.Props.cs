/*
 * Builds the props level in code. BuildProps makes one root object and hangs each area under it in
 * turn: the robot space and players, the vase, door, course and cafe, then the test row and the
 * sign-up screen. Each builder adds child objects and components and fills their members, either
 * directly or through StandIn.Set under the member's name, with configs loaded from Resources by
 * path. Several steps look up objects that an earlier step made, such as the Playspace, the
 * PropManager and the desktop player's camera controller, so the call order in BuildProps matters.
 * The file also holds public builders that BuildProps does not call directly: the debug console,
 * the version label, the command-tip HUD and the colour sampler.
 */
using Filament.Debugging;
using Filament.Debugging.Internal;
using Lorbetor.Penalty;
using Lorbetor.Scripting;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// A level of props (on the main menu's scene list): its robot space (the Playspace with its live mode),
	/// the damages HUD, a valuable vase that breaks into pieces, the lab door with its handle, the course gadgets
	/// (a button that fires a confetti cannon and calls an elevator, a moving platform, the light slider, a turret),
	/// the cafe (a cup of coffee under a coffee filler and a cream filler), a row of test vases that the `destructible`
	/// debug command thins out, the level's objectives (its rule-script system) and the debug console.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// Builds the whole level under a single Props root; every later builder parents its
		/// objects to this root.
		/// </summary>
		static private void BuildProps(Scene scene)
		{
			GameObject root = new GameObject("Props");
			root.AddComponent<PreloadController>();
			root.AddComponent<InventoryPreloader>();
			// The robot space comes first because BuildLevelPlayers finds the Playspace under root
			// to hand it the ChallengeManager; without it that lookup finds nothing.
			BuildRobotSpace(root);
			PlayerManager players = BuildLevelPlayers(root, "Props");
			// The objectives are registered in a fixed order, and the level's metadata names them
			// by the ids that this order yields.
			BuildObjectives(root);

			BuildDamagesHUD(root);
			// The vase is worth 25, breaks past a limit of 5 and splits into 2 pieces, each a box
			// 0.5 wide at local x -0.25 and 0.25.
			DestructibleObject vase = BuildDestructible(root, "Vase", new Vector3(2, 0, 0), 25f, 5f, 2);
			// The vase's Pieces child is inactive, and GetComponentInChildren skips inactive
			// objects by default, so the Rigidbody found here is the intact body on Full.
			Parts.MakeVacuumable(vase.GetComponentInChildren<Rigidbody>());
			BuildDoor(root);
			BuildCourse(root);
			BuildCafe(root);
			BuildLivingRoom(root);
			// Passing true lets the lookup reach the DesktopPlayer even while its object is
			// inactive; the disco corner gets that player's camera controller object.
			BuildDiscoCorner(root, players.GetComponentInChildren<DesktopPlayer>(true).cameraController.gameObject);

			// The prop manager step comes after the builders above because it looks up the
			// PropManager that already sits under root instead of making one.
			BuildPropManager(root, vase);

			// The row object carries DestructibleObjectsTest and parents three test vases at world
			// (0,0,3), (1,0,3) and (2,0,3), each worth 5 with a break limit of 5 and 2 pieces.
			DestructibleObjectsTest row = Child<DestructibleObjectsTest>(root, "DestructibleTest");
			for (int i = 0; i < 3; i++)
				BuildDestructible(row.gameObject, "TestVase" + i, new Vector3(i, 0, 3), 5f, 5f, 2);

			BuildEmailSignUp(root);
		}

		/// <summary>
		/// The players of a level, with the desktop screen and the screens that the challenges have (the objectives with their Done, the results;
		/// the play and stop buttons take the level live and back), and the level's ChallengeManager, which starts the player once the level is loaded (its metadata in Resources/Challenges).
		/// </summary>
		static private PlayerManager BuildLevelPlayers(GameObject inRoot, string inLevel)
		{
			// The ChallengeManager gets its own InitCamera child, the shared progression config,
			// and fallback metadata from Challenges/<level>, which is Challenges/Props for this
			// level.
			ChallengeManager manager = Child<ChallengeManager>(inRoot, "ChallengeManager");
			StandIn.Set(manager, "m_InitCamera", Child<Camera>(manager.gameObject, "InitCamera"));
			StandIn.Set(manager, "m_ProgressionConfig", Resources.Load<ProgressionConfig>("Progression/ProgressionConfig"));
			StandIn.Set(manager, "m_FallbackMetadata", Resources.Load<ChallengeMetadata>("Challenges/" + inLevel));
			// The Playspace is found under root, so the robot space must already be built before
			// this line runs.
			StandIn.Set(inRoot.GetComponentInChildren<Playspace>(), "m_ChallengeManager", manager);

			PlayerManager players = BuildPlayers();
			DesktopPlayer desktop = players.GetComponentInChildren<DesktopPlayer>(true);
			BuildDesktopScreen(inRoot, desktop);
			// The challenge screens are added to the desktop UI before LayOutDesktopScreen runs,
			// so the layout step sees every screen.
			Challenge.BuildScreens(desktop.UI);
			LayOutDesktopScreen(desktop.UI);
			return players;
		}

		/// <summary>
		/// The level's objectives on its rule-script system, kept by its objectives manager: a required one (the espresso valve's rule table
		/// completes it), a secret one (the cup's rule table completes it when the cup turns to cream) and a penalty that counts the objects
		/// the robot breaks. The level's metadata (Resources/Challenges/Props) lists the first two by their ids.
		/// </summary>
		static private void BuildObjectives(GameObject inRoot)
		{
			// The rule-script system is built first, under a RuleScript child, before any
			// objective entity is made; the id string is passed as it stands.
			BuildRuleScriptSystem(Child(inRoot, "RuleScript"), inRoot, "0b6d4e1a-93c2-4f57-8e1d-5a7c2f9b3d40");

			Child<ObjectivesManager>(inRoot, "Objectives");
			// The penalty manager takes the shared global penalty list from
			// Penalty/GlobalPenaltyList.
			StandIn.Set(Child<PenaltyManager>(inRoot, "Penalties"), "m_GlobalPenaltyList", Resources.Load<GlobalPenaltyList>("Penalty/GlobalPenaltyList"));
			// The main objective has a single tier, ranked by the RankComplete config.
			RSTieredObjective main = Objective<RSTieredObjective>("MakeCoffee", RSObjectiveType.Required);
			StandIn.Set(main, "m_Tiers", new RSObjectiveRankInfo[] { Rank("RankComplete") });
			// The secret objective is optional; it holds RankSecret as its incomplete rank and
			// RankComplete as its complete rank.
			RSBoolObjective secret = Objective<RSBoolObjective>("SecretCup", RSObjectiveType.Optional);
			StandIn.Set(secret, "m_IncompleteRank", Rank("RankSecret"));
			StandIn.Set(secret, "m_CompleteRank", Rank("RankComplete"));
			// The breakage penalty is the only one of the three objectives given a rule table
			// here, Props/Breakage.
			RSCounterObjective breakage = Objective<RSCounterObjective>("Breakage", RSObjectiveType.Penalty, "Props/Breakage");
			// The music takes the two objective components made just above, so it must be built
			// after them.
			BuildAdaptiveMusic(inRoot, main, breakage);
		}

		/// <summary>The level's music: its edit, live, moving, penalty and win tracks and the penalty's hit, turned up and down by the main objective and the breakage counter.</summary>
		static private void BuildAdaptiveMusic(GameObject inRoot, RSTieredObjective inMain, RSCounterObjective inPenalty)
		{
			AdaptiveMusic music = Child<AdaptiveMusic>(inRoot, "AdaptiveMusic");
			// Each track is a separate AudioSource child of the music object, named after its
			// role.
			music.music_track_editMode = MusicTrack(music, "EditMode");
			music.music_track_liveMode = MusicTrack(music, "LiveMode");
			music.music_track_moving = MusicTrack(music, "Moving");
			music.music_track_penalty = MusicTrack(music, "Penalty");
			music.music_track_win = MusicTrack(music, "Win");
			music.music_penaltyHit = MusicTrack(music, "PenaltyHit");
			music.rs_mainObjective = inMain;
			music.rs_penaltyObjective = inPenalty;
		}

		/// <summary>
		/// Makes one named AudioSource child of the music object, holding a new clip of the same
		/// name with length 60, set to loop and at volume 0, so every track starts silent until
		/// AdaptiveMusic raises it.
		/// </summary>
		static private AudioSource MusicTrack(AdaptiveMusic inMusic, string inName)
		{
			AudioSource track = Child<AudioSource>(inMusic.gameObject, inName);
			track.clip = new AudioClip() { name = inName, length = 60 };
			track.loop = true;
			track.volume = 0;
			return track;
		}

		/// <summary>An objective's rank, drawn as its config in Resources/Objectives says.</summary>
		static private RSObjectiveRankInfo Rank(string inConfig)
		{
			// Resources.Load returns null for an unknown path, so a missing Objectives/<name>
			// config leaves the rank without a config.
			RSObjectiveRankInfo rank = new RSObjectiveRankInfo();
			StandIn.Set(rank, "m_RankConfig", Resources.Load<RSObjectiveRankConfig>("Objectives/" + inConfig));
			return rank;
		}

		/// <summary>
		/// An objective's entity, its description the term objectives/Name. Its id is the one the rule-script system gives it as it
		/// registers (RSEntityMgr.RegisterEntity), in the level's order; the level's metadata names its objectives by these ids.
		/// </summary>
		static private T Objective<T>(string inName, RSObjectiveType inType, string inTable = null) where T : RSObjective
		{
			// ScriptEntity makes the named entity object and is passed inTable as given, which is
			// null for the first two objectives; the objective component goes on that object.
			T objective = ScriptEntity(inName, inTable).AddComponent<T>();
			RSObjectiveInfo info = new RSObjectiveInfo();
			StandIn.Set(info, "m_Type", inType);
			// The description term is built from the name, so the MakeCoffee objective uses the
			// term objectives/MakeCoffee.
			StandIn.Set(info, "m_LocDescription", new I2.Loc.LocalizedString("objectives/" + inName));
			StandIn.Set(objective, "m_Info", info);
			return objective;
		}

		/// <summary>The level's props as the prop manager holds them: the vase, a prop of the props database (Resources/Inventory/PropsDatabase), whose collider names it.</summary>
		static private void BuildPropManager(GameObject inRoot, DestructibleObject inVase)
		{
			// The Prop goes on the vase's root beside its DestructibleObject and takes the Vase
			// metadata from Inventory/Props.
			Prop prop = inVase.gameObject.AddComponent<Prop>();
			StandIn.Set(prop, "m_Metadata", Resources.Load<PropMetadata>("Inventory/Props/Vase"));
			// Passing true includes inactive children, so the list holds the Full box plus both
			// pieces' boxes, giving 3 colliders for a 2-piece vase.
			StandIn.Set(prop, "m_ColliderList", new List<Collider>(inVase.GetComponentsInChildren<Collider>(true)));
			// The rigidbody refs pair the detector on Full with the pieces component; the pieces
			// sit on an inactive object, which is why both lookups pass true.
			StandIn.Set(prop, "m_RigidbodyManagerRefs", new Algebraic.RigidBodyManagerRefsOption(new Algebraic.RigidBodyManagerRefsOption.Refs() {
				destructibleObjs = new List<DestructibleObjectDetector>() { inVase.GetComponentInChildren<DestructibleObjectDetector>(true) },
				pieces = new List<DestructibleObjectPieces>() { inVase.GetComponentInChildren<DestructibleObjectPieces>(true) } }, true));
			// Both renderer options are new, empty option objects.
			StandIn.Set(prop, "m_OtherRenderers", new Algebraic.OtherRenderersOption());
			StandIn.Set(prop, "m_LorbetorRenderers", new Algebraic.LorbetorMaterialOption());

			// The PropManager must already exist under root (true also reaches inactive ones); the
			// scene lists only the vase as a prop, and its impact trigger lists are empty arrays
			// rather than null.
			PropManager manager = inRoot.GetComponentInChildren<PropManager>(true);
			StandIn.Set(manager, "m_Database", Resources.Load<PropsDatabase>("Inventory/PropsDatabase"));
			StandIn.Set(manager, "m_PropsInScene", new Prop[] { prop });
			StandIn.Set(manager, "m_CollisionTriggersInScene", new Impact.Triggers.ImpactCollisionTrigger3D[0]);
			StandIn.Set(manager, "m_SlideTriggersInScene", new Impact.Triggers.ImpactSlideAndRollTrigger3D[0]);
		}

		/// <summary>
		/// The debug console: its panel (hidden until the console's key opens it, a screen overlay) with a command line (a keyboard
		/// field, focused when the console opens) and its submit button beside it; the command component, which runs the line
		/// as its edit ends, stays on the console itself, active while the panel hides, as does the player log beside it.
		/// </summary>
		static public DebugConsole BuildDebugConsole(GameObject inRoot)
		{
			GameObject console = Child(inRoot, "DebugConsole");
			// ScreenCanvas makes the UI Panel its own screen overlay, and that panel's GameObject
			// is the part that is shown and hidden.
			GameObject panel = ScreenCanvas(Menu.UI(console.transform, "Panel").gameObject).gameObject;
			KeyboardField field = BuildKeyboardField(panel, "CommandLine", Keyboard.Mode.Standard, string.Empty);
			KeyboardDebugCommandComponent command = console.AddComponent<KeyboardDebugCommandComponent>();
			StandIn.Set(command, "m_InputField", field);
			Button submit = Menu.UI<Button>(field.transform, "Submit");
			// The button is anchored at the field's right middle, offset 60 with width 100, so it
			// spans from 10 to 110 past the field's right edge.
			Place(submit.transform, new Vector2(1, 0.5f), new Vector2(60, 0), new Vector2(100, 30));
			StandIn.Set(command, "m_SubmitButton", submit);
			// ToggleButton on the submit object drives that button's Label text and its On and Off
			// images.
			ToggleButton look = submit.gameObject.AddComponent<ToggleButton>();
			StandIn.Set(look, "m_Button", submit);
			StandIn.Set(look, "m_Text", Child<Text>(submit.gameObject, "Label"));
			StandIn.Set(look, "m_OnGraphic", Child<Image>(submit.gameObject, "On"));
			StandIn.Set(look, "m_OffGraphic", Child<Image>(submit.gameObject, "Off"));
			// The debug tools are built into the panel while it is still active, and then the
			// panel is hidden in one step, which hides them with it.
			BuildDebugTools(panel);
			panel.SetActive(false);
			// The player log goes on the console object, not on the panel, so hiding the panel
			// does not hide it.
			BuildPlayerLog(console);

			// DebugConsole is added last, once the panel and its contents exist, and holds the
			// panel it shows and hides.
			DebugConsole debug = console.AddComponent<DebugConsole>();
			StandIn.Set(debug, "m_Panel", panel);
			return debug;
		}

		/// <summary>The HUD's damages tag: a bar that drops in, a swinging tag with the total, and the amounts that float up.</summary>
		static public DamagesUI BuildDamagesHUD(GameObject inRoot)
		{
			// The HUD canvas is a new child named HUD; the damages tag, the floating pool and the
			// Amount template all hang from it.
			GameObject canvas = Child<Canvas>(inRoot, "HUD").gameObject;
			GameObject go = Child(canvas, "Damages");
			DamagesUI damages = go.AddComponent<DamagesUI>();
			damages.bar = Child(go, "Bar");
			damages.tagRigidbody = Child<Rigidbody>(go, "Tag");
			// The total text sits on the Tag rigidbody's object, so it moves with the swinging
			// tag.
			damages.damageTotal = Child<Text>(damages.tagRigidbody.gameObject, "Total");
			damages.poolRoot = Child(canvas, "FloatingPool").transform;
			// The floating pool root starts inactive.
			damages.poolRoot.gameObject.SetActive(false);

			// Amount is a single text placed 40 units above the canvas centre, wrapped in
			// FloatingText and started inactive; DamagesUI receives it as damageAmount.
			Text amount = Child<Text>(canvas, "Amount");
			amount.transform.localPosition = new Vector3(0, 40, 0);
			FloatingText floating = amount.gameObject.AddComponent<FloatingText>();
			StandIn.Set(floating, "m_Text", amount);
			amount.gameObject.SetActive(false);
			damages.damageAmount = floating;
			return damages;
		}

		/// <summary>A destructible prop: its whole body (which breaks on a hard enough hit) and its pieces, shown once it breaks.</summary>
		static public DestructibleObject BuildDestructible(GameObject inRoot, string inName, Vector3 inPosition, float inValue, float inBreakLimit, int inPieces)
		{
			GameObject go = Child(inRoot, inName);
			// The position is set as a world position after parenting, so the object lands at
			// inPosition whatever the parent's transform is.
			go.transform.position = inPosition;
			DestructibleObject obj = go.AddComponent<DestructibleObject>();
			obj.damageAmount = inValue;
			obj.breakLimit = inBreakLimit;

			// Full is the intact body: a Rigidbody, a box collider, a LiveRigidbody that holds
			// that body, and a detector that points back at the DestructibleObject.
			GameObject full = Child(go, "Full");
			Rigidbody fullBody = full.AddComponent<Rigidbody>();
			full.AddComponent<BoxCollider>();
			StandIn.Set(full.AddComponent<LiveRigidbody>(), "m_Rigidbody", fullBody);
			DestructibleObjectDetector detector = full.AddComponent<DestructibleObjectDetector>();
			detector.obj = obj;

			GameObject broken = Child(go, "Pieces");
			DestructibleObjectPieces pieces = broken.AddComponent<DestructibleObjectPieces>();
			// A count of 0 gives an empty handle array and no piece objects; a negative count
			// throws when the array is created.
			DestructibleObjectPieces.RBHandle[] handles = new DestructibleObjectPieces.RBHandle[inPieces];
			for (int i = 0; i < inPieces; i++)
			{
				Rigidbody piece = Child<Rigidbody>(broken, "Piece" + i);
				// The pieces split the unit width evenly along x: each box is 1/inPieces wide and
				// centred at (i + 0.5)/inPieces - 0.5, so 2 pieces sit at -0.25 and 0.25, and 4
				// sit at -0.375, -0.125, 0.125 and 0.375.
				piece.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f / inPieces, 1, 1);
				piece.transform.localPosition = new Vector3((i + 0.5f) / inPieces - 0.5f, 0, 0);
				// Each handle records its piece's body together with the starting local position
				// and rotation set just above.
				handles[i] = new DestructibleObjectPieces.RBHandle() { rigidbody = piece, localPosition = piece.transform.localPosition, localRotation = piece.transform.localRotation };
			}
			StandIn.Set(pieces, "m_Bodies", handles);
			// Pieces starts inactive, so only the intact body is present in the scene at first.
			broken.SetActive(false);

			// The DestructibleObject holds both halves: the detector as the full object and the
			// pieces component as the destroyed one.
			StandIn.Set(obj, "m_FullObj", detector);
			StandIn.Set(obj, "m_DestroyedObj", pieces);
			return obj;
		}

		/// <summary>The lab door: a hinged door body and the handle that opens it once turned past its angle.</summary>
		static public DoorHandle BuildDoor(GameObject inRoot)
		{
			GameObject frame = Child(inRoot, "LabDoor");
			// The frame of the lab door sits at world (0,0,5).
			frame.transform.position = new Vector3(0, 0, 5);
			Rigidbody door = Child<Rigidbody>(frame, "Door");
			// The door body is a 1 by 2 by 0.1 box; the door and its handle share layer 23.
			door.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 0.1f);
			door.gameObject.layer = 23;

			GameObject handle = Child(door.gameObject, "Handle");
			// The handle is a child of the door body, so it moves with the door; it sits 0.4 to
			// the side and 0.1 in front, turned 180 degrees about z.
			handle.transform.localPosition = new Vector3(0.4f, 0, -0.1f);
			handle.transform.localEulerAngles = new Vector3(0, 0, 180);
			handle.layer = 23;
			handle.AddComponent<Rigidbody>();
			handle.AddComponent<BoxCollider>();
			// DoorHandle gets the door's Rigidbody as doorRb, while the handle keeps its own
			// Rigidbody and box.
			DoorHandle doorHandle = handle.AddComponent<DoorHandle>();
			doorHandle.doorRb = door;
			return doorHandle;
		}

		/// <summary>
		/// The course: a button whose event fires the confetti cannon and whose press calls the elevator to its other floor,
		/// a platform moving to its target and back, the slider that dims the lights, and a turret firing pellets.
		/// </summary>
		static private void BuildCourse(GameObject inRoot)
		{
			GameObject course = Child(inRoot, "Course");
			// All course objects are placed relative to this root at world (0,0,-10).
			course.transform.position = new Vector3(0, 0, -10);

			Course_ConfettiCannon cannon = Child<Course_ConfettiCannon>(course, "ConfettiCannon");
			cannon.particles = cannon.gameObject.AddComponent<ParticleSystem>();

			Course_Elevator elevator = Child<Course_Elevator>(course, "Elevator");
			// Floor0 stays at the course origin and Floor1 sits 5 units above it; the elevator
			// starts at index 0.
			elevator.floors = new Transform[] { Child(course, "Floor0").transform, Child(course, "Floor1").transform };
			elevator.floors[1].localPosition = new Vector3(0, 5, 0);
			elevator.currentFloor = 0;

			Course_Button button = Child<Course_Button>(course, "Button");
			button.gameObject.AddComponent<BoxCollider>();
			button.gameObject.AddComponent<MeshRenderer>();
			button.matOff = new Material(Shader.Find("Standard")) { name = "ButtonOff" };
			button.matOn = new Material(Shader.Find("Standard")) { name = "ButtonOn" };
			// The button starts showing matOff; both materials use the Standard shader and differ
			// only by name here.
			button.GetComponent<Renderer>().sharedMaterial = button.matOff;
			button.elevatorBase = elevator;
			// The floor and otherFloor values 0 and 1 are indices into the elevator's two-entry
			// floors array.
			button.floor = 0;
			button.otherFloor = 1;
			// toggleGameobjectState is set to an empty array rather than left null.
			button.toggleGameobjectState = new GameObject[0];
			button.buttonEvent = new UnityEngine.Events.UnityEvent();
			// The cannon is hooked up as a runtime listener, so pressing the button fires it.
			button.buttonEvent.AddListener(cannon.ShootParticles);

			// a button that only the keycard presses (it reads what comes into its zone), and the keycard beside it
			Course_Button keycardButton = Child<Course_Button>(course, "KeycardButton");
			keycardButton.transform.localPosition = new Vector3(-4, 0, 0);
			// Unlike the plain button, this button's collider is a trigger.
			keycardButton.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			keycardButton.needsKeycard = true;
			keycardButton.toggleGameobjectState = new GameObject[0];
			keycardButton.buttonEvent = new UnityEngine.Events.UnityEvent();
			keycardButton.buttonEvent.AddListener(cannon.ShootParticles);
			Course_Keycard keycard = Child<Course_Keycard>(course, "Keycard");
			// The keycard sits 3 units forward of its button at (-4,0,3), as a 0.1 by 0.5 by 0.3
			// box with its own Rigidbody.
			keycard.transform.localPosition = new Vector3(-4, 0, 3);
			keycard.gameObject.AddComponent<Rigidbody>();
			keycard.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.5f, 0.3f);

			GameObject moving = Child(course, "MovingPlatform");
			Course_MovingPlatform platform = moving.AddComponent<Course_MovingPlatform>();
			platform.platform = Child<Rigidbody>(moving, "Platform");
			// The platform body is kinematic; its target sits 4 units along x from the
			// MovingPlatform object, and the platform moves at speed 2.
			platform.platform.isKinematic = true;
			platform.targetPosition = Child(moving, "Target").transform;
			platform.targetPosition.localPosition = new Vector3(4, 0, 0);
			platform.speed = 2;

			GameObject sliderGO = Child(course, "LightSlider");
			Course_Slider slider = sliderGO.AddComponent<Course_Slider>();
			ConfigurableJoint joint = Child<ConfigurableJoint>(sliderGO, "Slide");
			// A linear limit of 0.5 bounds how far the slide joint travels.
			joint.linearLimit = new SoftJointLimit() { limit = 0.5f };
			slider.slider = joint;
			slider.light1 = Child<Light>(sliderGO, "Light1");
			// The two lights start at intensities 20 and 40, with LampOn active and LampOff
			// inactive, so the slider starts in its lit state.
			slider.light1.intensity = 20;
			slider.light2 = Child<Light>(sliderGO, "Light2");
			slider.light2.intensity = 40;
			slider.lightOn = Child(sliderGO, "LampOn");
			slider.lightOff = Child(sliderGO, "LampOff");
			slider.lightOff.SetActive(false);
			slider.otherlights = new GameObject[] { Child(sliderGO, "RoomLight") };
			// RoomLight is the one other light the slider controls, and its dimmed colour is
			// black.
			slider.dimmedColor = Color.black;

			// the turret stands aside from the button, which its pellets would hit
			Course_Turret turret = Child<Course_Turret>(course, "Turret");
			// The turret sits at (3,0,-3) from the course root.
			turret.transform.localPosition = new Vector3(3, 0, -3);
			turret.turret = Child(turret.gameObject, "Barrel").transform;
			// The pellet prefab is a sphere with mass 0.5.
			turret.projectile = StandIn.CreatePrefab("Pellet", (p) =>
			{
				p.AddComponent<Rigidbody>().mass = 0.5f;
				p.AddComponent<SphereCollider>();
			});
			// The turret has at most 3 projectiles, a firing frequency of 0.5 and a firing force
			// of 10.
			turret.projectileLimit = 3;
			turret.firingFrequency = 0.5f;
			turret.firingForce = 10;

			// The course platforms get the elevator made above.
			BuildCoursePlatforms(course, elevator);
		}

		/// <summary>The cafe: a cup of coffee, a coffee filler and a cream filler (trigger zones under their spouts, beside the cup).</summary>
		static private void BuildCafe(GameObject inRoot)
		{
			GameObject cafe = Child(inRoot, "Cafe");
			// Every cafe object is placed relative to this root at world (10,0,0).
			cafe.transform.position = new Vector3(10, 0, 0);

			GameObject cup = Child(cafe, "Cup");
			cup.AddComponent<Rigidbody>();
			cup.AddComponent<CapsuleCollider>();
			LiquidSpiller spiller = cup.AddComponent<LiquidSpiller>();
			// The cup starts half full (0.5) and has a spill rate of 0.05.
			spiller.fillPercent = 0.5f;
			spiller.spillRate = 0.05f;
			spiller.particlesSpilling = Child<ParticleSystem>(cup, "Spill");
			spiller.particlesSplashing = Child<ParticleSystem>(cup, "Splash");
			spiller.liquidMaterial = Child<MeshRenderer>(cup, "Liquid");
			// Shader.Find returns null when no shader named Liquid is found, and the material is
			// then created without one.
			spiller.liquidMaterial.sharedMaterial = new Material(Shader.Find("Liquid")) { name = "Coffee" };

			// The two fillers sit 2 units either side of the cup along z; the coffee filler gets
			// brown fill and top colours, and the cream filler gets near-white and white.
			BuildFiller(cafe, "CoffeeFiller", new Vector3(0, 0, 2), new Color(0.4f, 0.2f, 0.1f), new Color(0.6f, 0.4f, 0.2f));
			BuildFiller(cafe, "CreamFiller", new Vector3(0, 0, -2), new Color(1f, 1f, 0.9f), new Color(1f, 1f, 1f));
			// The cafe machines step runs after the cup's spiller exists, because it adds its
			// rule-script pieces onto the same cup object.
			BuildCafeMachines(cafe, spiller);
		}

		/// <summary>
		/// The cafe's rule-script pieces: the cup's entity, whose rule table (Resources/RuleTables/Props/Cup) turns its liquid
		/// to cream when a condiment shaker is shaken; the shaker; the espresso machine's valve, whose turns count on its counter
		/// (its rule table, Resources/RuleTables/Props/Espresso, completes the main objective's tier on the first);
		/// and the espresso glass, whose liquid takes the coffee's tint while that counter is above nothing.
		/// </summary>
		static private void BuildCafeMachines(GameObject inCafe, LiquidSpiller inCup)
		{
			GameObject cup = inCup.gameObject;
			StandIn.Set(cup.AddComponent<RSEntity>(), "m_EntityName", "Cup");
			// The rule table copies TableData from the Cup asset, so a missing
			// RuleTables/Props/Cup asset throws here.
			StandIn.Set(cup.AddComponent<RSRuleTable>(), "m_Table", Resources.Load<RSRuleTable>("RuleTables/Props/Cup").TableData);
			// CoffeeCreamHack holds the cup's spiller and one renderer set labelled cream: its own
			// spill and splash particles and a second liquid mesh with a Cream material.
			CoffeeCreamHack cream = cup.AddComponent<CoffeeCreamHack>();
			MeshRenderer creamLiquid = Child<MeshRenderer>(cup, "CreamLiquid");
			creamLiquid.sharedMaterial = new Material(Shader.Find("Liquid")) { name = "Cream" };
			StandIn.Set(cream, "m_Spiller", inCup);
			StandIn.Set(cream, "m_Renderers", new CoffeeCreamHack.LiquidRenderers[] { new CoffeeCreamHack.LiquidRenderers() {
				label = "cream", particlesSpilling = Child<ParticleSystem>(cup, "CreamSpill"), particlesSplashing = Child<ParticleSystem>(cup, "CreamSplash"), liquidMaterial = creamLiquid } });

			// The shaker entity has no rule table (null) and is reparented into the cafe with its
			// local values kept, at (2,1,0).
			GameObject shaker = ScriptEntity("Shaker", null);
			shaker.transform.SetParent(inCafe.transform, false);
			shaker.transform.localPosition = new Vector3(2, 1, 0);
			shaker.AddComponent<Rigidbody>();
			shaker.AddComponent<BoxCollider>();
			StandIn.Set(shaker.AddComponent<CondimentShaker>(), "m_ParticleSystem", Child<ParticleSystem>(shaker, "Pepper"));

			GameObject machine = Child(inCafe, "EspressoMachine");
			machine.transform.localPosition = new Vector3(-2, 1, 0);
			Rigidbody stem = Child<Rigidbody>(machine, "Stem");
			// The stem is kinematic, so the valve's hinge turns about the forward axis against a
			// fixed anchor.
			stem.isKinematic = true;
			GameObject valve = ScriptEntity("EspressoValve", "Props/Espresso");
			valve.transform.SetParent(machine.transform, false);
			HingeJoint hinge = valve.AddComponent<HingeJoint>();
			hinge.axis = Vector3.forward;
			hinge.connectedBody = stem;
			// The counter runs from 0 to 100 and is shared: ValveJoint gets it as m_Counter, and
			// the espresso LiquidMixer reads it as m_rsFillCounter below.
			RSCounter turns = valve.AddComponent<RSCounter>();
			StandIn.Set(turns, "m_InitialValue", 0);
			StandIn.Set(turns, "m_MaxValue", 100);
			ValveJoint valveJoint = valve.AddComponent<ValveJoint>();
			StandIn.Set(valveJoint, "m_HingeJoint", hinge);
			StandIn.Set(valveJoint, "m_Counter", turns);
			StandIn.Set(valveJoint, "m_AudioObject", valve.AddComponent<Beaudio.AudioObject>());

			LiquidMixer espresso = Child<LiquidMixer>(machine, "Espresso");
			espresso.liquidMaterial = Child<MeshRenderer>(espresso.gameObject, "Liquid");
			// The espresso glass starts with a Water material, and its tint colours are the coffee
			// browns.
			espresso.liquidMaterial.sharedMaterial = new Material(Shader.Find("Liquid")) { name = "Water" };
			espresso.tintFillColor = new Color(0.3f, 0.15f, 0.05f);
			espresso.tintTopColor = new Color(0.5f, 0.35f, 0.2f);
			espresso.m_rsFillCounter = turns;
		}

		/// <summary>
		/// Makes a LiquidFiller child as a trigger box at a position local to the cafe, with the
		/// given fill and top colours; every filler gets the same fill rate of 0.1.
		/// </summary>
		static private LiquidFiller BuildFiller(GameObject inCafe, string inName, Vector3 inPosition, Color inFill, Color inTop)
		{
			LiquidFiller filler = Child<LiquidFiller>(inCafe, inName);
			filler.transform.localPosition = inPosition;
			filler.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			filler.m_FillColor = inFill;
			filler.m_TopColor = inTop;
			filler.m_FillRate = 0.1f;
			return filler;
		}
	
		/// <summary>The e-mail sign-up shown at the end of a session (hidden until shown): the e-mail field, the subscribe box, send and cancel.</summary>
		static public EmailSignUpUI BuildEmailSignUp(GameObject inRoot)
		{
			// its own overlay canvas, over the desktop screen: the panel in the middle, its field, box and buttons down it
			GameObject canvas = Child(inRoot, "SignUp");
			// A sortingOrder of 10 draws this canvas above any overlay canvas with a lower order.
			ScreenCanvas(canvas).GetComponent<Canvas>().sortingOrder = 10;
			// The fader stretches over the whole canvas; it starts hidden, as does the 600 by 400
			// panel at the centre.
			GameObject fader = Fill(UI<RectTransform>(canvas.transform, "Fader")).gameObject;
			fader.SetActive(false);
			GameObject panel = Place(UI<RectTransform>(canvas.transform, "Panel"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(600, 400)).gameObject;
			panel.SetActive(false);
			// EmailSignUpUI goes on the panel and gets the field, toggle, buttons, fader,
			// invalid-email text and a CanvasGroup on the same panel.
			EmailSignUpUI signUp = panel.AddComponent<EmailSignUpUI>();
			StandIn.Set(signUp, "m_EmailField", BuildKeyboardField(panel, "Email", Keyboard.Mode.Standard, string.Empty));
			StandIn.Set(signUp, "m_SubscribeToggle", UI<Toggle>(panel.transform, "Subscribe"));
			StandIn.Set(signUp, "m_CancelButton", UI<Button>(panel.transform, "Cancel"));
			StandIn.Set(signUp, "m_SendButton", UI<Button>(panel.transform, "Send"));
			StandIn.Set(signUp, "m_Fader", fader);
			StandIn.Set(signUp, "m_InvalidEmailText", UI<RectTransform>(panel.transform, "InvalidEmail").gameObject);
			StandIn.Set(signUp, "m_Group", panel.AddComponent<CanvasGroup>());
			// Email, Subscribe and InvalidEmail run down from the panel's top centre, starting 60
			// below it and 70 apart, each 500 by 50.
			Line(panel.transform, new Vector2(0.5f, 1), new Vector2(0, -60), new Vector2(0, -70), new Vector2(500, 50), "Email", "Subscribe", "InvalidEmail");
			// Cancel and Send sit 50 above the panel's bottom at x -110 and 110, each 200 by 60.
			Line(panel.transform, new Vector2(0.5f, 0), new Vector2(-110, 50), new Vector2(220, 0), new Vector2(200, 60), "Cancel", "Send");
			PointerTargets(canvas.transform);
			return signUp;
		}

		/// <summary>The label of the game's version, read from the version file that the build writes in the streaming assets.</summary>
		static public VersionText BuildVersionLabel(GameObject inParent)
		{
			GameObject go = Child(inParent, "Version");
			VersionText version = go.AddComponent<VersionText>();
			// The text component sits on the same object as VersionText.
			StandIn.Set(version, "m_Text", go.AddComponent<TextMeshProUGUI>());
			StandIn.Set(version, "m_VersionFile", new StreamingAssetPath("version.txt"));
			return version;
		}

		/// <summary>
		/// The build HUD's command tips along the bottom of the desktop screen, one item per tip of Resources/UI/HotKeyHUD
		/// (its divider and its localized text), the shown ones side by side from its left; the shift, ctrl and alt items take the resize tool's tips while it runs.
		/// </summary>
		static public ContextHotKeyHUDUI BuildContextHotKeyHUD(Transform inParent)
		{
			RectTransform hud = Menu.UI(inParent, "CommandTips");
			HorizontalLayoutGroup row = hud.gameObject.AddComponent<HorizontalLayoutGroup>();
			// The row has 10 units of left padding and 20 between items, and each item is 180 by
			// 40.
			row.padding = new RectOffset(10, 0, 0, 0);
			row.spacing = 20;
			// Order matters: Shift, Ctrl and Alt are entries 6, 7 and 8, the indices used for the
			// dynamic items below.
			string[] tips = { "SelectAll", "Delete", "Group", "Paint", "Place", "Orbit", "Shift", "Ctrl", "Alt" };
			ContextHotKeyHUDItem[] items = new ContextHotKeyHUDItem[tips.Length];
			for (int i = 0; i < tips.Length; i++)
			{
				// Each tip's data loads from UI/HotKeyHUD/<name>; a missing asset gives null, and
				// the LocalizedTip read below then throws.
				ContextHotKeyHUDData data = Resources.Load<ContextHotKeyHUDData>("UI/HotKeyHUD/" + tips[i]);
				RectTransform rect = Menu.UI(hud, tips[i]);
				rect.sizeDelta = new Vector2(180, 40);
				items[i] = rect.gameObject.AddComponent<ContextHotKeyHUDItem>();
				RectTransform text = Fill(Menu.UI(rect, "Tip"));
				text.gameObject.AddComponent<TextMeshProUGUI>();
				I2.Loc.Localize localize = text.gameObject.AddComponent<I2.Loc.Localize>();
				string term;
				data.LocalizedTip.TryGetValue(out term);
				// The Localize component gets the term read from the data's LocalizedTip.
				StandIn.Set(localize, "mTerm", term);
				StandIn.Set(items[i], "m_contextsData", data);
				StandIn.Set(items[i], "m_divider", Menu.UI(rect, "Divider").gameObject);
				// Each item's own rect serves as its camera-bounds rect.
				StandIn.Set(items[i], "m_cameraBoundsRectTransform", rect);
				StandIn.Set(items[i], "m_I2LocalizeText", localize);
			}

			ContextHotKeyHUDUI ui = hud.gameObject.AddComponent<ContextHotKeyHUDUI>();
			StandIn.Set(ui, "m_contextHotKeyHUDItems", items);
			// These indices pick the Shift, Ctrl and Alt items from the tips array above.
			StandIn.Set(ui, "m_dynamicShiftItem", items[6]);
			StandIn.Set(ui, "m_dynamicCtrlItem", items[7]);
			StandIn.Set(ui, "m_dynamicAltItem", items[8]);
			// The resize tool's Shift and Ctrl tips load from their own assets.
			StandIn.Set(ui, "m_resizeShiftData", Resources.Load<ContextHotKeyHUDData>("UI/HotKeyHUD/ResizeShift"));
			StandIn.Set(ui, "m_resizeCtrlData", Resources.Load<ContextHotKeyHUDData>("UI/HotKeyHUD/ResizeCtrl"));
			return ui;
		}

		/// <summary>
		/// The colour sampler of a gameplay scene: its pools of precise mesh colliders (on a layer of their own) and of
		/// sampling cameras (each rendering into a 1x1 target), and the eyedropper's cursor.
		/// </summary>
		static public ColorSamplerJobManager BuildColorSampler(GameObject inRoot)
		{
			// NameToLayer returns -1 when no ColorSample layer is defined.
			int layer = LayerMask.NameToLayer("ColorSample");
			GameObject go = Child(inRoot, "ColorSampler");
			// The object stays inactive while it is configured and is activated at the end, so the
			// manager's Awake and OnEnable run only after its members are set.
			go.SetActive(false);
			ColorSamplerJobManager sampler = go.AddComponent<ColorSamplerJobManager>();
			Lorbetor.ColorSampling.PrecisionColliderManager.Config config = Lorbetor.ColorSampling.PrecisionColliderManager.Config.Default();
			config.queryLayer = layer;
			// The collider pool and the mesh pool each get a capacity of 4.
			config.colliderPoolCapacity = 4;
			config.meshPoolCapacity = 4;
			StandIn.Set(sampler, "m_ColliderConfig", config);
			StandIn.Set(sampler, "m_MeshColliderPrefab", StandIn.CreatePrefab("SampleCollider", (c) =>
			{
				// The collider prefab is put on the query layer, so it matches config.queryLayer.
				c.layer = layer;
				c.AddComponent<MeshCollider>();
			}).GetComponent<MeshCollider>());
			StandIn.Set(sampler, "m_CameraPrefab", StandIn.CreatePrefab("SampleCamera", (c) =>
			{
				Camera camera = c.AddComponent<Camera>();
				// Each sample camera renders into a 1 by 1 texture with a 24-bit depth buffer and
				// starts disabled, so it does not render every frame on its own.
				camera.targetTexture = new RenderTexture(1, 1, 24);
				camera.enabled = false;
			}).GetComponent<Camera>());
			// The camera pool starts with an initial capacity of 2.
			StandIn.Set(sampler, "m_CameraPoolInitialCapicity", 2);
			GameObject inactive = Child(go, "Inactive");
			// The inactive pool's parent is itself inactive, while the active pool's parent stays
			// active.
			inactive.SetActive(false);
			StandIn.Set(sampler, "m_InactivePoolTransform", inactive.transform);
			StandIn.Set(sampler, "m_ActivePoolTransform", Child(go, "Active").transform);
			// The eyedropper cursor is a new 32 by 32 texture.
			sampler.EyedropperCursor = new Texture2D(32, 32);
			go.SetActive(true);
			return sampler;
		}
	}
}
