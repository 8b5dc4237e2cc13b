/*
 * Builds the headset-side scene pieces in code, filling each component's serialized fields with
 * child objects that UI<T> and Child create under a parent. BuildPlatformSwitch makes a
 * self-contained group and returns it. BuildVRPlayerPieces and BuildHandPieces fill a player and a
 * hand that already exist, and BuildHandPieces gives its HandUI the handedness and tool resources
 * passed in. BuildTrashcan hangs a carriable can under a trash slot and points it back at that
 * slot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// What a headset brings to the scenes: the platform switch (shown only with a headset) and the VR player's pieces.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// A group of platform buttons, one per mode, that shows only when a headset is present: a button's click sets its mode.
		/// </summary>
		static public VRAvailableGroup BuildPlatformSwitch(GameObject parent, params PlatformMode[] inModes)
		{
			// The object stays inactive while its components are added and filled, so Unity runs
			// no Awake or OnEnable on VRAvailableGroup or the buttons until the SetActive(true) at
			// the end, when m_Groups and every mode are already set.
			GameObject go = new GameObject("PlatformSwitch", typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(parent.transform, false);
			VRAvailableGroup group = go.AddComponent<VRAvailableGroup>();
			// All buttons go under one Buttons object, which becomes the only entry of m_Groups
			// below, so the group shows or hides them together.
			GameObject buttons = UI<RectTransform>(go.transform, "Buttons").gameObject;
			foreach (PlatformMode mode in inModes)
			{
				// Each button is named after its mode; for example, PlatformMode.VR gives
				// VRButton. Passing a mode twice makes two buttons with the same name.
				Button button = UI<Button>(buttons.transform, mode + "Button");
				ActivatePlatformMode activate = button.gameObject.AddComponent<ActivatePlatformMode>();
				// The mode is written before the click is wired, so ActivateMode reads its own
				// button's mode.
				StandIn.Set(activate, "m_PlatformMode", mode);
				StandIn.AddPersistentListener(button.onClick, activate.ActivateMode);
			}
			StandIn.Set(group, "m_Groups", new GameObject[] { buttons });
			go.SetActive(true);
			return group;
		}

		/// <summary>
		/// The VR player's world pieces: the grid and the move-and-scale UI between the hands that show while the player takes
		/// hold of the world, the target UI of live mode's robot following (its reach a ring), and the readout of a two-handed resize.
		/// </summary>
		static private void BuildVRPlayerPieces(VRPlayer inPlayer, VRPlayerTransform inSpace)
		{
			// Every piece is parented under the player's own object; inSpace only receives
			// references to them.
			GameObject go = inPlayer.gameObject;
			StandIn.Set(inSpace, "m_Grid", Child(go, "Grid"));

			VRPlayerTransformUI transformUI = UI<VRPlayerTransformUI>(go.transform, "TransformUI");
			// Each of the three UIs gets its own Canvas, so each renders as a separate canvas
			// under the player.
			transformUI.gameObject.AddComponent<Canvas>();
			StandIn.Set(transformUI, "m_Controller", inSpace);
			// the scale mark slides along its own width, from the largest scale at its left to the smallest at its right
			RectTransform scaleMark = UI<Image>(transformUI.transform, "ScaleIndicator").rectTransform;
			scaleMark.sizeDelta = new Vector2(200, 10);
			StandIn.Set(transformUI, "m_ScaleIndicator", scaleMark);
			StandIn.Set(transformUI, "m_ScaleLabel", UI<TextMeshProUGUI>(transformUI.transform, "ScaleLabel"));
			StandIn.Set(transformUI, "m_HandLine", UI<Image>(UI<RectTransform>(transformUI.transform, "HandLines"), "HandLine").rectTransform);
			StandIn.Set(transformUI, "m_ViewCamera", Child<Camera>(transformUI.gameObject, "ViewCamera"));
			StandIn.Set(transformUI, "m_ViewRect", UI<RawImage>(transformUI.transform, "View").rectTransform);
			// inSpace gets the transform UI only after all of that UI's fields are filled.
			StandIn.Set(inSpace, "m_TransformUI", transformUI);

			VRPlayerTargetUI targetUI = UI<VRPlayerTargetUI>(go.transform, "TargetUI");
			targetUI.gameObject.AddComponent<Canvas>();
			// Position holds the ring, the forward mark and the height bar, so they move as one;
			// the angle readout has its own holder beside it.
			RectTransform position = UI<RectTransform>(targetUI.transform, "Position");
			StandIn.Set(targetUI, "m_PositionHolder", position);
			StandIn.Set(targetUI, "m_RadiusIndicator", UI<RingGraphic>(position, "Radius"));
			StandIn.Set(targetUI, "m_ForwardIndicator", UI<Image>(position, "Forward"));
			// Height nests the current, min and max marks, so they share the bar's frame.
			RectTransform height = UI<RectTransform>(position, "Height");
			StandIn.Set(targetUI, "m_HeightIndicator", height);
			StandIn.Set(targetUI, "m_CurrentHeightIndicator", UI<RectTransform>(height, "Current"));
			StandIn.Set(targetUI, "m_MinHeightIndicator", UI<Image>(height, "Min"));
			StandIn.Set(targetUI, "m_MaxHeightIndicator", UI<Image>(height, "Max"));
			RectTransform angle = UI<RectTransform>(targetUI.transform, "Angle");
			StandIn.Set(targetUI, "m_AngleHolder", angle);
			StandIn.Set(targetUI, "m_AngleIndicator", UI<Image>(angle, "Current").rectTransform);
			StandIn.Set(targetUI, "m_MinAngleIndicator", UI<Image>(angle, "Min"));
			StandIn.Set(targetUI, "m_MaxAngleIndicator", UI<Image>(angle, "Max"));
			StandIn.Set(inSpace, "m_TargetUI", targetUI);

			// the resize readout: an arrow at each end of each axis, and the size label
			VRResizeUI resize = UI<VRResizeUI>(go.transform, "ResizeUI");
			resize.gameObject.AddComponent<Canvas>();
			GameObject holder = Child(resize.gameObject, "Holder");
			// The six slots are indexed 0 to 5 and named Arrow0 to Arrow5, and m_Arrows keeps that
			// order.
			Transform[] arrows = new Transform[6];
			for (int i = 0; i < arrows.Length; i++)
				arrows[i] = Child(holder, "Arrow" + i).transform;
			StandIn.Set(resize, "m_Holder", holder);
			StandIn.Set(resize, "m_Arrows", arrows);
			StandIn.Set(resize, "m_Label", UI<TextMeshProUGUI>(resize.transform, "Label"));
		}

		/// <summary>
		/// A hand's pieces as its prefab holds them, the fallback's and the VR rig's alike: the hover sphere, the transmitter model
		/// it shows when it holds one, and the hand's button UI (a button per input, the laser pointer, the eyedropper's colour
		/// preview and the x-ray of its hover sphere).
		/// </summary>
		static private void BuildHandPieces(VRHandBase inHand, Handedness inHandedness, VRToolResources inTools)
		{
			GameObject go = inHand.gameObject;
			// The hover sphere is made first because the colour block and the x-ray further down
			// are children of it.
			GameObject sphere = Child(go, "HoverSphere");
			StandIn.Set(inHand, "m_HoverSphereTransform", sphere.transform);

			VRTransmitterModel transmitter = Child<VRTransmitterModel>(go, "TransmitterModel");
			// The listening animation, joystick and trigger are children of the transmitter model,
			// so they move with it.
			StandIn.Set(transmitter, "m_ListeningAnim", Child(transmitter.gameObject, "Listening"));
			StandIn.Set(transmitter, "m_Joystick", Child(transmitter.gameObject, "Joystick").transform);
			StandIn.Set(transmitter, "m_Trigger", Child(transmitter.gameObject, "Trigger").transform);
			StandIn.Set(inHand, "m_TransmitterModel", transmitter);

			HandUI ui = Child<HandUI>(go, "UI");
			StandIn.Set(ui, "m_Hand", inHand);
			StandIn.Set(ui, "m_Handedness", inHandedness);
			StandIn.Set(ui, "m_Resources", inTools);
			// Each field name drops its m_ prefix to name its child, so m_UpButton gets an object
			// named UpButton and m_Button1 one named Button1.
			foreach (string button in new string[] { "m_UpButton", "m_DownButton", "m_LeftButton", "m_RightButton", "m_CenterButton", "m_Button1", "m_TriggerButton" })
				StandIn.Set(ui, button, ToolButton(ui.gameObject, button.Substring(2)));
			// The grip is not a single button like the inputs above: it has its own component that
			// holds a left and a right button.
			VRToolGripButton grip = Child<VRToolGripButton>(ui.gameObject, "GripButton");
			StandIn.Set(grip, "m_LeftButton", ToolButton(grip.gameObject, "Left"));
			StandIn.Set(grip, "m_RightButton", ToolButton(grip.gameObject, "Right"));
			StandIn.Set(ui, "m_GripButton", grip);
			// The colour block goes on the sphere's Color renderer, not on the UI object, and
			// HandUI holds it as m_HoverSphereColor.
			StandIn.Set(ui, "m_HoverSphereColor", Child<MeshRenderer>(sphere, "Color").gameObject.AddComponent<ColorPropertyBlock>());

			LaserPointer laser = Child<LaserPointer>(ui.gameObject, "Laser");
			// The laser's line and its colour block are added on the Laser object itself.
			StandIn.Set(laser, "m_LineRenderer", laser.gameObject.AddComponent<LineRenderer>());
			StandIn.Set(laser, "m_LineColor", laser.gameObject.AddComponent<ColorPropertyBlock>());
			StandIn.Set(ui, "m_LaserPointer", laser);
			StandIn.Set(ui, "m_CloneParticles", Child<ParticleSystem>(ui.gameObject, "CloneParticles"));

			VREyedropperHandUI eyedropper = UI<VREyedropperHandUI>(ui.transform, "Eyedropper");
			StandIn.Set(eyedropper, "m_ColorPreviewImage", UI<Image>(eyedropper.transform, "Preview"));
			StandIn.Set(eyedropper, "m_DebugText", UI<TextMeshProUGUI>(eyedropper.transform, "Debug"));
			// The eyedropper is built while active so that its fields can be filled, then switched
			// off so it starts hidden.
			eyedropper.gameObject.SetActive(false);
			StandIn.Set(ui, "m_EyedropperUI", eyedropper);

			// The x-ray is a child of the hover sphere, not of the UI, so it follows the sphere.
			XRay xray = Child<XRay>(sphere, "XRay");
			StandIn.Set(xray, "m_Renderer", xray.gameObject.AddComponent<MeshRenderer>());
			StandIn.Set(ui, "m_HoverSphereXRay", xray);
			// m_UI is set last, once every HandUI field is filled.
			StandIn.Set(inHand, "m_UI", ui);
		}

		/// <summary>
		/// The can that stands in the trash slot: a VR hand can pick it up and carry it; let go, it goes back into its slot.
		/// </summary>
		static public Trashcan BuildTrashcan(TrashSlot inSlot)
		{
			GameObject go = Child(inSlot.gameObject, "Can");
			// The BoxCollider and Interactable let a hand find the can. The Rigidbody is
			// kinematic, so gravity and collisions do not move it; only the code that carries it
			// does.
			go.AddComponent<BoxCollider>();
			go.AddComponent<Interactable>();
			go.AddComponent<Rigidbody>().isKinematic = true;
			Trashcan can = go.AddComponent<Trashcan>();
			StandIn.Set(can, "m_Throwable", go.AddComponent<Throwable>());
			// Enabled and Disabled are two child objects, one for each state of the can, and they
			// are set through public fields rather than by name.
			can.enabledState = Child(go, "Enabled");
			can.disabledState = Child(go, "Disabled");
			// trashSlot points back at the slot the can is parented to.
			can.trashSlot = inSlot;
			return can;
		}
	}
}
