/*
 * Builds the levels with people in them, always in the same order: BuildHumanLevel makes the
 * managers and returns the entity manager, the level's objects follow, and
 * RegisterHumanLevelEntities comes last, so every RSEntity made along the way, active or not, gets
 * registered. HumanLevelEntity is the shared way to make a named entity with an optional rule
 * table loaded from Resources. The park adds a path-walking adult, a breakable vase, a keep-out
 * bed, a goal objective and its gadgets. The stage adds two adults, a cup, counters, a talk bool,
 * a bench and a mug held by a breakable joint.
 */
using Lorbetor.Humans;
using Lorbetor.Penalty;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// A small level with a person in it: a human who walks a two-node path, a vase near her, a flower bed that sends
		/// her into shutdown mode when a robot gets in it (its rule table in Resources/RuleTables/HumanPark), the goal that a
		/// robot reaches to complete the park's objective (she claps, then dances), and the level's managers (see BuildHumanLevel).
		/// </summary>
		static private void BuildHumanPark(Scene scene)
		{
			RSEntityMgr entities = BuildHumanLevel("HumanPark");

			Transform pathA = new GameObject("PathA").transform;
			pathA.position = new Vector3(0, 0, -10);
			Transform pathB = new GameObject("PathB").transform;
			pathB.position = new Vector3(10, 0, -10);
			// Alex gets both path nodes, A then B, ten units apart along x at z -10.
			Humans.PlaceAdult(Humans.AdultPrefab(), "Alex", Vector3.zero, Quaternion.identity, pathA, pathB);

			GameObject vase = new GameObject("Vase");
			vase.transform.position = new Vector3(2, 0, -2);
			DestructibleObject destructible = vase.AddComponent<DestructibleObject>();
			// The vase has two halves: the whole vase (Rigidbody, sphere collider, and a detector
			// pointing back at the destructible) and its pieces; the destructible is given both.
			DestructibleObjectDetector whole = Child<DestructibleObjectDetector>(vase, "Whole");
			whole.gameObject.AddComponent<Rigidbody>();
			whole.gameObject.AddComponent<SphereCollider>();
			whole.obj = destructible;
			DestructibleObjectPieces pieces = Child<DestructibleObjectPieces>(vase, "Pieces");
			Rigidbody shard = Child<Rigidbody>(pieces.gameObject, "Shard");
			// The broken vase is a single shard, recorded at zero local position and identity
			// rotation.
			StandIn.Set(pieces, "m_Bodies", new[] { new DestructibleObjectPieces.RBHandle() { rigidbody = shard, localPosition = Vector3.zero, localRotation = Quaternion.identity } });
			StandIn.Set(destructible, "m_FullObj", whole);
			StandIn.Set(destructible, "m_DestroyedObj", pieces);
			destructible.breakLimit = 5;

			// the bed and the goal reach into the build zone's corner and edge (it spans 6 each way), so a robot can be built in them
			GameObject keepOut = HumanLevelEntity("KeepOut", "HumanPark/KeepOut");
			// Worked: centred at (-8,0,-8) with size 8, the bed covers x and z from -12 to -4;
			// against a build zone from -6 to 6 it overlaps the corner from -6 to -4 on both axes.
			keepOut.transform.position = new Vector3(-8, 0, -8);
			BoxCollider bed = keepOut.AddComponent<BoxCollider>();
			bed.isTrigger = true;
			bed.size = new Vector3(8, 2, 8);
			keepOut.AddComponent<RSRobotTriggerVolume>();

			// the park's objective: a robot brought to the goal completes it (its rule table in Resources/RuleTables/HumanPark/Goal); the park's metadata lists it by its id
			GameObject goal = HumanLevelEntity("Goal", "HumanPark/Goal");
			// Worked: centred at z 6 with size 4, the goal spans z 4 to 8 and x -2 to 2,
			// overlapping the build zone's edge from z 4 to 6.
			goal.transform.position = new Vector3(0, 0, 6);
			BoxCollider goalZone = goal.AddComponent<BoxCollider>();
			goalZone.isTrigger = true;
			goalZone.size = new Vector3(4, 2, 4);
			goal.AddComponent<RSRobotTriggerVolume>();
			// The objective is made after its trigger volume; Rank supplies its incomplete and
			// complete ranks by name.
			RSBoolObjective reachGoal = Objective<RSBoolObjective>("ReachGoal", RSObjectiveType.Required);
			StandIn.Set(reachGoal, "m_IncompleteRank", Rank("RankIncomplete"));
			StandIn.Set(reachGoal, "m_CompleteRank", Rank("RankComplete"));

			BuildParkGadgets();
			// Registration comes after BuildParkGadgets, so every entity made above already sits
			// among the scene's roots when they are walked.
			RegisterHumanLevelEntities(scene, entities);
		}

		/// <summary>
		/// A scripted scene with two people: Alex (who would walk a path, a mug in her hand) and Billie, Billie's cup, and a director whose
		/// rule table (Resources/RuleTables/HumanStage) drives them through RSHuman's actions and hears their triggers,
		/// counting speeches and mood changes and flagging a shutdown; the bool of their talk has them converse.
		/// </summary>
		static private void BuildHumanStage(Scene scene)
		{
			RSEntityMgr entities = BuildHumanLevel("HumanStage");

			// One adult prefab serves both people; Alex gets a single path node, Billie none.
			HumanAdultController prefab = Humans.AdultPrefab();
			Transform path = new GameObject("PathA").transform;
			path.position = new Vector3(0, 0, -10);
			Humans.PlaceAdult(prefab, "Alex", Vector3.zero, Quaternion.identity, path);
			Humans.PlaceAdult(prefab, "Billie", new Vector3(3, 0, 0), Quaternion.identity);

			// An entity with no rule table, placed just beside Billie at (3,0,0); it becomes
			// catchable once HumanCatchable is added further down.
			GameObject cup = HumanLevelEntity("Cup", null);
			cup.transform.position = new Vector3(3.5f, 1.1f, -0.3f);
			cup.AddComponent<Rigidbody>();
			cup.AddComponent<BoxCollider>();
			HumanLevelEntity("Director", "HumanStage/Director");
			GameObject talking = HumanLevelEntity("Talking", "HumanStage/Talking");
			talking.AddComponent<RSBool>();
			// Each counter is its own named entity, Spoken or MoodChanges, starting at 0 with a
			// maximum of 100.
			foreach (string counter in new[] { "Spoken", "MoodChanges" })
			{
				RSCounter count = HumanLevelEntity(counter, null).AddComponent<RSCounter>();
				StandIn.Set(count, "m_InitialValue", 0);
				StandIn.Set(count, "m_MaxValue", 100);
			}
			HumanLevelEntity("ShutdownHeard", null).AddComponent<RSBool>();
			cup.AddComponent<HumanCatchable>();

			// while the two may talk, they look at each other and speak in turns
			HumanConversationBehaviour conversation = talking.AddComponent<HumanConversationBehaviour>();
			StandIn.Set(conversation, "m_Bool", talking.GetComponent<RSBool>());
			// GameObject.Find looks up active objects by name, so both people must exist, active,
			// as Alex and Billie; a failed lookup gives null and GetComponent then throws.
			StandIn.Set(conversation, "m_FirstHuman", GameObject.Find("Alex").GetComponent<HumanAdultController>());
			StandIn.Set(conversation, "m_SecondHuman", GameObject.Find("Billie").GetComponent<HumanAdultController>());
			// BuildHeldMug runs before registration, so the Mug entity it makes gets registered
			// too.
			BuildHeldMug(GameObject.Find("Alex").GetComponent<HumanAdultController>());

			// Billie counts down aloud from live mode's start
			HumanAdultController billie = GameObject.Find("Billie").GetComponent<HumanAdultController>();
			// The countdown child speaks through Billie's own speech bubble.
			Child<HumanSpeechCounter>(billie.gameObject, "Countdown").speechBubble = billie.speechBubble;

			// a bench whose seat zone sits a human down
			GameObject bench = new GameObject("Bench");
			bench.transform.position = new Vector3(-6, 0, 0);
			bench.AddComponent<BoxCollider>().isTrigger = true;
			bench.AddComponent<SeatTriggerZone>();

			RegisterHumanLevelEntities(scene, entities);
		}

		/// <summary>
		/// Alex's mug, held in her left hand as the editor places a held item: a fixed joint to the hand that a hard knock breaks
		/// (its destructible joint puts it back on stop, and the held item takes the new joint), whose rule table
		/// (Resources/RuleTables/HumanStage/Mug) has her look at it when it breaks.
		/// </summary>
		static private void BuildHeldMug(HumanAdultController inHuman)
		{
			HumanHand hand = inHuman.IOBehaviours.body.hands.left;
			GameObject mug = HumanLevelEntity("Mug", "HumanStage/Mug");
			// Parented with worldPositionStays false, so the next local position, 0.1 along the
			// hand's negative z, counts from the hand.
			mug.transform.SetParent(hand.transform, false);
			mug.transform.localPosition = new Vector3(0, 0, -0.1f);
			mug.AddComponent<Rigidbody>();
			mug.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
			FixedJoint joint = mug.AddComponent<FixedJoint>();
			// The joint ties the mug to the hand's Rigidbody; once a force over 100 acts on it,
			// Unity breaks the joint.
			joint.connectedBody = hand.GetComponent<Rigidbody>();
			joint.breakForce = 100;
			mug.AddComponent<DestructibleJoint>().damageAmount = 5;
			HumanHoldableItem item = mug.AddComponent<HumanHoldableItem>();
			// The item is validated before the hand takes it as its starting held item.
			item.Validate();
			hand.SetInitialHeldItem(item);
			((ICacheRefs) mug.AddComponent<RSBreakableJoint>()).CacheRefs();
		}

		/// <summary>An entity of a level with people, named for lookups, with its rule table from Resources/RuleTables.</summary>
		static private GameObject HumanLevelEntity(string inName, string inTable)
		{
			GameObject go = new GameObject(inName);
			StandIn.Set(go.AddComponent<RSEntity>(), "m_EntityName", inName);
			if (inTable != null)
				StandIn.Set(go.AddComponent<RSRuleTable>(), "m_Table", Resources.Load<RSRuleTable>("RuleTables/" + inTable).TableData);
			return go;
		}

		/// <summary>
		/// The managers of a level with people: the rule-script system (started by the scene's preload), the Playspace
		/// with its prop manager, the objectives, penalty and shutdown managers, the robot manager and the shutdown bar.
		/// </summary>
		static private RSEntityMgr BuildHumanLevel(string inLevel)
		{
			GameObject scripting = new GameObject("RuleScript");
			GameObject level = new GameObject("Level");
			// The rule-script system is built on the two new objects, and its entity manager is
			// returned so RegisterHumanLevelEntities can use it once the level is filled.
			RSEntityMgr entities = BuildRuleScriptSystem(scripting, level, "3b8e6f52-0d4a-4c71-b9e3-5a2c7d1f9e64").GetComponent<RSEntityMgr>();
			level.AddComponent<PreloadController>();
			level.AddComponent<InventoryPreloader>();
			// Robot space and players are added before the objectives, penalty and shutdown
			// managers, all on the one Level object.
			BuildRobotSpace(level);
			BuildLevelPlayers(level, inLevel);
			Child<ObjectivesManager>(level, "Objectives");
			StandIn.Set(level.AddComponent<PenaltyManager>(), "m_GlobalPenaltyList", Resources.Load<GlobalPenaltyList>("Penalty/GlobalPenaltyList"));
			level.AddComponent<ShutdownManager>();

			GameObject ui = new GameObject("ShutdownUI");
			ShutdownUI shutdownUI = ui.AddComponent<ShutdownUI>();
			// The bar is a child of the UI object; its two buttons, glow and fill image are each
			// handed to ShutdownUI by field name.
			GameObject bar = Child(ui, "ShutDown");
			StandIn.Set(shutdownUI, "m_ShutDownObject", bar);
			StandIn.Set(shutdownUI, "m_CornerButton", Child<Button>(bar, "CornerButton"));
			StandIn.Set(shutdownUI, "m_MiddleButton", Child<Button>(bar, "MiddleButton"));
			StandIn.Set(shutdownUI, "m_MiddeGlow", Child(bar, "MiddleGlow"));
			StandIn.Set(shutdownUI, "m_ShutDownFillBar", Child<Image>(bar, "FillBar"));
			return entities;
		}

		/// <summary>As the editor does, every entity of the scene (inactive ones too) is registered with its system.</summary>
		static private void RegisterHumanLevelEntities(Scene scene, RSEntityMgr entities)
		{
			// The true argument takes in inactive objects as well. New GameObjects go into the
			// active scene, so the entities made above are reached only when scene is the active
			// scene.
			foreach (GameObject root in scene.GetRootGameObjects())
				foreach (RSEntity entity in root.GetComponentsInChildren<RSEntity>(true))
					entities.RegisterEntity(entity);
		}

		/// <summary>
		/// The park's gadgets: a barbecue whose fire makes her nervous, and the
		/// stargate over the pond that lifts gravity off what enters it.
		/// </summary>
		static private void BuildParkGadgets()
		{
			GameObject barbecue = new GameObject("Barbecue");
			barbecue.transform.position = new Vector3(-20, 0, 20);
			// The fire tag sits on a child of the barbecue, at (-20,0,20).
			Child<HumanFireReactionTag>(barbecue, "Fire");

			StargateEffect stargate = new GameObject("Stargate").AddComponent<StargateEffect>();
			stargate.transform.position = new Vector3(20, 0, 20);
			BoxCollider gate = stargate.gameObject.AddComponent<BoxCollider>();
			gate.isTrigger = true;
			// A 4-unit trigger cube centred at (20,0,20), covering x and z from 18 to 22.
			gate.size = new Vector3(4, 4, 4);
		}
	}
}
