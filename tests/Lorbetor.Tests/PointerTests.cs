/*
 * Checks that parts dragged from the inventory land where the mouse lets go and snap to their
 * neighbours. It also checks that a part let go over the inventory is not placed. Targets are
 * worked out from the desktop camera, so they follow the view.
 */
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The mouse on the desktop screen: the UI under it takes its presses, the build view the rest.</summary>
	public class PointerTests
	{
		[Fact]
		public void PartsDraggedFromTheInventoryLandUnderThePointerAndSnap()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			InventoryRun.Edit(InventoryRun.Field(ui, "Search"), "heavy");
			PartButton button = InventoryRun.Button(ui, "HeavyBlock");
			Camera cam = PlayerManager.desktopPlayer.cameraController.camera;
			Vector3 focus = PlayerManager.desktopPlayer.cameraController.focalPoint;

			// Three world units to the camera's right of its focal point stays on screen and, as
			// checked below, inside the build zone.
			Vector2 to = cam.WorldToScreenPoint(focus + cam.transform.right * 3);
			Part first = BuildRun.DragFromInventory(button, to);
			Assert.True((to - (Vector2) cam.WorldToScreenPoint(first.worldCenter)).magnitude < 2);
			Assert.True(Playspace.activeBuildZone.bounds.Contains(first.worldCenter));
			Assert.False(first.robot.isHeld);

			// the second one a block's width to the side, face to face with the first
			Part second = BuildRun.DragFromInventory(button, cam.WorldToScreenPoint(first.worldCenter + cam.transform.right * first.robot.scale));
			// Joining is processed over frames, so the wait runs until processing ends and both
			// parts share one robot.
			GameRun.StepUntil(() => !RobotManager.I.isProcessing && first.robot == second.robot, 60);
			Assert.Single(first.robot.buildJoints);
		}

		[Fact]
		public void PartLetGoOverTheInventoryIsNotPlaced()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			InventoryRun.Edit(InventoryRun.Field(ui, "Search"), "heavy");
			PartButton button = InventoryRun.Button(ui, "HeavyBlock");
			Vector2 from = BuildRun.ScreenPoint(button);

			Assert.Null(BuildRun.DragFromInventory(button, from + new Vector2(600, 0), from));
			// Recycled robots' parts can still be in the scene, so only a part whose robot is not
			// recycled counts as placed.
			Assert.DoesNotContain(Object.FindObjectsOfType<Part>(), (p) => p.robot != null && !p.robot.isRecycled);
		}
	}
}
