using System.Collections.Generic;
using Lorbetor.Materials;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The colour sampler of the robot space: a live colour sensor and the desktop eyedropper sampling a part's colour slot.</summary>
	public class ColorSamplingTests
	{
		static private readonly Color Teal = new Color(0.1f, 0.3f, 0.35f);

		/// <summary>A battery with a colour sensor on its front, looking at a plate; the robot space goes live.</summary>
		static private IDictionary<string, object> SensorBeforePlate(Color inPlateColor, out Part outPlate)
		{
			PropsRun.Open();
			Part battery = LiveRig.Spawn("Battery", new Vector3(0, 1, 0));
			Part sensor = LiveRig.Spawn("ColorSensor", new Vector3(0, 1, 1));
			LiveRig.Snap(battery, 4, sensor, 0, JointType.Weld, JointRelationship.Side);
			outPlate = LiveRig.Spawn("Plate", new Vector3(0, 1, 4));
			outPlate.material.OverrideColor(LorbetorMaterial.SlotName(1), inPlateColor);
			PropsRun.SetLive(true);
			BeauUtil.RefCount.AcquireRef(sensor.controllable.scriptHook, 1);
			StandIn.Step(5);
			return sensor.controllable.scriptHook.readoutData;
		}

		[Fact]
		public void ColorSensorReadsTheColourSlotOfThePartBeforeIt()
		{
			IDictionary<string, object> readout = SensorBeforePlate(Teal, out Part plate);

			Assert.Equal(Teal, (Color) readout["color"]);
		}

		[Fact]
		public void ColorSensorTakesWhatItsCameraSeesWhenTheSlotIsFarFromItOrNothingIsAhead()
		{
			IDictionary<string, object> readout = SensorBeforePlate(Color.white, out Part plate);
			Color seen = (Color) readout["color"];
			Assert.NotEqual(Color.white, seen);

			plate.material.OverrideColor(LorbetorMaterial.SlotName(1), Teal);
			StandIn.Step(6);
			Assert.Equal(Teal, (Color) readout["color"]);

			plate.robot.transform.position += Vector3.right * 5;
			StandIn.Step(6);
			Assert.Equal(seen, (Color) readout["color"]);
		}

		[Fact]
		public void EyedropperPicksTheColourSlotOfThePartUnderTheMouse()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			Part plate = InventoryRun.PlacePart(ui, "Plate");
			// the plate's art puts its faces in colour slot 1, the first that the paint fill writes
			plate.material.OverrideColor(LorbetorMaterial.SlotName(1), Teal);
			Camera cam = PlayerManager.desktopPlayer.cameraController.camera;
			plate.robot.transform.position = cam.transform.position + cam.transform.forward * 8;
			Transform colorButton = InventoryRun.OpenPaintThemes().parent.Find("PaintModes/Color");
			colorButton.GetComponent<Toggle>().isOn = true;
			StandIn.Step();
			Transform palette = PlayerManager.desktopPlayer.UI.GetComponentInChildren<ColorPalettePickerUI>().transform;

			InventoryRun.Press(palette, "EyedropperButton");
			Input.mousePosition = cam.WorldToScreenPoint(plate.transform.position);
			StandIn.Step(5);
			Assert.Equal(Teal, palette.Find("VertexEyedropper/Preview/Color").GetComponent<Image>().color);

			InventoryRun.Press(palette, "VertexEyedropper/InputBlocker");
			Assert.Equal(Teal, palette.GetComponentInChildren<AdvancedColorPicker.ColorPicker>(true).CurrentColor);
			Assert.False(palette.Find("VertexEyedropper/InputBlocker").gameObject.activeSelf);
		}
	}
}
