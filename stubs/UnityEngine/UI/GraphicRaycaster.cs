// Stand-in of Unity's GraphicRaycaster for running Lorbetor off the engine: finds the canvas's graphics under the pointer from their screen rectangles.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// The active, raycast-target graphics of its canvas whose rectangle holds the pointer, the one drawn last (the
	/// last in the hierarchy) on top; a canvas group that does not block raycasts hides its graphics, and a RectMask2D those outside it.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		private Canvas canvas { get { return GetComponent<Canvas>(); } }

		public override Camera eventCamera
		{
			get
			{
				Canvas c = canvas;
				return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
			}
		}

		public override int sortOrderPriority
		{
			get { return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority; }
		}

		public override int renderOrderPriority
		{
			get { return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? int.MaxValue : base.renderOrderPriority; }
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Canvas c = canvas;
			if (c == null || !c.isActiveAndEnabled)
				return;
			Camera cam = eventCamera;
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			for (int i = 0; i < graphics.Length; i++)
			{
				Graphic graphic = graphics[i];
				if (!graphic.raycastTarget || graphic.rectTransform == null || !graphic.Raycast(eventData.position, cam)
					|| !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, cam) || Masked(graphic, eventData.position, cam))
					continue;
				float distance = cam == null ? 0 : Vector3.Dot(cam.transform.forward, graphic.transform.position - cam.transform.position);
				if (distance < 0)
					continue;
				// Hits are appended in hierarchy order, with depth as the index among the canvas's
				// graphics, and are never sorted; Unity orders them by the renderer's drawing
				// depth, topmost first.
				resultAppendList.Add(new RaycastResult()
				{
					gameObject = graphic.gameObject,
					module = this,
					distance = distance,
					index = resultAppendList.Count,
					depth = i,
					sortingOrder = c.sortingOrder,
					worldPosition = graphic.transform.position,
					worldNormal = -graphic.transform.forward
				});
			}
		}

		/// <summary>Whether an enabled RectMask2D above the graphic clips it at the pointer.</summary>
		static private bool Masked(Graphic inGraphic, Vector2 inPosition, Camera inCamera)
		{
			foreach (RectMask2D mask in inGraphic.GetComponentsInParent<RectMask2D>())
				if (mask.enabled && !RectTransformUtility.RectangleContainsScreenPoint(mask.rectTransform, inPosition, inCamera))
					return true;
			return false;
		}
	}
}
