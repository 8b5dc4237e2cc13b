/*
 * Builds a scene's RobotManager object in code. It adds the manager and its helper components to
 * one child of the given root, fills their fields by name through StandIn.Set, and gives it
 * prefabs made by CreatePrefab callbacks. The pool child is made inactive before it becomes the
 * pool root. The transmitter manager gets its resources before the manager receives it, and the
 * preloader is given the finished manager last.
 */
using MassProperties;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	/// <summary>
	/// The RobotManager of a scene (the workshop scene is built in Scenes.Build.cs): its pools' prefabs,
	/// its transmitter and paint managers, its metadata cache and its preloader.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>The RobotManager of a scene, with its pools' prefabs, its transmitters and its preloader.</summary>
		static public RobotManager AddRobotManager(GameObject inRoot)
		{
			GameObject go = Child(inRoot, "RobotManager");
			RobotManager manager = go.AddComponent<RobotManager>();
			// Pool sizes per kind: 4 robots, 8 RoBits, 16 joints and 2 link renderers.
			StandIn.Set(manager, "m_RobotPoolCount", 4);
			StandIn.Set(manager, "m_RoBitPoolCount", 8);
			StandIn.Set(manager, "m_JointPoolCount", 16);
			StandIn.Set(manager, "m_LinkRendererCount", 2);
			GameObject pool = Child(go, "Pool");
			// An inactive parent leaves every child inactive in the hierarchy, so objects parked
			// under the pool root stay out of the running scene until they are moved.
			pool.SetActive(false);
			StandIn.Set(manager, "m_PoolRoot", pool.transform);
			StandIn.Set(manager, "m_MetadataCache", go.AddComponent<RobotMetadataCache>());
			StandIn.Set(manager, "m_EmptyRobot", RobotPrefab());
			// The entity prefab carries both an RSEntity and an RSRobot, but the field keeps only
			// its RSEntity component.
			StandIn.Set(manager, "m_RobotEntity", StandIn.CreatePrefab("RobotEntity", (e) => { e.AddComponent<Scripting.RSEntity>(); e.AddComponent<Scripting.RSRobot>(); }).GetComponent<Scripting.RSEntity>());
			StandIn.Set(manager, "m_EmptyRoBit", StandIn.CreatePrefab("RoBit", (e) => { e.AddComponent<RoBit>(); e.AddComponent<Scripting.RSEntityProxy>(); }).GetComponent<RoBit>());
			StandIn.Set(manager, "m_BuildJoint", BuildJointPrefab());
			StandIn.Set(manager, "m_LinkRenderer", LinkRendererPrefab());
			TransmitterManager transmitters = go.AddComponent<TransmitterManager>();
			StandIn.Set(transmitters, "m_Resources", Resources.Load<TransmitterResources>(TransmitterResourcesPath));
			StandIn.Set(manager, "m_TransmitterManager", transmitters);
			StandIn.Set(manager, "m_PaintThemeManager", PaintThemes(go));
			// Each name becomes both a field name and a localization key: "UndoSingle" fills
			// m_UndoSingleString with the string for "robot/UndoSingle".
			foreach (string name in new string[] { "ModifyBuild", "UndoSingle", "UndidSingle", "UndoMultiple", "UndidMultiple", "RedoSingle", "RedidSingle", "RedoMultiple", "RedidMultiple", "FailedLoad", "Autosaving" })
				StandIn.Set(manager, "m_" + name + "String", new I2.Loc.LocalizedString("robot/" + name));
			// This one breaks the pattern above, because its field has no "String" suffix.
			StandIn.Set(manager, "m_FailedToPaste", new I2.Loc.LocalizedString("robot/FailedToPaste"));

			// Added last, once every field of the manager is filled, and pointed back at that
			// manager.
			RobotManagerPreloader preloader = go.AddComponent<RobotManagerPreloader>();
			StandIn.Set(preloader, "m_Manager", manager);
			return manager;
		}

		/// <summary>The paint theme manager, with the game's paint resources.</summary>
		static private PaintThemeManager PaintThemes(GameObject inManager)
		{
			PaintThemeManager paint = inManager.AddComponent<PaintThemeManager>();
			StandIn.Set(paint, "m_Resources", Resources.Load<PaintResources>("Paint/PaintResources"));
			return paint;
		}

		static private Robot RobotPrefab()
		{
			return StandIn.CreatePrefab("Robot", (go) =>
			{
				Robot robot = go.AddComponent<Robot>();
				// The robot prefab's only filled field is its physics settings, a new asset made
				// by CreateAsset.
				StandIn.Set(robot, "m_PhsyicsSettings", StandIn.CreateAsset<RobotPhysicsSettingsObject>(null));
			}).GetComponent<Robot>();
		}

		static private BuildJoint BuildJointPrefab()
		{
			return StandIn.CreatePrefab("BuildJoint", (go) =>
			{
				go.layer = Layers.buildJoint;
				BuildJoint joint = go.AddComponent<BuildJoint>();
				// a small sphere at the joint's icon, that the hand hovers over the joint only, not over the faces of the parts it joins
				SphereCollider collider = go.AddComponent<SphereCollider>();
				collider.radius = 0.1f;
				// A trigger collider is still found by queries but pushes no bodies.
				collider.isTrigger = true;
				GameObject iconGO = Child(go, "Icon");
				BuildJointIcon icon = iconGO.AddComponent<BuildJointIcon>();
				// The icon's main renderer sits on the icon object itself, and its two secondary
				// renderers sit on children of it.
				StandIn.Set(icon, "m_IconRenderer", iconGO.AddComponent<SpriteRenderer>());
				StandIn.Set(icon, "m_SecondaryIconRenderer1", Child<SpriteRenderer>(iconGO, "Secondary1"));
				StandIn.Set(icon, "m_SecondaryIconRenderer2", Child<SpriteRenderer>(iconGO, "Secondary2"));
				StandIn.Set(icon, "m_Tooltip", iconGO.AddComponent<Tooltip>());
				StandIn.Set(icon, "m_Resources", Resources.Load<BuildJointResources>("Robots/BuildJointResources"));
				StandIn.Set(joint, "m_AttachThrowable", go.GetComponent<AttachGrabbable>());
				StandIn.Set(joint, "m_Interactable", go.GetComponent<Interactable>());
				StandIn.Set(joint, "m_Icon", icon);
				StandIn.Set(joint, "m_CachedTransform", go.transform);
				StandIn.Set(joint, "m_Collider", collider);
			}).GetComponent<BuildJoint>();
		}
	}
}
