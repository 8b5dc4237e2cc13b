/*
 * Holds the game's platform mode as lazily filled static state. The first read of mode or
 * vrAvailable, or the first call to Wait or SetMode, runs Initialize once. Initialize reads
 * XRSettings.isDeviceActive and picks VR or Desktop from it. The headset flag is never read again
 * after that, so only SetMode changes the mode, and each change is announced on the root messenger
 * both before and after the field is written.
 */
using System.Collections;
using BeauCast;
using UnityEngine;
using UnityEngine.XR;

namespace Lorbetor {
	/// <summary>
	/// Input and display platform the game runs on.
	/// </summary>
	public enum PlatformMode : byte {
		/// <summary>
		/// Initialize only ever picks Desktop or VR; every other value reaches s_Mode through
		/// SetMode alone.
		/// </summary>
		Desktop,
		VR,
		ExperimentalVR,
		HandheldVR,
		DesktopXR,
		PC,
		Steam,
		Standalone,
		ChromeOS,
		Development,
		Manipulate,
		Simulation,
		Robot,
		Real,
		GridOnly,
		Gamepad
	}

	/// <summary>
	/// The platform mode: VR when a headset is present, desktop otherwise.
	/// </summary>
	static public class Platform {
		static public class Message {
			static public readonly MsgType<PlatformMode> ModeWillChange = MsgType.Declare<PlatformMode>("Platform.ModeWillChange").Immediate().Force();
			static public readonly MsgType<PlatformMode> ModeChanged = MsgType.Declare<PlatformMode>("Platform.ModeChanged").Immediate().Force();
		}

		static private bool s_Initialized;
		static private PlatformMode s_Mode;
		static private bool s_VRAvailable;

		/// <summary>
		/// Current platform mode.
		/// </summary>
		static public PlatformMode mode {
			get { Initialize(); return s_Mode; }
		}

		/// <summary>
		/// If a VR headset is present.
		/// </summary>
		static public bool vrAvailable {
			get { Initialize(); return s_VRAvailable; }
		}

		/// <summary>
		/// VR runtime of the loaded VR device.
		/// </summary>
		static public VRPlatform vrPlatform {
			get {
				string device = vrAvailable ? XRSettings.loadedDeviceName : string.Empty;
				// Matching is a case-insensitive substring test and OpenVR is tested first, so a
				// device name holding both words gives SteamVR. Without a headset the empty name
				// matches neither and gives Any.
				if (device.IndexOf("OpenVR", System.StringComparison.OrdinalIgnoreCase) >= 0)
					return VRPlatform.SteamVR;
				if (device.IndexOf("Oculus", System.StringComparison.OrdinalIgnoreCase) >= 0)
					return VRPlatform.Oculus;
				return VRPlatform.Any;
			}
		}

		/// <summary>
		/// Waits for the platform to be determined.
		/// </summary>
		static public IEnumerator Wait() {
			Initialize();
			// Initialize runs synchronously, so the routine ends on its first step without waiting
			// a frame.
			yield break;
		}

		/// <summary>
		/// Switches platform mode.
		/// </summary>
		static public void SetMode(PlatformMode inMode, bool inbForce = false) {
			Initialize();
			if (!inbForce && s_Mode == inMode)
				return;

			// ModeWillChange goes out while s_Mode still holds the old mode, so its handlers read
			// the previous value through mode; ModeChanged follows once it holds the new one. With
			// inbForce both are sent even when the mode is unchanged.
			Messenger.Root.Broadcast(Message.ModeWillChange, inMode);
			s_Mode = inMode;
			Messenger.Root.Broadcast(Message.ModeChanged, inMode);
		}

		static private void Initialize() {
			if (s_Initialized)
				return;

			s_Initialized = true;
			s_VRAvailable = XRSettings.isDeviceActive;
			s_Mode = s_VRAvailable ? PlatformMode.VR : PlatformMode.Desktop;
		}
	}
}
