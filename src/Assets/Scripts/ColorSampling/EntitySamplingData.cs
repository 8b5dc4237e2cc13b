/*
 * Gives each color-sampling session an identity and bundles what one session needs. SessionHandle
 * takes sequential integer keys from a static counter, and its equality and hash depend only on
 * that key. SessionConfig carries a ray source, an optional direct entity reference, an optional
 * fallback color and a layer mask. Its Dispose releases the ray source and, when one is present,
 * the fallback color.
 */
using Algebraic;
using BeauRoutine;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor.ColorSampling.Types
{
	/// <summary>
	/// opaque identifier for a session
	/// </summary>
	public struct SessionHandle
	{
		private static int s_NextKey = 0;
		private int key;

		public static SessionHandle Create()
		{
			// Each call takes the current counter value and advances it, so handles from
			// successive calls compare unequal.
			return new SessionHandle() { key = s_NextKey++ };
		}

		public override bool Equals(object obj)
		{
			if (obj is SessionHandle)
			{
				SessionHandle other = (SessionHandle)obj;
				return key == other.key;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return 249886028 + key.GetHashCode();
		}
	}

	public struct SessionConfig
	{
		/// <summary>
		/// Ray source - ownership is transferred
		/// </summary>
		public IRaySource raySource;
		
		/// <summary>
		/// steers the ray to the target - will fall back on alternate methods if it fails
		/// </summary>
		public QuickOption<IRenderedEntity> directEntityReference;
		
		/// <summary>
		/// If the precise collision geometry traces fail, sample the regular camera to see what is there.
		/// If THE PRECISE COLLISION GEOMETRY ALSO FAILS you can always just check what is on the screen atm too
		/// (this should never fail, since you always get a value at the mouse (and thus the color at the mouse)
		/// </summary>
		public QuickOption<IFallbackColor> fallbackColor;
		
		public int layerMask;

		/// <summary>
		/// Only the ray source and the fallback color are disposed; the entity reference is left
		/// alone.
		/// </summary>
		public void Dispose()
		{
			raySource.Dispose();
			if (fallbackColor.TryGetValue(out IFallbackColor color))
			{
				color.Dispose();
			}
		}
	}
}
