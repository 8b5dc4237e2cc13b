// Replacement of BeauUtil's Color extension WithAlpha, written from how Lorbetor calls it.
using UnityEngine;

namespace BeauUtil
{
	static public class ColorExtensions
	{
		/// <summary>The same color with another alpha.</summary>
		static public Color WithAlpha(this Color inColor, float inAlpha)
		{
			inColor.a = inAlpha;
			return inColor;
		}
	}
}
