// Stand-in of Unity's XR input, XR management and tracked pose driver for running Lorbetor off the engine: a headset is
// present only when the environment variable LORBETOR_XR_HEADSET names one as the game starts (its loaded device, say
// "OpenVR"); with it, two tracked controllers, left and right, whose pose, trigger, grip, pad and buttons StandIn sets.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
	[Flags]
	public enum InputDeviceCharacteristics : uint
	{
		None = 0,
		HeadMounted = 1,
		Camera = 2,
		HeldInHand = 4,
		HandTracking = 8,
		EyeTracking = 16,
		TrackedDevice = 32,
		Controller = 64,
		TrackingReference = 128,
		Left = 256,
		Right = 512,
		Simulated6DOF = 1024
	}

	[Flags]
	public enum TrackingOriginModeFlags { Unknown = 0, Device = 1, Floor = 2, TrackingReference = 4, Unbounded = 8 }

	public struct InputFeatureUsage<T>
	{
		public InputFeatureUsage(string usageName) { name = usageName; }

		public string name { get; set; }
	}

	public static class CommonUsages
	{
		public static InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis");
		public static InputFeatureUsage<bool> primary2DAxisClick = new InputFeatureUsage<bool>("Primary2DAxisClick");
		public static InputFeatureUsage<bool> primary2DAxisTouch = new InputFeatureUsage<bool>("Primary2DAxisTouch");
		public static InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
		public static InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
		public static InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
		public static InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
		public static InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition");
		public static InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
	}

	/// <summary>
	/// A tracked controller as the player holds it (the stand-in's own; the host and tests reach it through StandIn): its pose in
	/// the tracking space, its trigger and grip (0 to 1), its pad or stick (each axis -1 to 1) and its buttons. The game sees what
	/// is set from the next frame on, the whole frame alike, as keys pressed.
	/// </summary>
	public sealed class XRController
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public float trigger;
		public float grip;
		public Vector2 pad;
		public bool padTouch;
		public bool padClick;
		public bool primaryButton;
		public bool secondaryButton;

		internal readonly InputDeviceCharacteristics m_Characteristics;
		internal bool m_Connected;
		internal int m_Connection;
		private XRController m_Frame;
		private XRController m_LastFrame;
		private int m_SeenFrame = -1;

		internal XRController(InputDeviceCharacteristics inHand) { m_Characteristics = inHand; }

		/// <summary>A handle to the controller as it is connected now.</summary>
		internal InputDevice device { get { return new InputDevice() { m_Controller = this, m_Connection = m_Connection }; } }

		private XRController Copy()
		{
			XRController copy = (XRController) MemberwiseClone();
			copy.m_Frame = copy.m_LastFrame = null;
			return copy;
		}

		/// <summary>A usage's value as the game sees it this frame (inLast: the frame before), null for one it has not.</summary>
		internal object Read(string inUsage, bool inLast)
		{
			XRController seen = Seen(inLast);
			switch (inUsage)
			{
				case "DevicePosition": return seen.position;
				case "DeviceRotation": return seen.rotation;
				case "Trigger": return seen.trigger;
				case "Grip": return seen.grip;
				case "Primary2DAxis": return seen.pad;
				case "Primary2DAxisTouch": return seen.padTouch;
				case "Primary2DAxisClick": return seen.padClick;
				case "PrimaryButton": return seen.primaryButton;
				case "SecondaryButton": return seen.secondaryButton;
				default: return null;
			}
		}

		/// <summary>What the game sees this frame (inLast: the frame before): what was set before the frame began.</summary>
		private XRController Seen(bool inLast)
		{
			if (m_SeenFrame != Time.frameCount)
			{
				m_SeenFrame = Time.frameCount;
				m_LastFrame = m_Frame ?? Copy();
				m_Frame = Copy();
			}
			return inLast ? m_LastFrame : m_Frame;
		}
	}

	/// <summary>A device handle: one of the stand-in's two controllers, valid while it stays connected (one that reconnects is a new device).</summary>
	public struct InputDevice
	{
		internal XRController m_Controller;
		internal int m_Connection;

		public bool isValid { get { return m_Controller != null && m_Controller.m_Connected && m_Connection == m_Controller.m_Connection; } }
		public string name { get { return m_Controller == null ? null : XRSettings.loadedDeviceName + " Controller (" + ((m_Controller.m_Characteristics & InputDeviceCharacteristics.Left) != 0 ? "Left" : "Right") + ")"; } }
		public InputDeviceCharacteristics characteristics { get { return m_Controller == null ? InputDeviceCharacteristics.None : m_Controller.m_Characteristics; } }

		public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { return TryGet(usage.name, out value); }
		public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { return TryGet(usage.name, out value); }
		public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { return TryGet(usage.name, out value); }
		public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) { return TryGet(usage.name, out value); }
		public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value) { return TryGet(usage.name, out value); }

		/// <summary>A usage's value as the game sees it this frame (inLast: the frame before), if the device has it.</summary>
		internal bool TryGet<T>(string inUsage, out T outValue, bool inLast = false)
		{
			object read = isValid ? m_Controller.Read(inUsage, inLast) : null;
			outValue = read is T value ? value : default(T);
			return read is T;
		}

		/// <summary>No motor to buzz: the pulse is taken while the controller is connected.</summary>
		public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) { return isValid; }
	}

	/// <summary>The two controllers, left and right, connected from the game's start while the headset setting is on.</summary>
	public static class InputDevices
	{
		public static event Action<InputDevice> deviceConnected;

		static internal readonly XRController[] s_Controllers = {
			new XRController(InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.Left),
			new XRController(InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.Right)
		};

		public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
		{
			inputDevices.Clear();
			foreach (XRController controller in s_Controllers)
				if (controller.m_Connected && (controller.m_Characteristics & desiredCharacteristics) == desiredCharacteristics)
					inputDevices.Add(controller.device);
		}

		/// <summary>The controller in the left or right hand.</summary>
		static internal XRController Controller(bool inLeft) { return s_Controllers[inLeft ? 0 : 1]; }

		/// <summary>Plugs the controllers in (with a headset only) or out; each one that comes on is announced.</summary>
		static internal void Connect(bool inConnected)
		{
			foreach (XRController controller in s_Controllers)
			{
				bool was = controller.m_Connected;
				controller.m_Connected = inConnected && XRSettings.isDeviceActive;
				if (controller.m_Connected && !was)
				{
					controller.m_Connection++;
					deviceConnected?.Invoke(controller.device);
				}
			}
		}

		/// <summary>A game's start: the headset setting is read, the controllers are connected with it, held still and let go.</summary>
		static internal void Reset()
		{
			XRSettings.s_Headset = Environment.GetEnvironmentVariable(XRSettings.HeadsetVariable) ?? string.Empty;
			deviceConnected = null;
			for (int i = 0; i < s_Controllers.Length; i++)
			{
				s_Controllers[i] = new XRController(s_Controllers[i].m_Characteristics);
				s_Controllers[i].m_Connected = XRSettings.isDeviceActive;
			}
		}
	}

	public class XRInputSubsystem : ISubsystem
	{
		private TrackingOriginModeFlags m_Origin = TrackingOriginModeFlags.Device;

		public bool running { get { return XRSettings.isDeviceActive; } }

		public bool TryGetInputDevices(List<InputDevice> devices)
		{
			InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.None, devices);
			return true;
		}

		public bool TrySetTrackingOriginMode(TrackingOriginModeFlags origin)
		{
			m_Origin = origin;
			return running;
		}
	}

	public static class XRSettings
	{
		/// <summary>The setting that stands for a connected headset: its value is the loaded device's name.</summary>
		public const string HeadsetVariable = "LORBETOR_XR_HEADSET";

		/// <summary>The setting as the game started (StandIn.Reset); until then, as it is now.</summary>
		static internal string s_Headset;

		public static bool isDeviceActive { get { return loadedDeviceName.Length > 0; } }
		public static string loadedDeviceName { get { return s_Headset ?? Environment.GetEnvironmentVariable(HeadsetVariable) ?? string.Empty; } }
	}
}

namespace UnityEngine
{
	public interface ISubsystem
	{
		bool running { get; }
	}

	/// <summary>The XR input subsystem runs while a headset is on.</summary>
	public static class SubsystemManager
	{
		public static void GetInstances<T>(List<T> subsystems) where T : ISubsystem
		{
			subsystems.Clear();
			if (XR.XRSettings.isDeviceActive && XR.Management.XRManagerSettings.s_Input is T input)
				subsystems.Add(input);
		}
	}
}

namespace UnityEngine.XR.Management
{
	public abstract class XRLoader : ScriptableObject
	{
		public abstract T GetLoadedSubsystem<T>() where T : class, ISubsystem;
	}

	public sealed class XRManagerSettings : ScriptableObject
	{
		static internal readonly XRInputSubsystem s_Input = new XRInputSubsystem();

		static private HeadsetLoader s_Loader;

		/// <summary>The headset's loader, while a headset is on: its input subsystem lists the controllers.</summary>
		public XRLoader activeLoader
		{
			get
			{
				if (!XRSettings.isDeviceActive)
					return null;
				if (s_Loader == null)
					s_Loader = CreateInstance<HeadsetLoader>();
				return s_Loader;
			}
		}

		private sealed class HeadsetLoader : XRLoader
		{
			public override T GetLoadedSubsystem<T>() { return s_Input as T; }
		}
	}

	public class XRGeneralSettings : ScriptableObject
	{
		static private XRGeneralSettings s_Instance;

		public static XRGeneralSettings Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = CreateInstance<XRGeneralSettings>();
				return s_Instance;
			}
		}

		private XRManagerSettings m_Manager;

		public XRManagerSettings Manager
		{
			get
			{
				if (m_Manager == null)
					m_Manager = CreateInstance<XRManagerSettings>();
				return m_Manager;
			}
		}
	}
}

namespace UnityEngine.SpatialTracking
{
	public enum DeviceType { GenericXRDevice, GenericXRController, GenericXRRemote }

	public enum TrackedPose { LeftEye, RightEye, Center, Head, LeftPose, RightPose, ColorCamera, DepthCameraDeprecated, FisheyeCameraDeprected, DeviceDeprecated, RemotePose }

	/// <summary>Moves its transform, in its parent's (the tracking space's) coordinates, to the pose of a controller each frame; the head has no pose of its own here.</summary>
	public class TrackedPoseDriver : MonoBehaviour
	{
		[SerializeField] private DeviceType m_Device = DeviceType.GenericXRDevice;
		[SerializeField] private TrackedPose m_PoseSource = TrackedPose.Center;

		public DeviceType deviceType { get { return m_Device; } set { m_Device = value; } }
		public TrackedPose poseSource { get { return m_PoseSource; } set { m_PoseSource = value; } }

		public bool SetPoseSource(DeviceType deviceType, TrackedPose pose)
		{
			m_Device = deviceType;
			m_PoseSource = pose;
			return true;
		}

		protected virtual void OnEnable() { Update(); }

		protected virtual void Update()
		{
			if (m_PoseSource != TrackedPose.LeftPose && m_PoseSource != TrackedPose.RightPose)
				return;
			XR.InputDevice device = XR.InputDevices.Controller(m_PoseSource == TrackedPose.LeftPose).device;
			if (device.TryGetFeatureValue(XR.CommonUsages.devicePosition, out Vector3 position) && device.TryGetFeatureValue(XR.CommonUsages.deviceRotation, out Quaternion rotation))
				transform.SetLocalPositionAndRotation(position, rotation);
		}
	}
}
