/*
 * Two pooled IFallbackColor sources that produce a color when a precise hit is not available.
 * CameraSource reads the center pixel of a camera's render target. It either uses a camera it is
 * given, or borrows one from a camera pool and aims it along a ray source on each call.
 * ScreenCheck asks a pixel source for the color under the mouse through a registered request
 * handle. Both come from static pools through their factory methods and go back in Dispose.
 * Dispose also returns borrowed cameras to their pool and unregisters requests. A shared texture
 * pool supplies the readback textures.
 */
using System;
using Algebraic;
using BeauPools;
using Lorbetor.ColorSampling.Types;
using UnityEngine;

namespace Lorbetor.ColorSampling
{
	static class FallbackColors
	{
		public class CameraSource : IFallbackColor
		{
			private static DynamicPool<CameraSource> s_Pool =
				new DynamicPool<CameraSource>(8, Pool.DefaultConstructor<CameraSource>());

			private Camera camera;
			/// <summary>
			/// The renderedFrameCount at allocation. GetColor renders by hand only while no frame
			/// has been rendered since then.
			/// </summary>
			private int frameCameraWasEnabled;
			private QuickOption<(PrefabPool<Camera>, IRaySource)> pooledCameraData;

			public static CameraSource UseCamera(Camera inCamera)
			{
				CameraSource source = s_Pool.Alloc();
				// The caller keeps this camera: Dispose does not disable it or return it to any
				// pool.
				inCamera.enabled = true;

				source.camera = inCamera;
				source.frameCameraWasEnabled = Time.renderedFrameCount;
				source.pooledCameraData = QuickOption.Empty<(PrefabPool<Camera>, IRaySource)>();
				return source;
			}

			public static CameraSource UsePool(PrefabPool<Camera> inPool, IRaySource inOrientation,
				LayerMask inCullingMask)
			{
				var source = s_Pool.Alloc();
				var camera = inPool.Alloc();
				camera.cullingMask = inCullingMask;
				camera.enabled = true;

				source.camera = camera;
				source.frameCameraWasEnabled = Time.renderedFrameCount;
				source.pooledCameraData = new QuickOption<(PrefabPool<Camera>, IRaySource)>((inPool, inOrientation));
				return source;
			}

			QuickOption<Color> IFallbackColor.GetColor()
			{
				if (pooledCameraData.TryGetValue(out var pooledData))
				{
					// The pooled camera is aimed by placing it at the ray origin and looking along
					// the direction with world up.
					Ray ray = pooledData.Item2.GetRay();
					camera.transform.position = ray.origin;
					camera.transform.LookAt(ray.origin + ray.direction, Vector3.up);
				}

				// For example, allocated at frame 10: a call during frame 10 forces a Render, and
				// a call at frame 11 reads what the camera has already drawn.
				return new QuickOption<Color>(GetColorFromCamera(camera, frameCameraWasEnabled < Time.renderedFrameCount));
			}

			void IDisposable.Dispose()
			{
				if (pooledCameraData.TryGetValue(out var poolAndSource))
				{
					camera.enabled = false;
					// The culling mask goes back to all layers before the camera returns to its
					// pool, since UsePool sets it on every allocation.
					camera.cullingMask = -1;
					poolAndSource.Item1.Free(camera);
				}

				camera = null;
				frameCameraWasEnabled = -1;
				pooledCameraData = QuickOption.Empty<(PrefabPool<Camera>, IRaySource)>();
				s_Pool.Free(this);
			}

			private static Color GetColorFromCamera(Camera inCamera, bool inCameraHasAlreadyRendered)
			{
				// The camera must have a target texture, because its size sets the readback area.
				RenderTexture target = inCamera.targetTexture;
				if (!inCameraHasAlreadyRendered)
				{
					inCamera.Render();
				}

				Texture2D texture = s_TexturePool.GetTexture(target.width, target.height);
				RenderTexture previousActive = RenderTexture.active;
				// ReadPixels reads from the active render texture, so the target is made active
				// briefly and the previous one is restored.
				RenderTexture.active = target;
				texture.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
				texture.Apply();
				RenderTexture.active = previousActive;
				// Samples the center pixel; for example, a 256 by 256 target gives (128, 128).
				Color color = texture.GetPixel(texture.width / 2, texture.height / 2);
				s_TexturePool.RecycleTexture(texture);
				return color;
			}
		}

		public class ScreenCheck : IFallbackColor
		{
			private static DynamicPool<ScreenCheck> s_Pool =
				new DynamicPool<ScreenCheck>(8, Pool.DefaultConstructor<ScreenCheck>());

			private IPixelSource colorSource;
			private PixelColorHandle handle;

			public static ScreenCheck Alloc(IPixelSource pixelSource)
			{
				ScreenCheck check = s_Pool.Alloc();
				check.colorSource = pixelSource;
				check.handle = pixelSource.RegisterRequest();
				return check;
			}

			QuickOption<Color> IFallbackColor.GetColor()
			{
				// An empty option, not a color, when the pixel source has nothing for this handle.
				return colorSource.TryGetColorAtMouse(handle, out Color f)
					? new QuickOption<Color>(f)
					: default;
			}

			void IDisposable.Dispose()
			{
				// The request is unregistered before the fields are cleared and the object goes
				// back to the pool.
				colorSource.UnregisterRequest(handle);
				handle = default;
				colorSource = null;
				s_Pool.Free(this);
			}
		}

		private static TexturePool s_TexturePool = new TexturePool();
	}
}
