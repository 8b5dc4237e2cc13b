/*
 * Declares the contracts for color sampling: optional fallback colors, a handle-based pixel
 * source, disposable ray sources, and rendered entities whose renderers split into material
 * renderers and other renderers.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor.ColorSampling.Types
{
	public interface IFallbackColor : IDisposable
	{
		QuickOption<Color> GetColor();
	}

	/// <summary>
	/// Queries take the handle that RegisterRequest returned, so each user's interest is tracked
	/// separately until UnregisterRequest.
	/// </summary>
	public interface IPixelSource
	{
		PixelColorHandle RegisterRequest();
		void UnregisterRequest(PixelColorHandle inHandle);
		bool TryGetColorAtMouse(PixelColorHandle inHandle, out Color outColor);
	}

	public interface IRaySource : IDisposable
	{
		Ray GetRay();
	}

	public interface IRenderedEntity : IRuntimeData
	{
		RenderedEntityType typ { get; }
		IEnumerable<LorbetorMaterialRenderer> lorbetorRenderers { get; }
		IEnumerable<Renderer> otherRenderers { get; }
	}

	public enum RenderedEntityType
	{
		Prop,
		Part,
		Other
	}

	public struct Session
	{
		public SessionConfig config;
		public QuickOption<Color> color;
		public QuickOption<string> slotName;
	}
}
