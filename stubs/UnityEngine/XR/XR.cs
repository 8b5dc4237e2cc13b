// Stand-in of Unity's XR input and XR management for running Lorbetor off the engine: a headset is present only when the
// environment variable LORBETOR_XR_HEADSET names one (its loaded device, say "OpenVR"); no controller is ever present.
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
	}

	/// <summary>A device handle; with no XR runtime, none is ever valid.</summary>
	public struct InputDevice
	{
		public bool isValid { get { return false; } }
		public string name { get { return null; } }
		public InputDeviceCharacteristics characteristics { get { return InputDeviceCharacteristics.None; } }

		public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
		{
			value = false;
			return false;
		}

		public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value)
		{
			value = 0f;
			return false;
		}

		public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value)
		{
			value = Vector2.zero;
			return false;
		}

		public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) { return false; }
	}

	public static class InputDevices
	{
		public static event Action<InputDevice> deviceConnected;

		public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
		{
			inputDevices.Clear();
		}
	}

	public class XRInputSubsystem : ISubsystem
	{
		public bool running { get { return false; } }

		public bool TryGetInputDevices(List<InputDevice> devices)
		{
			devices.Clear();
			return true;
		}

		public bool TrySetTrackingOriginMode(TrackingOriginModeFlags origin) { return false; }
	}

	public static class XRSettings
	{
		/// <summary>The setting that stands for a connected headset: its value is the loaded device's name.</summary>
		public const string HeadsetVariable = "LORBETOR_XR_HEADSET";

		public static bool isDeviceActive { get { return loadedDeviceName.Length > 0; } }
		public static string loadedDeviceName { get { return Environment.GetEnvironmentVariable(HeadsetVariable) ?? string.Empty; } }
	}
}

namespace UnityEngine
{
	public interface ISubsystem
	{
		bool running { get; }
	}

	/// <summary>No XR subsystem is running.</summary>
	public static class SubsystemManager
	{
		public static void GetInstances<T>(List<T> subsystems) where T : ISubsystem { subsystems.Clear(); }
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
		/// <summary>No XR loader is initialized off the engine.</summary>
		public XRLoader activeLoader { get { return null; } }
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
