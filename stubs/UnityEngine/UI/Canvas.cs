// Stand-in of Unity's Canvas, CanvasScaler, CanvasGroup, CanvasRenderer and RectTransformUtility for running Lorbetor off the engine: nothing is drawn; values are kept and screen maths is real.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public sealed class Canvas : Behaviour
	{
		private RenderMode m_RenderMode;

		/// <summary>How the canvas is shown: on the screen (its rects in screen pixels), or before a camera or in the world (seen through worldCamera).</summary>
		public RenderMode renderMode
		{
			get { return m_RenderMode; }
			set { m_RenderMode = value; FitScreen(this); }
		}
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public float scaleFactor { get; set; } = 1f;

		/// <summary>The screen's size changed: a root overlay canvas's rect is the screen's again, as Unity keeps it at every resolution.</summary>
		internal static void FitScreen()
		{
			foreach (Canvas canvas in FindObjectsOfType<Canvas>(true))
				FitScreen(canvas);
		}

		/// <summary>
		/// A root overlay canvas's rect covers the screen: in pixels, or, with a canvas scaler, in the units of the scaler's
		/// reference resolution, scaled to the screen; the others are left as they are.
		/// </summary>
		internal static void FitScreen(Canvas canvas)
		{
			RectTransform rect = canvas.transform as RectTransform;
			Transform parent = canvas.transform.parent;
			if (canvas.renderMode != RenderMode.ScreenSpaceOverlay || rect == null || (parent != null && parent.GetComponentInParent<Canvas>(true) != null))
				return;
			UI.CanvasScaler scaler = canvas.GetComponent<UI.CanvasScaler>();
			canvas.scaleFactor = scaler != null ? scaler.ScaleFactor() : 1f;
			rect.localScale = Vector3.one * canvas.scaleFactor;
			rect.sizeDelta = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
			rect.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
		}

		/// <summary>Lays out the active layout groups now.</summary>
		public static void ForceUpdateCanvases()
		{
			foreach (UI.LayoutGroup group in FindObjectsOfType<UI.LayoutGroup>())
				group.SetLayout();
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		private Color m_Color = Color.white;

		public void SetColor(Color color) { m_Color = color; }
		public Color GetColor() { return m_Color; }
		public void SetAlpha(float alpha) { m_Color.a = alpha; }
		public float GetAlpha() { return m_Color.a; }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}

		/// <summary>Where a screen point falls on the rectangle's plane, in world space; without a camera (an overlay canvas) screen and world coincide.</summary>
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float dist;
			if (!plane.Raycast(ray, out dist))
				return false;
			worldPoint = ray.GetPoint(dist);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
				return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local))
				return false;
			return rect.rect.Contains(local);
		}

		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
				return cam.ScreenPointToRay(screenPos);
			Vector3 pos = screenPos;
			pos.z -= 100f;
			return new Ray(pos, Vector3.forward);
		}
	}
}

namespace UnityEngine.UI
{
	/// <summary>Sizes its root overlay canvas: scaled with the screen's size, the canvas keeps the reference resolution's layout at every resolution.</summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : EventSystems.UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }

		private ScaleMode m_UiScaleMode;
		private Vector2 m_ReferenceResolution = new Vector2(800, 600);

		public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; Canvas.FitScreen(GetComponent<Canvas>()); } }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Canvas.FitScreen(GetComponent<Canvas>()); } }

		/// <summary>The canvas's scale on the screen: one, or the screen's width over the reference's (matching the width, Unity's default).</summary>
		internal float ScaleFactor()
		{
			// In ConstantPixelSize mode this gives one, unlike Unity's scaler, which applies its
			// own scaleFactor setting there; this stub has no screen match mode or
			// matchWidthOrHeight, so the screen's height is never matched.
			return enabled && m_UiScaleMode == ScaleMode.ScaleWithScreenSize ? Screen.width / m_ReferenceResolution.x : 1f;
		}
	}
}
