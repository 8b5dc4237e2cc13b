using System.Globalization;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.InventoryRun;

namespace Lorbetor.Tests
{
	public class InventoryTests
	{
		[Fact]
		public void PartsBrowseByCategoryPageSearchAndFilter()
		{
			PartsUI ui = LoadSandbox();
			Assert.Equal(new[] { "Block", "Beam", "Plate", "Rod" }, Shown(ui));
			Assert.Equal("1 / 2", ui.transform.Find("Pages/Controls/PageText").GetComponent<TextMeshProUGUI>().text);

			ui.transform.Find("Pages/Controls/Next").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(new[] { "Hub" }, Shown(ui));

			SelectCategory(ui, "Power");
			Assert.Equal(new[] { "Battery" }, Shown(ui));

			Field(ui, "Search").text = "b";
			StandIn.Step();
			Assert.Equal(new[] { "Block", "Beam", "Hub", "Battery" }, Shown(ui));

			Field(ui, "Search").text = "";
			SelectCategory(ui, "Structure");
			Edit(Field(ui, "MaxCost"), "2");
			Assert.Equal(new[] { "Block", "Plate", "Rod", "Hub" }, Shown(ui));
			Edit(Field(ui, "MaxMass"), "0.3");
			Assert.Equal(new[] { "Block", "Plate", "Rod" }, Shown(ui));
		}
	
		[Fact]
		public void LockedPartShowsLockedThenItsGiftAndNewBadgeUntilSeen()
		{
			PartsUI ui = LoadSandbox();
			SelectCategory(ui, "Cosmetics");
			PartButton hat = Button(ui, "TopHat");
			Assert.True(hat.transform.Find("Locked").gameObject.activeSelf);
			Assert.False(hat.interactable);

			InventoryManager.I.UnlockInventoryGroup(Resources.Load<InventoryGroup>("Inventory/LockedCosmetics"));
			StandIn.Step();
			Assert.False(hat.transform.Find("Locked").gameObject.activeSelf);
			Assert.True(hat.transform.Find("Badge/Gift").gameObject.activeSelf);

			PlayerRun.Click(hat.gameObject);
			GameRun.StepUntil(() => InventoryManager.I.partsLockStateTable.GetState(hat.metadata) == LockState.Owned, 60);
			StandIn.Step();
			Assert.True(hat.transform.Find("Badge/New").gameObject.activeSelf);

			SelectCategory(ui, "Structure");
			Assert.Equal(LockState.Unlocked, InventoryManager.I.partsLockStateTable.GetState(hat.metadata));
			SelectCategory(ui, "Cosmetics");
			StandIn.Step();
			Assert.False(hat.transform.Find("Badge/New").gameObject.activeSelf);
		}
	
		[Fact]
		public void PartTakenFromInventoryIsPlacedOnClick()
		{
			PartsUI ui = LoadSandbox();
			PlayerRun.Click(Button(ui, "Beam").gameObject);
			StandIn.Step(2);
			Assert.IsType<PlaceTool>(PlayerManager.desktopPlayer.tool);
			Robot robot = Assert.Single(RobotManager.I.robots);
			Assert.True(robot.isHeld);
			Assert.Equal("Beam", Assert.Single(robot.parts).metadata.id);

			Click();
			Assert.False(robot.isHeld);
			Assert.Same(robot, Assert.Single(RobotManager.I.robots));
			Assert.IsType<GrabTool>(PlayerManager.desktopPlayer.tool);
		}

		[Fact]
		public void PartTakenFromInventoryIsThrownAwayOnRightClick()
		{
			PartsUI ui = LoadSandbox();
			PlayerRun.Click(Button(ui, "Block").gameObject);
			StandIn.Step(2);
			Assert.Single(RobotManager.I.robots);

			PlayerRun.Tap(KeyCode.Mouse1);
			StandIn.Step(2);
			Assert.Empty(RobotManager.I.robots);
			Assert.IsType<GrabTool>(PlayerManager.desktopPlayer.tool);
		}
	
		[Fact]
		public void PartTooltipShowsNameCostAndMass()
		{
			PartsUI ui = LoadSandbox();
			ExecuteEvents.Execute(Button(ui, "Beam").gameObject, PlayerRun.Pointer(), ExecuteEvents.pointerEnterHandler);
			StandIn.Step(30);

			TooltipUI tooltip = PlayerManager.desktopPlayer.hand.tooltipUI;
			Assert.True(tooltip.isOpen);
			Assert.Equal("Beam", Text(tooltip, "Holder/Title"));
			Assert.Equal("$3", Text(tooltip, "Holder/Stats/Cost/Value"));
			Assert.Equal("$1 per unit", Text(tooltip, "Holder/Stats/CostPerUnit"));
			Assert.Equal(0.6f, float.Parse(Text(tooltip, "Holder/Stats/Mass/Value"), CultureInfo.InvariantCulture));
			Assert.Equal("3 x 1 x 1", Text(tooltip, "Holder/Stats/Size/Value"));
		}

		static private string Text(Component inRoot, string inPath)
		{
			return inRoot.transform.Find(inPath).GetComponent<TextMeshProUGUI>().text;
		}
	}
}
