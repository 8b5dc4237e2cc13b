// Stand-in of Unity's Screen, Display, Cursor, GUIUtility and TextEditor for running Lorbetor off the engine: a 1920x1080 window whose settings are kept; the overlay canvases follow its size.
using System;

namespace UnityEngine
{
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate); }
	}

	public static class Screen
	{
		static private Resolution s_Current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width { get { return s_Current.width; } }
		public static int height { get { return s_Current.height; } }
		public static Resolution currentResolution { get { return s_Current; } }
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static Resolution[] resolutions
		{
			get
			{
				// A fixed list in this stub; Unity lists the modes the monitor supports.
				return new Resolution[]
				{
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1600, height = 900, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 },
				};
			}
		}

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			s_Current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate };
			fullScreenMode = fullscreenMode;
			Canvas.FitScreen();
		}
	}

	public class Display
	{
		static private readonly Display s_Main = new Display();

		public static Display main { get { return s_Main; } }

		public int systemWidth { get { return 1920; } }
		public int systemHeight { get { return 1080; } }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;

		/// <summary>
		/// Does nothing in this stub; Unity changes the cursor image.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public class GUIUtility
	{
		/// <summary>The clipboard, kept in the process.</summary>
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}

	public class TextEditor
	{
		private bool m_All;

		public string text { get; set; } = string.Empty;

		public void SelectAll() { m_All = true; }

		/// <summary>Copies the selection (all of the text, once selected) to the clipboard.</summary>
		public void Copy()
		{
			if (m_All && text.Length > 0)
				GUIUtility.systemCopyBuffer = text;
		}
	}
}
