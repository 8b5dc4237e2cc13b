using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The robot-building part of a challenge or sandbox scene: the Playspace with its build zone, the RobotManager
	/// (Scenes.Live.cs), the SnapArbiter with its preview pool and the autosave preloader; the trash can, the confirm
	/// panels and the clear-robot button of the desktop screen (Scenes.Desktop.cs).
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// The trash can beside the build zone: a robot let go inside its zone is trashed. It stands at building height
		/// right of the zone (whose box reaches x = 6), in the desktop camera's first view.
		/// </summary>
		static public TrashSlot BuildTrashCan(GameObject inRoot)
		{
			TrashSlot slot = Child<TrashSlot>(inRoot, "TrashCan");
			slot.transform.localPosition = new Vector3(8, 1, 0);
			GameObject icon = Child(slot.gameObject, "Icon");
			StandIn.Set(slot, "m_TrashIcon", icon);
			StandIn.Set(slot, "m_TrashSpriteIcon", Child<Image>(icon, "Sprite"));
			StandIn.Set(slot, "m_TrashSpriteBackground", Child<Image>(icon, "Background"));
			AttachZone zone = Child<AttachZone>(slot.gameObject, "Zone");
			BoxCollider box = zone.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			// a body, so that the zone meets what has none (the record camera)
			zone.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			StandIn.Set(slot, "m_AttachZone", zone);
			// the can's fill ring
			SpriteRenderer fill = Child<SpriteRenderer>(slot.gameObject, "Fill");
			StandIn.Set(fill.gameObject.AddComponent<SpriteRadialFill>(), "m_Renderer", fill);
			BuildTrashcan(slot);
			return slot;
		}

		/// <summary>The scene's confirm panels, found by the game through ConfirmPanelGetter.</summary>
		static public ConfirmPanelGetter BuildConfirmPanels(GameObject inParent)
		{
			ConfirmPanelGetter getter = UI<ConfirmPanelGetter>(inParent.transform, "ConfirmPanels");
			ConfirmPanel panel = ConfirmPanel(getter.gameObject, "Confirm");
			StandIn.Set(getter, "m_Panel", panel);
			StandIn.Set(getter, "m_WarningPanel", ConfirmPanel(getter.gameObject, "Warning"));
			StandIn.Set(getter, "m_NamePanel", NamePanel(getter.gameObject));
			StandIn.Set(getter, "m_ThreeButtonPanel", ThreeButtonPanel(getter.gameObject));
			return getter;
		}

		static private ConfirmPanel ConfirmPanel(GameObject inParent, string inName)
		{
			ConfirmPanel panel = UI<ConfirmPanel>(inParent.transform, inName);
			StandIn.Set(panel, "m_TitleText", UI<TextMeshProUGUI>(panel.transform, "Title"));
			StandIn.Set(panel, "m_ConfirmButton", UI<Button>(panel.transform, "Yes"));
			StandIn.Set(panel, "m_CancelButton", UI<Button>(panel.transform, "No"));
			StandIn.Set(panel, "m_TimerText", UI<TextMeshProUGUI>(panel.transform, "Timer"));
			Dialog(panel.transform, "No", "Yes");
			return panel;
		}

		/// <summary>A dialog in the middle of the screen over a backdrop: its title along its top, its timer (if it has one) in its middle, its buttons side by side along its bottom.</summary>
		static public void Dialog(Transform inPanel, params string[] inButtons)
		{
			Backdrop(inPanel);
			Place(inPanel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640, 300));
			Place(inPanel.Find("Title"), new Vector2(0.5f, 1), new Vector2(0, -50), new Vector2(600, 60));
			Place(inPanel.Find("Timer"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200, 50));
			Line(inPanel, new Vector2(0.5f, 0), new Vector2(-100 * (inButtons.Length - 1), 50), new Vector2(200, 0), new Vector2(180, 60), inButtons);
		}

		/// <summary>The build menu's "clear robot" button.</summary>
		static private BadgedButtonItem BuildClearButton(GameObject inParent)
		{
			BadgedButtonItem item = ButtonItem(inParent, "ClearRobot");
			ClearBuildRobot clear = item.gameObject.AddComponent<ClearBuildRobot>();
			Button button = item.selectable;
			StandIn.Set(clear, "m_Button", button);
			StandIn.Set(clear, "m_TrashIcon", Child<Image>(clear.gameObject, "Icon"));
			StandIn.Set(clear, "m_Message", new I2.Loc.LocalizedString("ui_build/clear_robot_confirm"));
			button.onClick.AddListener(clear.Invoke);
			return item;
		}

		/// <summary>
		/// Builds the Playspace (with the play and stop buttons' SetLiveMode), its build zone, the RobotManager,
		/// the SnapArbiter, the GearArbiter (which meshes live gears whose teeth meet), the autosave preloader and the colour sampler under the given root.
		/// </summary>
		static public RobotManager BuildRobotSpace(GameObject inRoot)
		{
			BuildZone zone = BuildBuildZone(inRoot);
			Playspace playspace = Child<Playspace>(inRoot, "Playspace");
			playspace.gameObject.AddComponent<SetLiveMode>();
			StandIn.Set(playspace, "m_StartingBuildZone", zone);
			StandIn.Set(playspace, "m_PropManager", Child<PropManager>(inRoot, "PropManager"));
			// the player log's message while Stop waits on a script that asked not to be ended at once
			StandIn.Set(playspace, "m_WaitingOnScriptMsg", new I2.Loc.LocalizedString("scripts/waiting_on_script"));

			SnapPreviewPool previewPool = BuildSnapPreviewPool(inRoot);
			SnapArbiter arbiter = Child<SnapArbiter>(inRoot, "SnapArbiter");
			StandIn.Set(arbiter, "m_PreviewPool", previewPool);
			Child<GearArbiter>(inRoot, "GearArbiter");

			RobotManager manager = AddRobotManager(inRoot);
			StandIn.Set(manager.gameObject.AddComponent<AutosavePreloader>(), "m_Manager", manager);
			BuildColorSampler(inRoot);
			return manager;
		}

		static private BuildZone BuildBuildZone(GameObject inRoot)
		{
			BuildZone zone = Child<BuildZone>(inRoot, "BuildZone");
			BoxCollider box = zone.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(12, 8, 12);
			box.center = new Vector3(0, 2, 0);
			StandIn.Set(zone, "m_Zone", box);
			StandIn.Set(zone, "m_Animator", zone.gameObject.AddComponent<Animator>());
			StandIn.Set(zone, "m_OutOfBoundsMessage", new I2.Loc.LocalizedString("ui_build/out_of_bounds"));
			return zone;
		}

		static private SnapPreviewPool BuildSnapPreviewPool(GameObject inRoot)
		{
			SnapPreviewPool pool = Child<SnapPreviewPool>(inRoot, "SnapPreviewPool");
			StandIn.Set(pool, "m_PoolRoot", Child(pool.gameObject, "Pool").transform);
			// a kinematic body of its own: the preview's zones meet the zones of the robot it hangs on
			StandIn.Set(pool, "m_PreviewPrefab", Prefab<SnapPreview>("SnapPreview", (go, preview) => go.AddComponent<Rigidbody>().isKinematic = true));
			StandIn.Set(pool, "m_ZonePrefab", Prefab<SnapZonePreview>("SnapZonePreview", (go, preview) => {
				BoxCollider box = go.AddComponent<BoxCollider>();
				box.isTrigger = true;
				StandIn.Set(preview, "m_BoxCollider", box);
			}));
			StandIn.Set(pool, "m_ZoneRefPrefab", StandIn.CreatePrefab("SnapZoneRef", null).transform);
			StandIn.Set(pool, "m_VolumePrefab", Prefab<SnapVolumePreview>("SnapVolumePreview", (go, preview) => go.AddComponent<CapsuleCollider>().isTrigger = true));
			StandIn.Set(pool, "m_BoxPrefab", ColliderPreviewPrefab<BoxCollider>("BoxPreview"));
			StandIn.Set(pool, "m_SpherePrefab", ColliderPreviewPrefab<SphereCollider>("SpherePreview"));
			StandIn.Set(pool, "m_CapsulePrefab", ColliderPreviewPrefab<CapsuleCollider>("CapsulePreview"));
			StandIn.Set(pool, "m_MeshPrefab", ColliderPreviewPrefab<MeshCollider>("MeshPreview"));
			StandIn.Set(pool, "m_FaceHighlight", Prefab<PoolableRenderer>("FaceHighlight", (go, highlight) => highlight.renderer = go.AddComponent<SpriteRenderer>()));
			StandIn.Set(pool, "m_RodHighlight", Prefab<PoolableRenderer>("RodHighlight", (go, highlight) => highlight.renderer = go.AddComponent<MeshRenderer>()));
			return pool;
		}

		/// <summary>The line drawn from a microcontroller's port to the part it drives.</summary>
		static private ScriptHubLinkRenderer LinkRendererPrefab()
		{
			return Prefab<ScriptHubLinkRenderer>("LinkRenderer", (link, l) => {
				StandIn.Set(l, "m_LinkLine", link.AddComponent<LineRenderer>());
				StandIn.Set(l, "m_StartPoint", Child(link, "Start"));
				StandIn.Set(l, "m_EndPoint", Child(link, "End"));
				StandIn.Set(l, "m_EndCapPortNumber", Child<TextMeshPro>(link, "Port"));
				StandIn.Set(l, "m_EndPointUI", Child<Canvas>(link, "PortUI"));
			});
		}

		/// <summary>A trigger copy of a part's collider of the given shape, for snap previews.</summary>
		static private ColliderPreview ColliderPreviewPrefab<T>(string name) where T : Collider
		{
			return Prefab<ColliderPreview>(name, (go, preview) => {
				T collider = go.AddComponent<T>();
				collider.isTrigger = true;
				StandIn.Set(preview, "m_Collider", collider);
			});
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
