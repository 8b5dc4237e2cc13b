/*
 * Defines an asset of named options for the video settings menu, with each array read through a
 * property, together with the Quality levels and a screen resolution type. Profiles pick
 * antialiasing, shadow and ambient occlusion choices by index into those arrays, so reordering an
 * array changes what every profile picks. SerializedResolution converts implicitly from Unity's
 * Resolution and compares and hashes by all three fields. Its ToString text is the form that
 * TryParse reads back.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// The choices the video settings menu offers.
	/// </summary>
	[CreateAssetMenu(menuName = "Lorbetor/Settings/Video Settings Metadata", fileName = "VideoSettingsMetadata")]
	public class VideoSettingsMetadata : ScriptableObject
	{
		[Serializable]
		public struct FullScreenModeOption
		{
			public string name;
			public FullScreenMode mode;
		}

		[Serializable]
		public struct AntialiasingOption
		{
			public string name;
			public int samples;
		}

		[Serializable]
		public struct QualityOption
		{
			public string name;
			public Quality quality;
		}

		[Serializable]
		public struct VSyncOption
		{
			public string name;
			public int count;
		}

		[Serializable]
		public struct FrameRateOption
		{
			/// <summary>
			/// Frames per second; 0 for no limit.
			/// </summary>
			public int rate;
			public string additionalText;
		}

		/// <summary>
		/// A named set of antialiasing, shadow and ambient occlusion choices (indexes into their options).
		/// The first profile stands for the player's own choices.
		/// </summary>
		[Serializable]
		public class ProfileOption
		{
			public string name;
			/// <summary>
			/// These indexes are not range-checked here, so each must stay within its array when
			/// the arrays are edited.
			/// </summary>
			public int AntiAliasingOptionIndex;
			public int ShadowsOptionIndex;
			public int AmbientOcclusionOptionIndex;
		}

		/// <summary>
		/// Arrays start empty rather than null, so a new asset's properties return empty arrays.
		/// </summary>
		[SerializeField] private FullScreenModeOption[] m_FullScreenModeOptions = new FullScreenModeOption[0];
		[SerializeField] private AntialiasingOption[] m_AntialiasingOptions = new AntialiasingOption[0];
		[SerializeField] private QualityOption[] m_ShadowOptions = new QualityOption[0];
		[SerializeField] private QualityOption[] m_AmbientOcclusionOptions = new QualityOption[0];
		[SerializeField] private VSyncOption[] m_VSyncOptions = new VSyncOption[0];
		[SerializeField] private FrameRateOption[] m_FrameRateOptions = new FrameRateOption[0];
		[SerializeField] private ProfileOption[] m_ProfileOptions = new ProfileOption[0];
		[SerializeField] private string m_RecommendedText = "(Recommended)";

		public FullScreenModeOption[] fullScreenModeOptions { get { return m_FullScreenModeOptions; } }
		public AntialiasingOption[] antialiasingOptions { get { return m_AntialiasingOptions; } }
		public QualityOption[] shadowOptions { get { return m_ShadowOptions; } }
		public QualityOption[] ambientOcclusionOptions { get { return m_AmbientOcclusionOptions; } }
		public VSyncOption[] vsyncOptions { get { return m_VSyncOptions; } }
		public FrameRateOption[] frameRateOptions { get { return m_FrameRateOptions; } }
		public ProfileOption[] profileOptions { get { return m_ProfileOptions; } }
		public string recommendedText { get { return m_RecommendedText; } }
	}

	/// <summary>
	/// A quality level of a rendering feature.
	/// </summary>
	public enum Quality
	{
		/// <summary>
		/// Off is 0, so a default Quality is Off.
		/// </summary>
		Off,
		Low,
		Medium,
		High
	}

	/// <summary>
	/// A screen resolution as saved in the settings.
	/// </summary>
	[Serializable]
	public struct SerializedResolution : IEquatable<SerializedResolution>
	{
		public int width;
		public int height;
		public int refreshRate;

		public SerializedResolution(int inWidth, int inHeight, int inRefreshRate)
		{
			width = inWidth;
			height = inHeight;
			refreshRate = inRefreshRate;
		}

		static public implicit operator SerializedResolution(Resolution inResolution)
		{
			// Copies the three fields, so a Resolution can be passed wherever a
			// SerializedResolution is expected.
			return new SerializedResolution(inResolution.width, inResolution.height, inResolution.refreshRate);
		}

		/// <summary>
		/// Reads a resolution written by ToString ("1920x1080@60").
		/// </summary>
		static public bool TryParse(string inText, out SerializedResolution outResolution)
		{
			// The output is set first so it is defined on every false return.
			outResolution = default(SerializedResolution);
			if (string.IsNullOrEmpty(inText))
				return false;

			int x = inText.IndexOf('x');
			int at = inText.IndexOf('@');
			// Width must be non-empty and @ must come after x, so "x1080@60" and "1920@60x1080"
			// both fail here.
			if (x <= 0 || at <= x)
				return false;

			// && stops at the first failed part, so earlier fields may already be set:
			// "1920x1080@" fills width and height, then fails on the empty refresh rate.
			return int.TryParse(inText.Substring(0, x), out outResolution.width)
				&& int.TryParse(inText.Substring(x + 1, at - x - 1), out outResolution.height)
				&& int.TryParse(inText.Substring(at + 1), out outResolution.refreshRate);
		}

		public bool Equals(SerializedResolution other)
		{
			// The same size at another refresh rate is not equal.
			return width == other.width && height == other.height && refreshRate == other.refreshRate;
		}

		public override bool Equals(object obj)
		{
			return obj is SerializedResolution && Equals((SerializedResolution) obj);
		}

		public override int GetHashCode()
		{
			return (width * 397 ^ height) * 397 ^ refreshRate;
		}

		public override string ToString()
		{
			return string.Format("{0}x{1}@{2}", width, height, refreshRate);
		}
	}
}
