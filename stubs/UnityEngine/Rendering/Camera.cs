// Stand-in of Unity's Camera, Light, RenderSettings, Gizmos and GL for running Lorbetor off the engine: real projection maths; Render() keeps what the camera sees in its target texture.
using System;

namespace UnityEngine
{
	public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera cam in FindObjectsOfType<Camera>())
					if (cam.isActiveAndEnabled && cam.CompareTag("MainCamera"))
						return cam;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
		/// <summary>Normalized viewport on the target.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight);
			}
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		private float m_Aspect = -1f;
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
					return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		/// <summary>Keeps what the camera sees now in its target texture, for a later read of it (the screen keeps nothing).</summary>
		public void Render()
		{
			RenderTexture target = targetTexture;
			// With no target texture this does nothing here; Unity's Render() draws such a camera
			// to the screen.
			if (target == null)
				return;
			Rect all = new Rect(0f, 0f, target.width, target.height);
			Texture2D kept = new Texture2D(target.width, target.height);
			kept.Draw(new Rendered(target, all, this), all, 0, 0);
			target.m_Kept = kept;
		}

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		private Vector2 HalfExtents()
		{
			float halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		private Vector3 ToLocal(Vector3 worldPoint) { return Quaternion.Inverse(transform.rotation) * (worldPoint - transform.position); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = ToLocal(position);
			Vector2 half = HalfExtents();
			float div = orthographic || local.z == 0f ? 1f : local.z;
			return new Vector3(local.x / div / half.x * 0.5f + 0.5f, local.y / div / half.y * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position) { return ViewportPointToRay(position, transform.position, transform.rotation); }

		/// <summary>The ray through the viewport point from the camera standing at the given place, for many rays from one place.</summary>
		internal Ray ViewportPointToRay(Vector3 inPoint, Vector3 inPosition, Quaternion inRotation)
		{
			Vector2 half = HalfExtents();
			float nx = (inPoint.x - 0.5f) * 2f, ny = (inPoint.y - 0.5f) * 2f;
			if (orthographic)
				return new Ray(inPosition + inRotation * new Vector3(nx * half.x, ny * half.y, nearClipPlane), inRotation * Vector3.forward);
			Vector3 local = new Vector3(nx * half.x, ny * half.y, 1f);
			return new Ray(inPosition + inRotation * (local * nearClipPlane), inRotation * local);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientSkyColor { get { return ambientLight; } set { ambientLight = value; } }
		public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
	}

	/// <summary>Gizmos draw nothing; the colour and matrix are kept.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class GL
	{
		/// <summary>
		/// Clears nothing here, unlike Unity, which clears the active render target; m_Kept of a
		/// render texture stays as it was.
		/// </summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}

namespace UnityEngine
{
	public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

	/// <summary>The quality settings are kept; nothing renders with them.</summary>
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; } = 2;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
	}
}
