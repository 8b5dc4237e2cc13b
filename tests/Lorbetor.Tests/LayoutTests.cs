using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The lists of the UI laid out by their layout groups: each item has a place of its own on the screen.</summary>
	public class LayoutTests
	{
		[Fact]
		public void PartButtonDraggedFromItsOwnPlaceGivesItsPart()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			DesktopCamera view = PlayerManager.desktopPlayer.cameraController;
			Part part = BuildRun.DragFromInventory(ui.GetComponentsInChildren<PartButton>()[1], view.camera.WorldToScreenPoint(view.focalPoint + view.camera.transform.right * 3));
			Assert.Equal("Beam", part.metadata.id);
		}

		[Fact]
		public void AButtonsOpenTooltipLetsThePressThroughToIt()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			PartButton button = ui.GetComponentsInChildren<PartButton>()[1];
			TooltipUI tooltip = PlayerManager.desktopPlayer.UI.GetComponentInChildren<TooltipUI>(true);
			Input.mousePosition = BuildRun.ScreenPoint(button);
			GameRun.StepUntil(() => tooltip.isOpen, 120);
			StandIn.Step(30);

			// the tooltip's title lies over the button: a drag from there still takes the part, and the tooltip stays open meanwhile
			Vector2 over = BuildRun.ScreenPoint(tooltip.transform.Find("Holder/Title"));
			Assert.True(((RectTransform) button.transform).rect.Contains(over - BuildRun.ScreenPoint(button)));
			Assert.True(tooltip.isOpen);
			DesktopCamera view = PlayerManager.desktopPlayer.cameraController;
			BuildRun.DragMouse(over, view.camera.WorldToScreenPoint(view.focalPoint + view.camera.transform.right * 3));
			Part part = Object.FindObjectsOfType<Part>().Single((p) => p.robot != null);
			Assert.Equal("Beam", part.metadata.id);
		}
	}
}
