using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The inventory's part of a challenge or sandbox scene: the desktop player with its screen UI (the parts inventory,
	/// the badge nodes, the tooltip), and the scene's preload (the inventory's 3D icons).
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// A sandbox scene holding what the inventory needs: the scene's preload, the robot space, the players,
		/// and the desktop player's inventory.
		/// </summary>
		static public void BuildInventorySandbox(Scene scene)
		{
			GameObject root = new GameObject("Sandbox");
			root.AddComponent<PreloadController>();
			root.AddComponent<InventoryPreloader>();
			BuildRobotSpace(root);
			PlayerManager players = BuildPlayers();
			BuildInventoryUI(players.GetComponentInChildren<DesktopPlayer>(true));
		}

		/// <summary>
		/// The desktop screen's inventory: the badge nodes, the parts tab, and the tooltip the mouse hand opens.
		/// </summary>
		static public void BuildInventoryUI(DesktopPlayer player)
		{
			DesktopUI ui = player.UI;
			StandIn.Set(ui, "m_BadgeNodeManager", BuildBadgeNodeManager(ui.transform));
			StandIn.Set(ui, "m_PartsUI", BuildPartsUI(ui.transform, PlatformMode.Desktop));
			StandIn.Set(player.hand, "m_TooltipUI", BuildTooltipUI(ui.transform, PlatformMode.Desktop));
		}

		/// <summary>
		/// The tooltip: title, description, warning, and an asset's stats (mass, size, cost, power), tags, 3D icon and guide.
		/// </summary>
		static public TooltipUI BuildTooltipUI(Transform parent, PlatformMode platform)
		{
			TooltipUI tooltip = UI<TooltipUI>(parent, "Tooltip");
			StandIn.Set(tooltip, "m_PlatformMode", platform);
			RectTransform holder = UI<RectTransform>(tooltip.transform, "Holder");
			StandIn.Set(tooltip, "m_Holder", holder);
			StandIn.Set(tooltip, "m_TitleText", UI<TextMeshProUGUI>(holder, "Title"));
			StandIn.Set(tooltip, "m_DescriptionText", UI<TextMeshProUGUI>(holder, "Description"));
			RectTransform warning = UI<RectTransform>(holder, "Warning");
			StandIn.Set(tooltip, "m_WarningHolder", warning.gameObject);
			StandIn.Set(tooltip, "m_WarningText", UI<TextMeshProUGUI>(warning, "Text"));

			RectTransform stats = UI<RectTransform>(holder, "Stats");
			StandIn.Set(tooltip, "m_StatsHolder", stats.gameObject);
			foreach (string stat in new[] { "Mass", "Size", "Cost", "Power" })
				StandIn.Set(tooltip, "m_" + stat + "Text", UI<TextMeshProUGUI>(UI<RectTransform>(stats, stat), "Value"));
			StandIn.Set(tooltip, "m_CostPerUnitText", UI<TextMeshProUGUI>(stats, "CostPerUnit"));
			StandIn.Set(tooltip, "m_CostPerUnitFormatStr", new I2.Loc.LocalizedString("inventory/cost_per_unit"));
			StandIn.Set(tooltip, "m_CostPerUnitAnimator", stats.gameObject.AddComponent<Animator>());
			StandIn.Set(tooltip, "m_IconHolder", UI<RectTransform>(holder, "Icon"));

			TooltipGuideUI guide = UI<TooltipGuideUI>(holder, "Guide");
			StandIn.Set(guide, "m_Mount", guide.transform);
			StandIn.Set(tooltip, "m_GuideUI", guide);

			InventoryTagList tags = UI<InventoryTagList>(holder, "Tags");
			StandIn.Set(tags, "m_ParentGroup", tags.gameObject.AddComponent<VerticalLayoutGroup>());
			InventoryTagItem tag = UI<InventoryTagItem>(tags.transform, "Tag");
			StandIn.Set(tag, "m_Text", UI<TextMeshProUGUI>(tag.transform, "Text"));
			StandIn.Set(tag, "m_PrimaryGraphic", tag.gameObject.AddComponent<Image>());
			StandIn.Set(tag, "m_SecondaryGraphic", UI<Image>(tag.transform, "Border"));
			StandIn.Set(tags, "m_ItemTemplate", tag);
			StandIn.Set(tooltip, "m_TagList", tags);
			StandIn.Set(tooltip, "m_FilterConfig", Resources.Load<InventoryFilterConfig>("Inventory/FilterConfig"));
			return tooltip;
		}

		static private BadgeNodeManager BuildBadgeNodeManager(Transform parent)
		{
			BadgeNodeManager manager = UI<BadgeNodeManager>(parent, "BadgeNodes");
			StandIn.Set(manager, "m_PoolRoot", UI<RectTransform>(manager.transform, "Pool"));
			StandIn.Set(manager, "m_CallToActionPrefab", StandIn.CreatePrefab("CallToActionBadge", (go) => go.AddComponent<RectTransform>()).AddComponent<NotificationBadge>());
			return manager;
		}

		/// <summary>
		/// The parts inventory: category list, filter (search, max cost and mass, flags), pages of part buttons.
		/// </summary>
		static public PartsUI BuildPartsUI(Transform parent, PlatformMode platform)
		{
			PartsUI parts = UI<PartsUI>(parent, "PartsUI");
			StandIn.Set(parts, "m_PlatformMode", platform);
			StandIn.Set(parts, "m_Title", UI<TextMeshProUGUI>(parts.transform, "Title"));

			CategoryListUI categories = UI<CategoryListUI>(parts.transform, "Categories");
			StandIn.Set(categories, "m_ToggleGroup", categories.gameObject.AddComponent<EventToggleGroup>());
			StandIn.Set(categories, "m_ItemTemplate", CategoryItemTemplate(categories.transform));
			StandIn.Set(parts, "m_CategoryListUI", categories);

			StandIn.Set(parts, "m_FilterUI", BuildPartFilterUI(parts.transform));

			ItemView view = UI<ItemView>(parts.transform, "Items");
			StandIn.Set(parts, "m_ItemView", view);
			StandIn.Set(parts, "m_Pages", BuildPages(parts.transform));
			StandIn.Set(parts, "m_PoolRoot", UI<RectTransform>(parts.transform, "ButtonPool"));
			StandIn.Set(parts, "m_DummyItemParent", UI<RectTransform>(parts.transform, "DummyNodes"));
			StandIn.Set(parts, "m_DummyItemNode", StandIn.CreatePrefab("DummyNode", (go) => go.AddComponent<RectTransform>()).AddComponent<BadgeNode>());
			StandIn.Set(parts, "m_ButtonTemplate", StandIn.CreatePrefab("PartButton", (go) => BuildPartButton(go, categories)).GetComponent<PartButton>());
			return parts;
		}

		static private CategoryItem CategoryItemTemplate(Transform parent)
		{
			CategoryItem item = UI<CategoryItem>(parent, "Category");
			StandIn.Set(item, "m_Selectable", item.gameObject.AddComponent<Toggle>());
			StandIn.Set(item, "m_TextTMP", UI<TextMeshProUGUI>(item.transform, "Name"));
			StandIn.Set(item, "m_Node", UI<BadgeNode>(item.transform, "Badge"));
			StandIn.Set(item, "m_BadgeNode", item.node);
			return item;
		}

		static private PartFilterUI BuildPartFilterUI(Transform parent)
		{
			PartFilterUI filter = UI<PartFilterUI>(parent, "Filter");
			StandIn.Set(filter, "m_SearchField", Field(filter.transform, "Search", Keyboard.Mode.Standard));
			StandIn.Set(filter, "m_CostField", Field(filter.transform, "MaxCost", Keyboard.Mode.Numpad));
			StandIn.Set(filter, "m_MassField", Field(filter.transform, "MaxMass", Keyboard.Mode.Numpad));
			filter.m_ClearButton = UI<Button>(filter.transform, "Clear");
			filter.m_FilterIndicator = UI<Image>(filter.transform, "Indicator").gameObject;
			RectTransform popup = UI<RectTransform>(filter.transform, "Flags");
			StandIn.Set(filter, "m_PopupObject", popup);
			StandIn.Set(filter, "m_InventoryFilterConfig", Resources.Load<InventoryFilterConfig>("Inventory/FilterConfig"));

			PartFilterItem flag = UI<PartFilterItem>(popup, "Flag");
			Toggle toggle = flag.gameObject.AddComponent<Toggle>();
			toggle.targetGraphic = UI<Image>(flag.transform, "Border");
			toggle.graphic = UI<Image>(flag.transform, "Check");
			StandIn.Set(flag, "m_Toggle", toggle);
			StandIn.Set(flag, "m_Text", UI<TextMeshProUGUI>(flag.transform, "Name"));
			StandIn.Set(filter, "m_ItemTemplate", flag);
			return filter;
		}

		static private KeyboardField Field(Transform parent, string name, Keyboard.Mode mode)
		{
			KeyboardField field = UI<KeyboardField>(parent, name);
			StandIn.Set(field, "m_Mode", mode);
			StandIn.Set(field, "m_InputFieldTMP", field.gameObject.AddComponent<TMP_InputField>());
			return field;
		}

		static private PagesControl BuildPages(Transform parent)
		{
			PagesControl pages = UI<PagesControl>(parent, "Pages");
			RectTransform root = UI<RectTransform>(pages.transform, "Root");
			StandIn.Set(pages, "m_Root", root);
			StandIn.Set(pages, "m_Template", UI<RectTransform>(root, "Page"));
			GameObject controls = UI<RectTransform>(pages.transform, "Controls").gameObject;
			StandIn.Set(pages, "m_ControlsHolder", controls);
			StandIn.Set(pages, "m_PageTextTMP", UI<TextMeshProUGUI>(controls.transform, "PageText"));
			StandIn.Set(pages, "m_NextButton", UI<Button>(controls.transform, "Next"));
			StandIn.Set(pages, "m_PrevButton", UI<Button>(controls.transform, "Prev"));
			return pages;
		}

		/// <summary>
		/// A part button: icon, lock icon, tooltip, badge node with its "new", "gift" and "featured" badges.
		/// </summary>
		static private void BuildPartButton(GameObject go, CategoryListUI categories)
		{
			go.AddComponent<RectTransform>();
			PartButton button = go.AddComponent<PartButton>();
			button.targetGraphic = go.AddComponent<Image>();
			StandIn.Set(button, "m_Icon", UI<Image>(go.transform, "Icon"));
			Image locked = UI<Image>(go.transform, "Locked");
			locked.gameObject.SetActive(false);
			StandIn.Set(button, "m_LockedIcon", locked);
			StandIn.Set(button, "m_CosmeticLockedIcon", locked);
			StandIn.Set(button, "m_Tooltip", go.AddComponent<Tooltip>());
			StandIn.Set(button, "m_CategoryListUI", categories);

			BadgeNode node = UI<BadgeNode>(go.transform, "Badge");
			StandIn.Set(node, "m_OptionalNewBadge", Badge(node.transform, "New"));
			StandIn.Set(node, "m_OptionalGiftBadge", Badge(node.transform, "Gift"));
			StandIn.Set(node, "m_OptionalFeaturedBadge", Badge(node.transform, "Featured"));
			StandIn.Set(button, "m_Node", node);
		}

		static private SimpleBadgeAnim Badge(Transform parent, string name)
		{
			SimpleBadgeAnim badge = UI<SimpleBadgeAnim>(parent, name);
			badge.gameObject.SetActive(false);
			return badge;
		}

		static private T UI<T>(Transform parent, string name) where T : Component
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}
	}
}
