/*
 * Shared enums for badges, inventory filters, input, hot keys, resizing and VR tools; the [Flags]
 * ones combine with bitwise OR, the others pick one value.
 */
using System;

namespace Lorbetor
{
	/// <summary>
	/// Not marked [Flags], yet each named badge is one bit and All is 15, the OR of 1, 2, 4 and 8.
	/// </summary>
	public enum BadgeID : byte
	{
		CallToAction = 1,
		New = 2,
		Gift = 4,
		Featured = 8,
		All = 15,
		None = 0
	}

	[Flags]
	public enum ConstructFilterFlags : uint
	{
		Other = 1,
		Controlled = 2,
		All = 3
	}

	public enum EditType
	{
		Add = 0,
		Modify = 1,
		Remove = 2
	}

	public enum GrabRotationMode
	{
		Normal = 0,
		Free = 1,
		Locked = 2
	}

	/// <summary>
	/// Unity stores serialized enums by number, so renumbering these values changes what saved
	/// assets load as.
	/// </summary>
	[Serializable]
	public enum HeaderSize
	{
		Header1 = 0,
		Header2 = 1,
		Header3 = 2
	}

	public enum HotKeyEvent
	{
		Down = 0,
		Up = 1
	}

	[Flags]
	public enum InputFlags
	{
		None = 0,
		Left = 1,
		Right = 2,
		Up = 4,
		Down = 8,
		Trigger = 16,
		MenuButton = 32,
		/// <summary>
		/// Joystick is 15, the four direction bits together; All is 63, all six bits.
		/// </summary>
		Joystick = 15,
		All = 63
	}

	public enum MouseInputCode
	{
		None = 0,
		MoveUp = 1,
		MoveLeft = 2,
		MoveDown = 3,
		MoveRight = 4,
		LMB = 5,
		RMB = 6,
		MMB = 7
	}

	[Flags]
	public enum PartFilterFlags : uint
	{
		Other = 1,
		ThreeAxisResize = 2,
		LimitedResize = 4,
		RodsOnly = 8,
		Experimental = 16,
		Controllable = 32,
		Configurable = 64,
		Featured = 128,
		New = 256,
		All = 255
	}

	[Flags]
	public enum PropFilterFlags : uint
	{
		Other = 1,
		ThreeAxisResize = 2,
		LimitedResize = 4,
		RodsOnly = 8,
		Experimental = 16,
		Controllable = 32,
		Configurable = 64,
		Featured = 128,
		New = 256,
		All = 255
	}

	public enum ShiftMode : byte
	{
		None = 0,
		Shift = 1,
		CapsLock = 2,
		/// <summary>
		/// Default is an alias of None, so both compare equal and share the value 0.
		/// </summary>
		Default = None
	}

	public enum SimpleResizeAnchor
	{
		Corner = 0,
		Side = 1,
		Middle = 2
	}

	public enum ThreeButtonConfirmationOptions
	{
		Confirm = 0,
		Other = 1,
		Cancel = 2
	}

	public enum VRToolMode
	{
		None = 0,
		Select = 1,
		Translate = 2,
		Rotate = 3,
		Resize = 4,
		Joints = 5,
		Paint = 6,
		Remote = 7,
		Erase = 100
	}

	public enum VRToolType
	{
		None = 0,
		Menu = 1,
		Laser = 2,
		Select = 3,
		Transform = 100,
		PartTool = 200,
		JointTool = 201,
		ResizeAnchor = 204,
		Resize = 205,
		PaintTool = 206,
		EraseTool = 207,
		UI = 400,
		Intro = 401,
		Camera = 500,
		Transmitter = 501
	}

	[Serializable]
	public enum VRUIElement
	{
		OffsetParent = 0,
		Button1 = 1,
		Button2 = 2,
		RadialMenu = 3,
		Trigger = 4,
		Grip = 5,
		ControllerModel = 6,
		InteractionPoint = 7
	}
}
