// Replacement of BeauRoutine's RendererUtil, written from how Lorbetor calls it.
using UnityEngine;
using UnityEngine.UI;

namespace BeauRoutine
{
	/// <summary>
	/// Sets the alpha or color of graphics and renderers.
	/// </summary>
	static public class RendererUtil
	{
		static public void SetAlpha(this Graphic inGraphic, float inAlpha)
		{
			Color color = inGraphic.color;
			color.a = inAlpha;
			inGraphic.color = color;
		}

		static public void SetAlpha(this SpriteRenderer inRenderer, float inAlpha)
		{
			Color color = inRenderer.color;
			color.a = inAlpha;
			inRenderer.color = color;
		}

		/// <summary>
		/// Sets the color; with PreserveAlpha, the graphic keeps its alpha.
		/// </summary>
		static public void SetColor(this Graphic inGraphic, Color inColor, ColorUpdate inUpdate = ColorUpdate.FullColor)
		{
			if (inUpdate == ColorUpdate.PreserveAlpha)
				inColor.a = inGraphic.color.a;
			inGraphic.color = inColor;
		}
	}
}
