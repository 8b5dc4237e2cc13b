/*
 * Samples the screen color under the mouse for any number of users, and identifies rendered
 * entities by type and runtime id. Users register a PixelColorHandle; while at least one is
 * registered and the mouse is inside the window, the UpdatePixel coroutine reads one pixel at the
 * end of each frame into a cached color. TryGetColorAtMouse returns that color only to registered
 * handles.
 */
using System.Collections;
using System.Collections.Generic;
using Algebraic;
using Lorbetor.ColorSampling.Types;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor.ColorSampling.Types
{
	/// <summary>
	/// Two ids are equal only when both typ and runtimeId match, so a Prop and a Part that share
	/// runtime id 7 stay distinct.
	/// </summary>
	public struct RenderedEntityId
	{
		public RenderedEntityType typ;
		public uint runtimeId;

		public RenderedEntityId(IRenderedEntity fromEntity) {
			typ = fromEntity.typ;
			runtimeId = fromEntity.runtimeId;
		}

		public override bool Equals(object obj) {
			if (obj is RenderedEntityId id) {
				if (typ == id.typ) {
					return runtimeId == id.runtimeId;
				}
			}
			return false;
		}

		public override int GetHashCode() {
			var hashCode = 140231568;
			hashCode = hashCode * -1521134295 + typ.GetHashCode();
			hashCode = hashCode * -1521134295 + runtimeId.GetHashCode();
			return hashCode;
		}
	}
	
	public struct PixelColorHandle
	{
		/// <summary>
		/// Incremented on every Create, so each new handle gets a new key.
		/// </summary>
		static int s_NextKey = 0;
		int key;

		public static PixelColorHandle Create() => new PixelColorHandle()
		{
			key = s_NextKey++
		};

		public override bool Equals(object obj) {
			if (obj is PixelColorHandle h) {
				return key == h.key;
			}
			return false;
		}

		public override int GetHashCode() {
			var hashCode = 249886028;
			hashCode = hashCode + key.GetHashCode();
			return hashCode;
		}
	}
	
	public class PixelColorSource : IPixelSource
	{
		Texture2D m_ScreenImage = new Texture2D(1, 1, TextureFormat.RGB24, false);

		public BeauRoutine.Routine handle;
		
		public HashSet<PixelColorHandle> userHandles = new HashSet<PixelColorHandle>();

		public QuickOption<Color> color { get; private set; }
			
		public IEnumerator UpdatePixel()
		{
			// Loops forever, so it samples only while something drives it as a coroutine; waiting
			// for end of frame lets ReadPixels see the finished frame, and a skipped frame (no
			// handles, or mouse outside the window) leaves color at its last value.
			while (true)
			{
				// waits
				yield return new WaitForEndOfFrame();
				
				// early out
				if (userHandles.Count <= 0) continue;

				// take screenshot
				Vector2 mousePos = Input.mousePosition;
				if (mousePos.x < 0 ||
				    mousePos.y < 0 ||
				    mousePos.y >= Screen.height ||
				    mousePos.x >= Screen.width) continue;
				
				m_ScreenImage.ReadPixels(new Rect(mousePos, Vector2.one), 0, 0);
				m_ScreenImage.Apply();

				color = new QuickOption<Color>(m_ScreenImage.GetPixel(0, 0));
			}
		}

		public PixelColorHandle RegisterRequest() {
			var handle = PixelColorHandle.Create();
			
			userHandles.Add(handle);
			
			return handle;
		}

		public void UnregisterRequest(PixelColorHandle inHandle) {
			userHandles.Remove(inHandle);
		}

		public bool TryGetColorAtMouse(PixelColorHandle inHandle, out Color outColor) {
			if (userHandles.Contains(inHandle)) {
				return color.TryGetValue(out outColor);
			}
			outColor = default;
			return false;
		}
	}
}
