using System.Linq;
using UnityEngine;
using Xunit;
using static Lorbetor.Tests.InventoryRun;

namespace Lorbetor.Tests
{
	/// <summary>The gadget, gear, sensor and shape parts: taken from the inventory, snapped, resized, and at work live.</summary>
	public class GadgetTests
	{
		[Fact]
		public void EachPartIsTakenFromItsCategorySnappedOntoARobotAndResized()
		{
			PartsUI ui = LoadSandbox();
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			var categories = new (string, string[])[] {
				("Structure", new[] { "Ramp" }), ("Cosmetics", new[] { "FaceScreen" }), ("Motion", new[] { "Gear", "RackGear" }),
				("Control", new[] { "Cockpit" }), ("Gadgets", new[] { "Laser", "Vacuum", "Attractor", "CameraScreen" }), ("Sensors", new[] { "ForceSensor" }) };
			foreach ((string category, string[] ids) in categories)
			{
				SelectCategory(ui, category);
				foreach (string id in ids)
				{
					if (!Shown(ui).Contains(id))
						ui.transform.Find("Pages/Controls/Next").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
					Part part = PlacePart(ui, id);
					Part block = BuildRun.Spawn("Block", new Vector3(-6 * RobotManager.I.robots.Count, 1, -6));
					Vector3 face = part.snapZones[0].cachedTransform.forward;
					int facing = System.Array.FindIndex(block.snapZones, (z) => Vector3.Dot(z.cachedTransform.forward, face) < -0.9f);
					Robot robot = BuildRun.Drag(hand, block, facing, part, 0);
					Assert.Same(robot, block.robot);
					Assert.Contains(robot.buildJoints, (j) => j.IsPartConnected(part) && j.IsPartConnected(block));
					robot.transform.position += new Vector3(0, 0, 6 * RobotManager.I.robots.Count);
				}
			}

			Part ramp = RobotManager.I.robots.SelectMany((r) => r.parts).First((p) => p is Ramp);
			Assert.Equal(new Vector3Int(2, 3, 1), RobotTests.Resize(ramp, new Vector3Int(2, 3, 1)));
			Assert.True(ramp.GetComponentInChildren<MeshCollider>().sharedMesh.bounds.size == new Vector3(2, 3, 1));
			Assert.True(ramp.placeSnapVolume.boxCollider.size == new Vector3(2, 3, 1));

			Part rack = RobotManager.I.robots.SelectMany((r) => r.parts).First((p) => p is RackGear);
			Assert.Equal(new Vector3Int(5, 1, 1), RobotTests.Resize(rack, new Vector3Int(5, 1, 1)));
			Assert.True(rack.GetComponentInChildren<MeshFilter>().sharedMesh.bounds.size == new Vector3(5, 1, 1));

			Cockpit cockpit = (Cockpit) RobotManager.I.robots.SelectMany((r) => r.parts).First((p) => p is Cockpit);
			RobotTests.Resize(cockpit, new Vector3Int(4, 1, 2));
			Assert.True(cockpit.playerScaleObj.transform.parent.localPosition == new Vector3(1.5f, 0, 0.5f));
		}
	}
}
