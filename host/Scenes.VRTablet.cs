using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The VR tablet's and hands' own pieces beside its pages: the transmitter bar, and the colour of the transmitter model in a hand.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Places the tablet's and the hands' remaining pieces on a VR player that BuildVRPlayer made.</summary>
		static public void BuildVRTabletPieces(VRPlayer inPlayer)
		{
			GameObject tablet = inPlayer.tablet.gameObject;
			BuildVRTabs(inPlayer.tablet);
			BuildVRTransmitterBar(tablet);
			VRPlayerResources resources = (VRPlayerResources) SerializedValue(inPlayer, "m_Resources");
			foreach (VRHandBase hand in (VRHandBase[]) SerializedValue(resources, "m_Hands"))
			{
				ColorizeTransmitterModel(hand);
				StandIn.Set(hand, "m_TooltipUI", BuildTooltipUI(hand.UI.transform, PlatformMode.VR));
			}
		}

		/// <summary>
		/// The tablet's tabs down its left edge: the parts page (open at the start) and the controls tab, where transmitters are
		/// added and their actions set.
		/// </summary>
		static private ToggleTabGroup BuildVRTabs(Tablet inTablet)
		{
			ControlsTabUI controls = BuildControlsTab(inTablet.transform);
			StandIn.Set(inTablet, "m_ControlsUI", controls);
			ToggleTabGroup group = UI<ToggleTabGroup>(inTablet.transform, "Tabs");
			group.transform.localPosition = new Vector3(-400, 0, 0);
			Component[] panels = { inTablet.partsUI, controls };
			string[] names = { "PartsTab", "ControlsTab" };
			ToggleTabGroup.Tab[] tabs = new ToggleTabGroup.Tab[panels.Length];
			for (int i = 0; i < panels.Length; i++)
			{
				Toggle toggle = UI<Toggle>(group.transform, names[i]);
				toggle.transform.localPosition = new Vector3(0, 100 - i * 60, 0);
				((RectTransform) toggle.transform).sizeDelta = new Vector2(60, 60);
				toggle.gameObject.AddComponent<Image>();
				tabs[i] = new ToggleTabGroup.Tab() { toggle = toggle, gameObject = panels[i].gameObject, startOn = i == 0 };
			}
			StandIn.Set(group, "m_Tabs", tabs);
			StandIn.Set(inTablet, "m_TabsToggleGroup", group);
			return group;
		}

		/// <summary>
		/// The tablet's transmitter bar along its bottom edge: a toggle per transmitter that a hand touches to take that transmitter
		/// into it, and in live mode the camera tool button that a hand touches to put away the transmitter it holds.
		/// </summary>
		static private TransmitterBarUI BuildVRTransmitterBar(GameObject inTablet)
		{
			TransmitterBarUI bar = BuildTransmitterBar(inTablet.transform);
			bar.transform.localPosition = new Vector3(0, -300, 0);
			StandIn.Set(bar, "m_PlatformMode", PlatformMode.VR);
			string[] sides = { "Left", "Center", "Right" };
			for (int i = 0; i < sides.Length; i++)
				bar.transform.Find(sides[i]).localPosition = new Vector3((i - 1) * 200, 0, 0);

			TransmitterItem template = bar.transform.Find("Center/Transmitter").GetComponent<TransmitterItem>();
			((RectTransform) template.transform).sizeDelta = new Vector2(40, 40);
			TargetableField(template);
			StandIn.Set(template.gameObject.AddComponent<VRTransmitterModelActivator>(), "m_Toggle", template);

			VRCameraToolButton cameraTool = UI<VRCameraToolButton>(bar.transform, "CameraTool");
			cameraTool.transform.localPosition = new Vector3(300, 0, 0);
			((RectTransform) cameraTool.transform).sizeDelta = new Vector2(40, 40);
			TargetableField(cameraTool);
			StandIn.Set(bar, "m_CameraToolButton", cameraTool.gameObject);
			return bar;
		}

		/// <summary>What the editor shows of a serialized field.</summary>
		static private object SerializedValue(object inTarget, string inField)
		{
			return inTarget.GetType().GetField(inField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(inTarget);
		}

		/// <summary>The hand's transmitter model takes the colour of the transmitter it shows, on the model's body.</summary>
		static private void ColorizeTransmitterModel(VRHandBase inHand)
		{
			VRTransmitterModel model = inHand.GetComponentInChildren<VRTransmitterModel>(true);
			TransmitterColorizer colorizer = model.gameObject.AddComponent<TransmitterColorizer>();
			StandIn.Set(colorizer, "m_PartMaterial", Child<Materials.LorbetorMaterialRenderer>(model.gameObject, "Body"));
			StandIn.Set(model, "m_Colorizer", colorizer);
		}
	}
}
