/*
 * Builds a rule-script level scene entirely in code. A root holds the preloaders and the robot's
 * space, and a rule-script system waits for the root's preload to start it. Named script entities
 * load their rule tables from Resources. BuildRuleScriptLevel makes the counter, the flag and the
 * tally, then BuildFinale and BuildPlayground add what those tables act on. Nearly every entity
 * comes from ScriptEntity, which gives it an RSEntity under its own name and, when a table path is
 * given, an RSRuleTable. Order matters because later steps find earlier objects by name with
 * GameObject.Find: the Basket needs the Crate and the Door, and each reference-caching loop needs
 * every object it names to exist by then.
 */
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// A small rule-script level: a counter whose full count raises a flag, and a tally that counts the flag's rises.
		/// Its rule tables ship as data (Resources/RuleTables/RuleScriptLevel); its RSSystem starts from the scene's preload.
		/// </summary>
		static private void BuildRuleScriptLevel(Scene scene)
		{
			GameObject root = new GameObject("Level");
			// The root carries both preloaders, and BuildRuleScriptSystem below adds a third, the
			// RuleScriptPreloader that holds the system.
			root.AddComponent<PreloadController>();
			root.AddComponent<InventoryPreloader>();
			BuildRobotSpace(root);
			BuildLevelPlayers(root, "RuleScriptLevel");
			// The system sits on its own object while its preloader goes on the root, so the
			// root's preload is what starts it; the string is passed on unchanged as the scene id.
			BuildRuleScriptSystem(new GameObject("RuleScript"), root, "7f3c2a10-5b1e-4c8d-9a21-3e6f0d4b8c55");

			// The counter runs from 0 to 3 under the RuleScriptLevel/Counter table; by the summary
			// above, reaching the full count raises the flag.
			GameObject counter = ScriptEntity("Counter", "RuleScriptLevel/Counter");
			RSCounter count = counter.AddComponent<RSCounter>();
			StandIn.Set(count, "m_InitialValue", 0);
			StandIn.Set(count, "m_MaxValue", 3);
			// RSPersist goes on the counter alone, of all the level's entities.
			counter.AddComponent<RSPersist>();

			ScriptEntity("Flag", "RuleScriptLevel/Flag").AddComponent<RSBool>();

			// The tally has no table of its own (a null path), so only other entities' tables
			// change it; it holds up to 10.
			RSCounter tally = ScriptEntity("Tally", null).AddComponent<RSCounter>();
			StandIn.Set(tally, "m_InitialValue", 0);
			StandIn.Set(tally, "m_MaxValue", 10);

			// Neither builder looks up objects the other makes, so their order between them is
			// free.
			BuildFinale();
			BuildPlayground();
		}

		/// <summary>
		/// What the robot plays with, each counting on a counter by its rule table: a drum that counts hard hits of anything
		/// (its impulse filter lets no tap through), a bell that counts the robot's knocks, a toy that counts the claw's grabs,
		/// and a log that counts the sawings of the saw that lies beside it.
		/// </summary>
		static private void BuildPlayground()
		{
			GameObject drum = ScriptEntity("Drum", "RuleScriptLevel/Drum");
			drum.transform.position = new Vector3(-4, 1, -6);
			drum.AddComponent<BoxCollider>();
			// The drum's detector gets an empty zone list and an enabled impulse filter from 5 to
			// 1000; the BoxCollider added just above is the drum's body.
			RSCollisionDetector drumDetector = drum.AddComponent<RSCollisionDetector>();
			StandIn.Set(drumDetector, "m_Zones", new Collider[0]);
			StandIn.Set(drumDetector, "m_ImpulseFilter", new Lorbetor.Scripting.Filters.FloatFilterParams() { Enabled = true, Min = 5, Max = 1000 });

			GameObject bell = ScriptEntity("Bell", "RuleScriptLevel/Bell");
			bell.transform.position = new Vector3(-1, 1, -6);
			// The sphere collider is added inline and handed over as the bell's one zone.
			StandIn.Set(bell.AddComponent<RSRobotCollisionDetector>(), "m_Zones", new Collider[] { bell.AddComponent<SphereCollider>() });

			GameObject toy = ScriptEntity("Toy", "RuleScriptLevel/Toy");
			toy.transform.position = new Vector3(3, 1, -2.8f);
			toy.AddComponent<Rigidbody>();
			// A free Rigidbody with a sphere of radius 0.1 makes the toy a small physics body for
			// RSGrabbable.
			toy.AddComponent<SphereCollider>().radius = 0.1f;
			toy.AddComponent<RSGrabbable>();

			GameObject log = ScriptEntity("Log", "RuleScriptLevel/Log");
			log.transform.position = new Vector3(-6, 1, 4);
			Rigidbody logBody = log.AddComponent<Rigidbody>();
			// A kinematic body keeps the log in place while its trigger box still reports the saw;
			// Unity sends trigger events only when one of the pair has a Rigidbody.
			logBody.isKinematic = true;
			BoxCollider cut = log.AddComponent<BoxCollider>();
			cut.isTrigger = true;
			// The cut zone spans z from 1 to 7 around the log's z of 4, while the saw at z 8, 1
			// deep, reaches from 7.5 to 8.5, so it starts just outside, beside the log.
			cut.size = new Vector3(2, 1, 6);
			// The saw has no table; its RSEntity exists so that the log's trigger can reference
			// it.
			GameObject saw = ScriptEntity("Saw", null);
			saw.transform.position = new Vector3(-6, 1.2f, 8);
			saw.AddComponent<Rigidbody>();
			saw.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.3f, 1);
			RSSawTrigger sawing = log.AddComponent<RSSawTrigger>();
			// GetComponent finds the RSEntity that ScriptEntity added, so this reference is set.
			StandIn.Set(sawing, "m_Saw", saw.GetComponent<RSEntity>());
			StandIn.Set(sawing, "m_ZoneBody", logBody);
			StandIn.Set(sawing, "m_SawUpAxis", Vector3.up);
			StandIn.Set(sawing, "m_ZoneUpAxis", Vector3.up);

			// Four table-less counters, each from 0 to 100, one per plaything in the same order as
			// the second loop; the playthings' tables count on them.
			foreach (string name in new[] { "Beats", "Rings", "Grabs", "Cuts" })
			{
				RSCounter count = ScriptEntity(name, null).AddComponent<RSCounter>();
				StandIn.Set(count, "m_InitialValue", 0);
				StandIn.Set(count, "m_MaxValue", 100);
			}
			// This runs after every component is added, so each ICacheRefs gathers complete
			// references; GameObject.Find returns null for a missing or inactive name, and this
			// line would then throw.
			foreach (string name in new[] { "Drum", "Bell", "Toy", "Log" })
				foreach (ICacheRefs cache in GameObject.Find(name).GetComponents<ICacheRefs>())
					cache.CacheRefs();
		}

		/// <summary>
		/// What the raised flag's rule table sets going: a lamp it powers on (whose own table then writes on the sign), confetti,
		/// a gong, a crate it pins in place, a door it animates open and a notebook where it writes the number of raises; and a jar whose breaking counts on the shards.
		/// </summary>
		static private void BuildFinale()
		{
			GameObject lamp = ScriptEntity("Lamp", "RuleScriptLevel/Lamp");
			lamp.AddComponent<PoweredProp>();
			lamp.AddComponent<RSPoweredProp>();

			// The sign writes to a TextMesh on a separate SignText object made inline.
			StandIn.Set(ScriptEntity("Sign", null).AddComponent<RSTextRenderer>(), "m_TextMesh", new GameObject("SignText").AddComponent<TextMesh>());

			GameObject confetti = ScriptEntity("Confetti", null);
			// The confetti's only particle system is the one that Child returns for Particles.
			StandIn.Set(confetti.AddComponent<RSParticleEffect>(), "m_ParticleSystems", new[] { Child<ParticleSystem>(confetti, "Particles") });

			GameObject gong = ScriptEntity("Gong", null);
			gong.AddComponent<Beaudio.AudioObject>();
			AudioSource ring = gong.AddComponent<AudioSource>();
			// The gong's source gets a clip named Gong, and that same source is the one RSSound is
			// given.
			ring.clip = new AudioClip() { name = "Gong", length = 3 };
			StandIn.Set(gong.AddComponent<RSSound>(), "m_AudioSource", ring);

			GameObject crate = ScriptEntity("Crate", null);
			crate.transform.position = new Vector3(3, 1, 0);
			// The Rigidbody made inline is the one LiveRigidbody is given, so both work on the
			// crate's own body.
			StandIn.Set(crate.AddComponent<LiveRigidbody>(), "m_Rigidbody", crate.AddComponent<Rigidbody>());
			crate.AddComponent<BoxCollider>();
			crate.AddComponent<RSRigidbody>();

			GameObject door = ScriptEntity("Door", null);
			// The Animator is added inline and handed to RSAnimator, the same way as the crate's
			// body.
			StandIn.Set(door.AddComponent<RSAnimator>(), "m_Animator", door.AddComponent<Animator>());

			ScriptEntity("Notebook", null).AddComponent<RSVariableTable>();

			// a jar whose body is a breakable entity: its rule table counts its breaking on the shards counter
			GameObject jar = BuildDestructible(new GameObject("Shelf"), "Jar", new Vector3(-3, 1, 0), 10f, 5f, 2).transform.Find("Full").gameObject;
			// The jar's entity goes on the Full child that BuildDestructible returns under the
			// Shelf, not through ScriptEntity, because that would make a new GameObject; its table
			// is loaded the same way ScriptEntity loads one.
			StandIn.Set(jar.AddComponent<RSEntity>(), "m_EntityName", "Jar");
			StandIn.Set(jar.AddComponent<RSRuleTable>(), "m_Table", Resources.Load<RSRuleTable>("RuleTables/RuleScriptLevel/Jar").TableData);
			jar.AddComponent<RSBreakable>();
			// Shards starts at 0 and holds up to 10; the jar's table counts its breaking here.
			RSCounter shards = ScriptEntity("Shards", null).AddComponent<RSCounter>();
			StandIn.Set(shards, "m_InitialValue", 0);
			StandIn.Set(shards, "m_MaxValue", 10);

			// This must run after the crate and door exist, since the Basket finds them, and
			// before the loop below, which finds Banner, Platform, Playlist, Basket and Annex by
			// name.
			BuildFinaleStage();

			// the editor's caching of component references
			foreach (string name in new[] { "Lamp", "Sign", "Confetti", "Gong", "Crate", "Door", "Notebook", "Jar", "Banner", "Platform", "Playlist", "Basket", "Annex" })
				foreach (ICacheRefs cache in GameObject.Find(name).GetComponents<ICacheRefs>())
					cache.CacheRefs();
		}

		/// <summary>
		/// The raised flag's stage: a banner whose rule turns it gold, a platform it lifts, a playlist it starts,
		/// a basket of the crate and the door that it empties, and an annex build zone it makes the active one.
		/// </summary>
		static private void BuildFinaleStage()
		{
			GameObject banner = ScriptEntity("Banner", null);
			banner.AddComponent<MeshFilter>().sharedMesh = new Mesh() { name = "Banner" };
			// The banner starts on a Plain material, and Gold is the one material that
			// RSMeshRenderer has available; both are made with a null shader.
			banner.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader) null) { name = "Plain" };
			StandIn.Set(banner.AddComponent<RSMeshRenderer>(), "m_AvailableMaterials", new[] { new Material((Shader) null) { name = "Gold" } });

			GameObject platform = ScriptEntity("Platform", null);
			platform.transform.position = new Vector3(5, 0, 0);
			platform.AddComponent<RSTweenableTransform>();

			// The playlist holds two events in order, Fanfare then Encore.
			StandIn.Set(ScriptEntity("Playlist", null).AddComponent<RSEventList>(), "m_Events", new[] { new RSEventList.Event() { Name = "Fanfare" }, new RSEventList.Event() { Name = "Encore" } });

			// Crate and Door must already exist: GameObject.Find would return null and
			// GetComponent would throw.
			StandIn.Set(ScriptEntity("Basket", null).AddComponent<RSEntitySet>(), "m_InitialEntities", new[] { GameObject.Find("Crate").GetComponent<RSEntity>(), GameObject.Find("Door").GetComponent<RSEntity>() });

			GameObject annex = BuildBuildZone(new GameObject("AnnexSite")).gameObject;
			// It is renamed so that BuildFinale's cache loop finds it as Annex; the RSEntity below
			// carries the same name.
			annex.name = "Annex";
			StandIn.Set(annex.AddComponent<RSEntity>(), "m_EntityName", "Annex");
			annex.AddComponent<RSBuildZone>();
		}

		/// <summary>An RSEntity named for lookups, with the rule table shipped under Resources/RuleTables at the given path.</summary>
		/// <summary>A scene's rule-script system on the given object, with its logger and managers; the root's preload starts it.</summary>
		static internal RSSystem BuildRuleScriptSystem(GameObject scripting, GameObject root, string sceneId)
		{
			RSSystem system = scripting.AddComponent<RSSystem>();
			StandIn.Set(system, "m_Logger", scripting.AddComponent<RSLogger>());
			StandIn.Set(system, "m_EntityMgr", scripting.AddComponent<RSEntityMgr>());
			StandIn.Set(system, "m_TableMgr", scripting.AddComponent<RSTableMgr>());
			StandIn.Set(system, "m_SceneId", sceneId);
			// The system does not initialize on Awake; the preloader set up next holds the
			// reference through which it is started.
			StandIn.Set(system, "m_InitializeOnAwake", false);
			StandIn.Set(root.AddComponent<RuleScriptPreloader>(), "m_ScriptingSystem", system);
			return system;
		}

		/// <summary>
		/// Makes a GameObject whose RSEntity carries the same name, so entity lookups and
		/// GameObject.Find agree. With a path such as RuleScriptLevel/Drum, it loads
		/// RuleTables/RuleScriptLevel/Drum and copies its TableData; a null table leaves out the
		/// RSRuleTable. If no asset exists at that path, Resources.Load returns null and the load
		/// throws.
		/// </summary>
		static private GameObject ScriptEntity(string name, string table)
		{
			GameObject go = new GameObject(name);
			StandIn.Set(go.AddComponent<RSEntity>(), "m_EntityName", name);
			if (table != null)
				StandIn.Set(go.AddComponent<RSRuleTable>(), "m_Table", Resources.Load<RSRuleTable>("RuleTables/" + table).TableData);
			return go;
		}
	}
}
