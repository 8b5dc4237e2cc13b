/*
 * Pooled ray sources: MouseRay casts from a camera through the mouse position, and TransformRay
 * casts along a transform's forward axis. Alloc takes an instance from the static pool and binds
 * its reference, and GetRay recomputes the ray on every call. Dispose clears the reference and
 * returns the instance to the pool, so it must not be used afterwards.
 */
using System;
using BeauPools;
using Impact;
using Lorbetor.ColorSampling.Types;
using UnityEngine;

namespace Lorbetor.ColorSampling
{
	internal static class RaySources
	{
		public class MouseRay : IRaySource {
			Camera camera;
			static DynamicPool<MouseRay> s_Pool = new DynamicPool<MouseRay>(8, Pool.DefaultConstructor<MouseRay>(), true);

			public static MouseRay Alloc(DesktopHand inHand) {
				var ray = s_Pool.Alloc();
				// The camera is captured once at Alloc; a later camera change is not followed.
				ray.camera = inHand.player.cameraController.camera;
				return ray;
			}
			
			Ray IRaySource.GetRay() => camera.ScreenPointToRay(Input.mousePosition);
			void IDisposable.Dispose()
			{
				camera = null;
				s_Pool.Free(this);
			}
		}

		public class TransformRay : IRaySource {
			Transform transform;
			static DynamicPool<TransformRay> s_Pool = new DynamicPool<TransformRay>(8, Pool.DefaultConstructor<TransformRay>(), true);

			public static TransformRay Alloc(VRHand inHand) {
				var ray = s_Pool.Alloc();
				ray.transform = inHand.UI.laserPointer.transform;
				return ray;
			}

			public static TransformRay Alloc(Transform inTransform)
			{
				var ray = s_Pool.Alloc();
				ray.transform = inTransform;
				return ray;
			}

			Ray IRaySource.GetRay() => new Ray(transform.position, transform.forward);
			void IDisposable.Dispose()
			{
				transform = null;
				s_Pool.Free(this);
			}
		}
	}
}
