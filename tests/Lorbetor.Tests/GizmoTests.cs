/*
 * Drives the desktop build tools with the mouse in the workshop: clicking selects a part, dragging
 * the rotate gizmo's ring turns it, and dragging across empty view boxes parts into the selection.
 * Checks read part transforms, the selection, the select box and the undo state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The desktop build tools' selection and gizmos, played with the mouse in the sandbox.</summary>
	public class GizmoTests
	{
		[Fact]
		public void RotateGizmoTurnsTheSelectedPartByADragOfItsRing()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Part beam = BuildRun.Place("Beam", new Vector3(0, 1, 0));

			// the rotate tool: a click on the beam selects it, and the rings show round it
			PlayerRun.Tap(KeyCode.Alpha3);
			PlayerRun.Point(player, beam.transform.position);
			Assert.Same(beam.interactable, player.hand.hoveringInteractable);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.True(beam.isSelected);
			Transform ring = TransformGizmo.I.transform.Find("Rotate/Y");
			Assert.True(ring.gameObject.activeInHierarchy);

			// the mouse on the ring a quarter turn round it: the beam turns with it about the vertical, as one edit
			Vector3 center = TransformGizmo.I.transform.position;
			// The point (−side, 0, −side) lies one ring radius from the centre, since side × √2 =
			// lossyScale.x; moving to (side, 0, −side) sweeps a quarter turn round the vertical.
			float side = ring.lossyScale.x * Mathf.Sqrt(0.5f);
			Vector3 from = center + new Vector3(-side, 0, -side), to = center + new Vector3(side, 0, -side);
			PlayerRun.Point(player, from);
			Assert.Same(ring.gameObject, player.hand.hoveringInteractable.gameObject);
			PlayerRun.Drag(PlayerRun.OnScreen(player, from), PlayerRun.OnScreen(player, to), 4);
			// After the 90-degree turn the beam's right axis points along +z within 0.1 degrees,
			// and its up axis is unchanged.
			Assert.True(Vector3.Angle(Vector3.forward, beam.transform.right) < 0.1f, beam.transform.right.ToString());
			Assert.True(Vector3.Angle(Vector3.up, beam.transform.up) < 0.1f);
			// canUndo shows the turn was recorded as an edit.
			Assert.True(manager.canUndo);
		}

		[Fact]
		public void DraggingABoxInTheViewSelectsThePartsInsideIt()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Part a = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part b = BuildRun.Place("Block", new Vector3(2, 1, 0));
			Part outside = BuildRun.Place("Block", new Vector3(0, 1, 6));

			// with the grab tool, a click selects a part; a drag from beside the two parts to the other side of them boxes them in, in its stead
			PlayerRun.Point(player, outside.transform.position);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.True(outside.isSelected);
			Vector3 onA = PlayerRun.OnScreen(player, a.transform.position), onB = PlayerRun.OnScreen(player, b.transform.position);
			Vector3 margin = new Vector3(60, 60, 0);
			// The corners come from Min and Max of the two screen points, widened by a 60-pixel
			// margin, so the box holds both parts whichever lies further left or higher on screen.
			PlayerRun.Drag(Vector3.Min(onA, onB) - margin, Vector3.Max(onA, onB) + margin, 3);
			// Sorting by x makes the comparison independent of selection order.
			Assert.Equal(new[] { a, b }, manager.partSelection.objects.OrderBy(p => p.transform.position.x));
			Assert.False(outside.isSelected);
			Assert.False(player.UI.selectBox.gameObject.activeSelf);

			// Escape with a box held ends the box, keeping the selection, and opens no pause menu
			Input.mousePosition = Vector3.Min(onA, onB) - margin;
			// The button is pressed and moved by hand here, so the box is still held when Escape
			// is tapped.
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Input.mousePosition += margin;
			StandIn.Step(2);
			Assert.True(player.UI.selectBox.gameObject.activeSelf);
			PlayerRun.Tap(KeyCode.Escape);
			Assert.False(player.UI.selectBox.gameObject.activeSelf);
			Assert.False(ChallengeRun.Field<GameObject>(player.UI.pauseUI, "m_Holder").activeSelf);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(2);
			Assert.Equal(new[] { a, b }, manager.partSelection.objects.OrderBy(p => p.transform.position.x));
		}
	}
}
