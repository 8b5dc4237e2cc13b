/*
 * Checks that colours read back in the robot space match what was painted: the colour sensor's
 * readout in live mode, and the palette picker's eyedropper over parts painted with the paint
 * tool. Both tests build through BuildRun, paint, then step frames before reading.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The colour sampler of the robot space: a live colour sensor and the desktop eyedropper sampling a part's colour slot.</summary>
	public class ColorSamplingTests
	{
		/// <summary>A battery with a colour sensor on its front, looking at a plate painted with the paint tool; the robot space goes live.</summary>
		static private IDictionary<string, object> SensorBeforePlate(Color inPlateColor, out Part outPlate)
		{
			PropsRun.Open();
			Part battery = BuildRun.Place("Battery", new Vector3(0, 1, 0));
			// The sensor goes on the battery's face 5, and the plate is placed ahead along Z so
			// that it lies before the sensor.
			Part sensor = BuildRun.Attach(battery, 5, "ColorSensor", 0, "color sensor");
			outPlate = BuildRun.Place("Plate", new Vector3(0, 1, 4));
			BuildRun.Paint(outPlate, inPlateColor);
			PropsRun.SetLive(true);
			// The readout returned is the hook's own dictionary: callers keep it and read it again
			// after later frames, and each read shows the newer colour.
			BeauUtil.RefCount.AcquireRef(sensor.controllable.scriptHook, 1);
			StandIn.Step(5);
			return sensor.controllable.scriptHook.readoutData;
		}

		[Fact]
		public void ColorSensorReadsThePaintedColourOfThePartBeforeItAndWhatItsCameraSeesWhenNoneIs()
		{
			IDictionary<string, object> readout = SensorBeforePlate(Color.white, out Part plate);
			Assert.Equal(Color.white, (Color) readout["color"]);

			// painted again in the build phase (the stop button), and live again
			PropsRun.SetLive(false);
			BuildRun.Paint(plate, Color.blue);
			PropsRun.SetLive(true);
			StandIn.Step(6);
			Assert.Equal(Color.blue, (Color) readout["color"]);

			// Moving the plate 5 units along X takes it out of the sensor's line.
			plate.roBit.transform.position += Vector3.right * 5;
			StandIn.Step(6);
			// nothing is drawn ahead of it now: its camera sees the clear target
			Assert.Equal(Color.clear, (Color) readout["color"]);
		}

		[Fact]
		public void EyedropperPicksThePaintedColourOfEachPartUnderTheMouse()
		{
			InventoryRun.LoadSandbox();
			Camera cam = PlayerManager.desktopPlayer.cameraController.camera;
			// the two parts are placed where they are seen, apart
			Part[] parts = { BuildRun.Place("Plate", new Vector3(-2, 1, 0)), BuildRun.Place("Beam", new Vector3(2, 1, 0)) };
			Color[] colors = { Color.red, Color.yellow };
			Transform modes = InventoryRun.OpenPaintThemes().parent.Find("PaintModes");
			// Vertex fill is chosen as the paint mode and the paint tool is selected before any
			// part is clicked; each click paints the part under the mouse with the picked colour,
			// which lands in its material's colour slot 1.
			LiveRig.Check(modes.Find("VertexFill"));
			LiveRig.Check(PlayerManager.desktopPlayer.UI.GetComponentsInChildren<DesktopToolItem>().First((t) => t.toolType == DesktopTool.ToolType.Paint).selectable);
			for (int i = 0; i < parts.Length; i++)
			{
				InventoryRun.PickColor(modes.Find("Color"), colors[i]);
				Input.mousePosition = cam.WorldToScreenPoint(parts[i].transform.position);
				StandIn.Step(2);
				InventoryRun.Click();
				Assert.Equal(colors[i], parts[i].material.GetColor(1));
			}

			LiveRig.Check(modes.Find("Color"));
			Transform palette = PlayerManager.desktopPlayer.UI.GetComponentInChildren<ColorPalettePickerUI>().transform;
			for (int i = 0; i < parts.Length; i++)
			{
				// The eyedropper shows the colour under the mouse in its preview; a press on its
				// input blocker takes that colour into the colour picker and hides the blocker,
				// ready for the next part.
				InventoryRun.Press(palette, "EyedropperButton");
				Input.mousePosition = cam.WorldToScreenPoint(parts[i].transform.position);
				StandIn.Step(5);
				Assert.Equal(colors[i], palette.Find("VertexEyedropper/Preview/Color").GetComponent<Image>().color);

				InventoryRun.Press(palette, "VertexEyedropper/InputBlocker");
				Assert.Equal(colors[i], palette.GetComponentInChildren<AdvancedColorPicker.ColorPicker>(true).CurrentColor);
				Assert.False(palette.Find("VertexEyedropper/InputBlocker").gameObject.activeSelf);
			}
		}
	}
}
