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
	}
}
