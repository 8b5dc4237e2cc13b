using Lorbetor.Scripting;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	/// <summary>
	/// The robot-building part of a challenge or sandbox scene: the Playspace with its build zone, the RobotManager
	/// (its pools' prefabs, transmitter and paint managers, metadata cache), the SnapArbiter with its preview pool,
	/// the preloaders, and the scene's PreloadController that runs them.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Path of the workshop scene: a bare build space (no challenge) for building and saving robots.</summary>
		public const string WorkshopScenePath = "Assets/Scenes/Workshop.unity";

		static private void BuildWorkshop(Scene scene)
		{
			GameObject root = new GameObject("Workshop");
			root.AddComponent<PreloadController>();
			BuildRobotSpace(root);
		}

		/// <summary>
		/// Builds the Playspace, its build zone, the RobotManager, the SnapArbiter and their preloaders under the given root.
		/// </summary>
		static public RobotManager BuildRobotSpace(GameObject inRoot)
		{
			BuildZone zone = BuildBuildZone(inRoot);
			Playspace playspace = Child<Playspace>(inRoot, "Playspace");
			StandIn.Set(playspace, "m_StartingBuildZone", zone);

			SnapPreviewPool previewPool = BuildSnapPreviewPool(inRoot);
			SnapArbiter arbiter = Child<SnapArbiter>(inRoot, "SnapArbiter");
			StandIn.Set(arbiter, "m_PreviewPool", previewPool);

			RobotManager manager = BuildRobotManager(inRoot);
			StandIn.Set(manager.gameObject.AddComponent<RobotManagerPreloader>(), "m_Manager", manager);
			return manager;
		}

		static private BuildZone BuildBuildZone(GameObject inRoot)
		{
			BuildZone zone = Child<BuildZone>(inRoot, "BuildZone");
			BoxCollider box = zone.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(6, 4, 6);
			box.center = new Vector3(0, 2, 0);
			StandIn.Set(zone, "m_Zone", box);
			StandIn.Set(zone, "m_Animator", zone.gameObject.AddComponent<Animator>());
			return zone;
		}

		static private SnapPreviewPool BuildSnapPreviewPool(GameObject inRoot)
		{
			SnapPreviewPool pool = Child<SnapPreviewPool>(inRoot, "SnapPreviewPool");
			StandIn.Set(pool, "m_PoolRoot", Child(pool.gameObject, "Pool").transform);
			StandIn.Set(pool, "m_PreviewPrefab", Prefab<SnapPreview>("SnapPreview", null));
			StandIn.Set(pool, "m_ZonePrefab", Prefab<SnapZonePreview>("SnapZonePreview", (go, preview) => {
				BoxCollider box = go.AddComponent<BoxCollider>();
				box.isTrigger = true;
				StandIn.Set(preview, "m_BoxCollider", box);
			}));
			StandIn.Set(pool, "m_ZoneRefPrefab", StandIn.CreatePrefab("SnapZoneRef", null).transform);
			StandIn.Set(pool, "m_VolumePrefab", Prefab<SnapVolumePreview>("SnapVolumePreview", (go, preview) => go.AddComponent<CapsuleCollider>().isTrigger = true));
			StandIn.Set(pool, "m_BoxPrefab", Prefab<ColliderPreview>("BoxPreview", (go, preview) => go.AddComponent<BoxCollider>().isTrigger = true));
			StandIn.Set(pool, "m_SpherePrefab", Prefab<ColliderPreview>("SpherePreview", (go, preview) => go.AddComponent<SphereCollider>().isTrigger = true));
			StandIn.Set(pool, "m_CapsulePrefab", Prefab<ColliderPreview>("CapsulePreview", (go, preview) => go.AddComponent<CapsuleCollider>().isTrigger = true));
			StandIn.Set(pool, "m_MeshPrefab", Prefab<ColliderPreview>("MeshPreview", (go, preview) => go.AddComponent<MeshCollider>().isTrigger = true));
			StandIn.Set(pool, "m_FaceHighlight", Prefab<PoolableRenderer>("FaceHighlight", (go, highlight) => highlight.renderer = go.AddComponent<SpriteRenderer>()));
			StandIn.Set(pool, "m_RodHighlight", Prefab<PoolableRenderer>("RodHighlight", (go, highlight) => highlight.renderer = go.AddComponent<MeshRenderer>()));
			return pool;
		}

		static private RobotManager BuildRobotManager(GameObject inRoot)
		{
			RobotManager manager = Child<RobotManager>(inRoot, "RobotManager");
			GameObject go = manager.gameObject;
			StandIn.Set(manager, "m_RobotPoolCount", 4);
			StandIn.Set(manager, "m_RoBitPoolCount", 8);
			StandIn.Set(manager, "m_JointPoolCount", 16);
			StandIn.Set(manager, "m_LinkRendererCount", 2);
			GameObject pool = Child(go, "Pool");
			pool.SetActive(false);
			StandIn.Set(manager, "m_PoolRoot", pool.transform);
			StandIn.Set(manager, "m_MetadataCache", go.AddComponent<RobotMetadataCache>());
			StandIn.Set(manager, "m_TransmitterManager", Child<TransmitterManager>(go, "Transmitters"));
			PaintThemeManager paint = Child<PaintThemeManager>(go, "Paint");
			StandIn.Set(paint, "m_Resources", Resources.Load<PaintResources>("Paint/PaintResources"));
			StandIn.Set(manager, "m_PaintThemeManager", paint);

			StandIn.Set(manager, "m_EmptyRobot", Prefab<Robot>("Robot", null));
			StandIn.Set(manager, "m_RobotEntity", Prefab<RSEntity>("RobotEntity", (entity, e) => entity.AddComponent<RSRobot>()));
			StandIn.Set(manager, "m_EmptyRoBit", Prefab<RoBit>("RoBit", null));
			StandIn.Set(manager, "m_BuildJoint", Prefab<BuildJoint>("BuildJoint", (jointGO, joint) => {
				StandIn.Set(joint, "m_AttachThrowable", jointGO.GetComponent<AttachGrabbable>());
				StandIn.Set(joint, "m_Interactable", jointGO.GetComponent<Interactable>());
				StandIn.Set(joint, "m_CachedTransform", jointGO.transform);
				SphereCollider col = jointGO.AddComponent<SphereCollider>();
				col.isTrigger = true;
				StandIn.Set(joint, "m_Collider", col);
				BuildJointIcon icon = Child<BuildJointIcon>(jointGO, "Icon");
				StandIn.Set(icon, "m_IconRenderer", Child<SpriteRenderer>(icon.gameObject, "Primary"));
				StandIn.Set(icon, "m_SecondaryIconRenderer1", Child<SpriteRenderer>(icon.gameObject, "Secondary1"));
				StandIn.Set(icon, "m_SecondaryIconRenderer2", Child<SpriteRenderer>(icon.gameObject, "Secondary2"));
				StandIn.Set(icon, "m_Tooltip", icon.gameObject.AddComponent<Tooltip>());
				StandIn.Set(icon, "m_Resources", Resources.Load<BuildJointResources>("Robots/BuildJointResources"));
				StandIn.Set(joint, "m_Icon", icon);
			}));
			StandIn.Set(manager, "m_LinkRenderer", Prefab<ScriptHubLinkRenderer>("LinkRenderer", (link, l) => {
				StandIn.Set(l, "m_LinkLine", link.AddComponent<LineRenderer>());
				StandIn.Set(l, "m_StartPoint", Child(link, "Start"));
				StandIn.Set(l, "m_EndPoint", Child(link, "End"));
				StandIn.Set(l, "m_EndCapPortNumber", Child<TextMeshPro>(link, "Port"));
				StandIn.Set(l, "m_EndPointUI", Child<Canvas>(link, "PortUI"));
			}));
			return manager;
		}

		/// <summary>A prefab holding the component T on its root, built further by the given action.</summary>
		static private T Prefab<T>(string name, System.Action<GameObject, T> build) where T : Component
		{
			T comp = null;
			StandIn.CreatePrefab(name, (go) => {
				comp = go.GetComponent<T>() ?? go.AddComponent<T>();
				build?.Invoke(go, comp);
			});
			return comp;
		}
	}
}
