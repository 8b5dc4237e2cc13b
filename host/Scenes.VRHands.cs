/*
 * Builds the VR hand prefabs and the input-device prefabs that read the controllers. VRHandPrefab
 * makes one hand for a side, adds its controller model and paint cursor, then calls
 * BuildHandPieces for the pieces every hand shares. VRInputDevicePrefabs makes one SteamVR device,
 * whose actions SteamVRAction creates from paths, and two XR devices from XRDevicePrefab. Each
 * prefab builder captures its component inside a callback passed to StandIn.CreatePrefab and
 * returns it afterwards.
 */
using Lorbetor.Materials;
using UnityEngine;
using UnityEngine.SpatialTracking;
using Valve.VR;

namespace Lorbetor.Host
{
	/// <summary>
	/// The VR rig's hands and their input devices, as VRPlayerResources holds them: a hand per side for the controllers the game
	/// finds, and a device per VR runtime that reads them.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// A VR hand as its prefab holds it: the tracked pose of its side's controller moves it; its controller model, the paint
		/// cursor it shows while painting, and the pieces every hand has (hover sphere, button UI, transmitter model).
		/// </summary>
		static private VRHand VRHandPrefab(Handedness inHandedness, VRToolResources inTools)
		{
			// The hand is assigned inside the callback, and the method returns whatever the
			// callback left here, so it stays null unless CreatePrefab runs the callback before it
			// returns.
			VRHand hand = null;
			// The prefab name carries the side; for example, Handedness.Left gives VRHandLeft.
			StandIn.CreatePrefab("VRHand" + inHandedness, (go) => {
				hand = go.AddComponent<VRHand>();
				StandIn.Set(hand, "m_Handedness", inHandedness);
				// m_Controller is fixed to VRController.SteamVRIndex for both sides.
				StandIn.Set(hand, "m_Controller", VRController.SteamVRIndex);
				// the snap volumes are for snapping, not for hovering
				hand.hoverLayerMask = ~(1 << Layers.faceSnap | 1 << Layers.rodSnap);
				// The pose source follows inHandedness: Left reads the left controller's pose, and
				// any other value reads the right one's.
				go.AddComponent<TrackedPoseDriver>().SetPoseSource(DeviceType.GenericXRController, inHandedness == Handedness.Left ? TrackedPose.LeftPose : TrackedPose.RightPose);

				VRControllerModel model = Child<VRControllerModel>(go, "ControllerModel");
				StandIn.Set(model, "m_Holder", Child(model.gameObject, "Holder"));
				StandIn.Set(hand, "m_ControllerModel", model);

				VRPaintCursorModel cursor = Child<VRPaintCursorModel>(go, "PaintCursor");
				// The loop builds every name from the tool. For example, Fill gives
				// m_FillCursorModel with child FillCursor, and m_FillRenderer with child
				// FillPaint.
				foreach (string tool in new string[] { "Theme", "Fill", "Detail" })
				{
					StandIn.Set(cursor, "m_" + tool + "CursorModel", Child(cursor.gameObject, tool + "Cursor"));
					LorbetorMaterialRenderer paint = Child<LorbetorMaterialRenderer>(cursor.gameObject, tool + "Paint");
					// Each paint renderer draws through a single MeshRenderer added on its own
					// object.
					StandIn.Set(paint, "m_Renderers", new Renderer[] { paint.gameObject.AddComponent<MeshRenderer>() });
					StandIn.Set(cursor, "m_" + tool + "Renderer", paint);
				}
				StandIn.Set(cursor, "m_PaintInteractionPoint", Child(cursor.gameObject, "InteractionPoint"));
				StandIn.Set(hand, "m_PaintCursorModel", cursor);

				// The shared pieces come last, after the hand's own fields are set, and they are
				// built on the same hand object.
				BuildHandPieces(hand, inHandedness, inTools);
			});
			return hand;
		}

		/// <summary>
		/// The hands' input devices, one per VR runtime: SteamVR's actions (each bound to the controller's control its name
		/// says) for OpenVR headsets, Unity's XR input for the others.
		/// </summary>
		static private VRHandInputDevice[] VRInputDevicePrefabs()
		{
			SteamVRControllerDevice steam = null;
			StandIn.CreatePrefab("SteamVRControllerDevice", (go) => {
				steam = go.AddComponent<SteamVRControllerDevice>();
				StandIn.Set(steam, "m_Platform", VRPlatform.SteamVR);
				// The action set is an asset created with no setup callback.
				StandIn.Set(steam, "m_ActionSet", StandIn.CreateAsset<SteamVR_ActionSet>(null));
				// SteamVRAction completes each path; for example, in/Trigger becomes
				// /actions/default/in/Trigger.
				StandIn.Set(steam, "m_Primary2dAxis", SteamVRAction<SteamVR_Action_Vector2>("in/Primary2DAxis"));
				StandIn.Set(steam, "m_PrimaryTouch", SteamVRAction<SteamVR_Action_Boolean>("in/Primary2DAxisTouch"));
				StandIn.Set(steam, "m_PrimaryClick", SteamVRAction<SteamVR_Action_Boolean>("in/Primary2DAxisClick"));
				StandIn.Set(steam, "m_PrimaryTrigger", SteamVRAction<SteamVR_Action_Single>("in/Trigger"));
				// The grip is read as the secondary trigger, an analogue Single like the trigger.
				StandIn.Set(steam, "m_SecondaryTrigger", SteamVRAction<SteamVR_Action_Single>("in/Grip"));
				StandIn.Set(steam, "m_PrimaryButton", SteamVRAction<SteamVR_Action_Boolean>("in/PrimaryButton"));
				StandIn.Set(steam, "m_SecondaryButton", SteamVRAction<SteamVR_Action_Boolean>("in/SecondaryButton"));
				// Haptic is the only action under out/ and the only output action.
				StandIn.Set(steam, "m_Haptic", SteamVRAction<SteamVR_Action_Vibration>("out/Haptic"));
			});
			// The devices come in this order: SteamVR, then Oculus, then the one for
			// VRPlatform.Any.
			VRHandInputDevice[] devices = { steam, XRDevicePrefab(VRPlatform.Oculus), XRDevicePrefab(VRPlatform.Any) };
			return devices;
		}

		static private T SteamVRAction<T>(string inPath) where T : SteamVR_Action
		{
			// The path is written in the asset's setup callback, and every action made here lives
			// in the default action set.
			return StandIn.CreateAsset<T>((action) => StandIn.Set(action, "m_FullPath", "/actions/default/" + inPath));
		}

		static private XRControllerDevice XRDevicePrefab(VRPlatform inPlatform)
		{
			XRControllerDevice device = null;
			// Each platform gets its own prefab name; for example, VRPlatform.Oculus gives
			// XRControllerDeviceOculus.
			StandIn.CreatePrefab("XRControllerDevice" + inPlatform, (go) => {
				device = go.AddComponent<XRControllerDevice>();
				StandIn.Set(device, "m_Platform", inPlatform);
			});
			return device;
		}
	}
}
