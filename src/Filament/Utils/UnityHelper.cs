/*
 * Collects independent helpers for Unity code: hierarchy paths and parent lookups, guarded
 * destruction, UI hit tests, colour alpha, camera capture, AnimationCurve integration and repair,
 * task continuations, sprite-to-mesh copying and raycast sorting. Nothing is shared between them
 * except the static raycast comparer. The curve helpers build on GetControlPoints, which turns
 * each pair of keys into cubic Bézier points that Integrate and MakePositive then read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System.Linq;
using System;
using System.Threading.Tasks;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using BeauRoutine;
using BeauPools;

namespace Filament.Utils
{
	public static class UnityHelper
	{
		public static string GetPath(this Transform inTransform)
		{
			return GetPathTo(inTransform, null);
		}

		/// <summary>
		/// Builds the slash-separated chain of names from just below inParent down to this
		/// transform, so A/B/C with inParent A gives "B/C". When inParent is null or not an
		/// ancestor, the walk runs to the scene root and returns the full path.
		/// </summary>
		public static string GetPathTo(this Transform inTransform, Transform inParent)
		{
			using (var str = PooledStringBuilder.Create())
			{
				var builder = str.Builder;

				Transform current = inTransform;
				builder.Append(inTransform.gameObject.name);
				while ((current = current.parent) != null && current != inParent)
				{
					builder.Insert(0, '/');
					builder.Insert(0, current.gameObject.name);
				}

				return builder.ToString();
			}
		}

		/// <summary>
		/// Destroys the object if it is still alive, then clears the caller's reference. Unity's
		/// Destroy takes effect at the end of the frame, not immediately.
		/// </summary>
		public static void SafeDestroy<T>(ref T ioObject) where T : Object
		{
			if (ioObject == null)
				return;
			if (ioObject)
			    Object.Destroy(ioObject);
			ioObject = default(T);
		}

		public static void SafeDestroy(ref GameObject ioGameObject)
		{
			if (ioGameObject == null)
				return;
			if (ioGameObject)
			    GameObject.Destroy(ioGameObject);
			ioGameObject = null;
		}

		public static void SafeDestroy(ref Transform ioTransform)
		{
			if (ioTransform == null)
				return;
			// A Transform cannot be destroyed on its own, so its whole GameObject is destroyed.
			if (ioTransform && ioTransform.gameObject)
				GameObject.Destroy(ioTransform.gameObject);
			ioTransform = null;
		}

		/// <summary>
		/// Returns if this object reference is null.
		/// This only covers C# null, not destroyed
		/// Unity objects.
		/// </summary>
		public static bool IsNull(this Object inObject)
		{
            return (object)inObject == null;
        }

		public static bool HitTest(this RectTransform inRectTransform, Vector2 inScreenPosition)
		{
			// The position is treated as a world-space point with z of 0, brought into the rect's
			// local space and tested against rect, which is expressed in that space.
			Vector2 localPosition = inRectTransform.InverseTransformPoint(inScreenPosition);
			return inRectTransform.rect.Contains(localPosition);
		}

		public static bool HitTest(this Transform inTransform, Vector2 inScreenPosition)
		{
			return HitTest((RectTransform) inTransform, inScreenPosition);
		}

		public static Color ToAlpha(this Color inColor, float inAlpha)
		{
			inColor.a = inAlpha;
			return inColor;
		}

		public static Color CombineAlpha(this Color inColor, float inAlpha)
		{
			inColor.a *= inAlpha;
			return inColor;
		}

		public static T GetOrAddComponent<T>(this Component inComponent) where T : Component
		{
			T comp = inComponent.GetComponent<T>();

			if (comp != null) return comp;

			return inComponent.gameObject.AddComponent<T>();
		}

		public static T GetComponentInParent<T>(this Component inComponent, bool inbIncludeInactive)
		{
			if (!inbIncludeInactive)
				return inComponent.GetComponentInParent<T>();

			// Unity's own GetComponentInParent skips inactive objects, so the include-inactive
			// case walks the parents by hand, starting with this object.
			Transform current = inComponent.transform;
			T comp = current.GetComponent<T>();
			while (comp == null && (current = current.parent) != null)
				comp = current.GetComponent<T>();
			return comp;
		}

		public static T GetComponentInParent<T>(this GameObject inObject, bool inbIncludeInactive)
		{
			if (!inbIncludeInactive)
				return inObject.GetComponentInParent<T>();

			Transform current = inObject.transform;
			T comp = current.GetComponent<T>();
			while (comp == null && (current = current.parent) != null)
				comp = current.GetComponent<T>();
			return comp;
		}

		/// <summary>
		/// Walks from this object up through its parents and returns the first T found. Unless
		/// inbIncludeInactive is set, disabled behaviours are passed over; only the behaviour's
		/// enabled flag is checked, not whether its GameObject is active.
		/// </summary>
		public static T GetBehaviourInParent<T>(this Component inComponent, bool inbIncludeInactive)
			where T : Behaviour
		{
			Transform current = inComponent.transform;
			T comp = current.GetComponent<T>();
			if (!inbIncludeInactive && comp != null && !comp.enabled)
				comp = null;
			while (comp == null && (current = current.parent) != null)
			{
				comp = current.GetComponent<T>();
				if (!inbIncludeInactive && comp != null && !comp.enabled)
					comp = null;
			}
			return comp;
		}

		public static T GetBehaviourInParent<T>(this GameObject inGameObject, bool inbIncludeInactive)
			where T : Behaviour
		{
			Transform current = inGameObject.transform;
			T comp = current.GetComponent<T>();
			if (!inbIncludeInactive && comp != null && !comp.enabled)
				comp = null;
			while (comp == null && (current = current.parent) != null)
			{
				comp = current.GetComponent<T>();
				if (!inbIncludeInactive && comp != null && !comp.enabled)
					comp = null;
			}
			return comp;
		}

		/// <summary>
		/// Derives loop bounds that step away from init for count steps. Forward, init 2 and count
		/// 5 give start 3, end 7, step 1. Backward, they give start 1 and end -3; end is negative,
		/// so count is added to both, giving start 6 and end 2.
		/// </summary>
		public static void GetLoopVars(int init, int count, bool inPrev, out int start, out int end, out int step)
		{
		    step = inPrev ? -1 : 1;
		    start = init + step;
		    end = init + count * step;
		    if (end < 0)
		    {
		        start += count;
		        end += count;
		    }
		}

		public static void SetLayerRecursive(GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform tr in go.transform)
			{
				SetLayerRecursive(tr.gameObject, layer);
			}
		}

		public static Texture2D CreateCapturedCameraTexture(Camera inCam)
		{
			RenderTextureDescriptor desc = new RenderTextureDescriptor(inCam.pixelWidth, inCam.pixelHeight, RenderTextureFormat.Default);
			desc.msaaSamples = 4;

			// Render Captured Image
			RenderTexture tempRenderTex = RenderTexture.GetTemporary(desc);

			RenderTexture originalCamTexture = inCam.targetTexture;

			inCam.targetTexture = tempRenderTex;
			inCam.Render();
			inCam.targetTexture = originalCamTexture;

			// ReadPixels reads from RenderTexture.active, so the temporary texture is made active
			// for the copy and active is cleared afterwards.
			RenderTexture.active = tempRenderTex;

			// Save to new image
			Texture2D outImg = new Texture2D(desc.width, desc.height, TextureFormat.RGB24, false);

			outImg.ReadPixels(new UnityEngine.Rect(0, 0, desc.width, desc.height), 0, 0, false);

			RenderTexture.active = null;

			RenderTexture.ReleaseTemporary(tempRenderTex);

			return outImg;
		}

		public static Vector2 ToVector2(this Keyframe key)
        {
			return new Vector2(key.time, key.value);
        }

		/// <summary>
		/// For each pair of neighbouring keys, yields the four points of the cubic Bézier segment
		/// between them, so a curve with fewer than two keys yields nothing. The same array is
		/// refilled and yielded every time, so a caller that keeps a segment must copy it.
		/// </summary>
		public static IEnumerable<Vector2[]> GetControlPoints(this AnimationCurve f)
		{
			if (f.keys.Length == 0)
				yield break;

			var points = new Vector2[4];
			for (var i = 0; i < f.keys.Length - 1; i++)
			{
				points[0] = f.keys[i].ToVector2();
				points[3] = f.keys[i + 1].ToVector2();

				// The inner points sit one third and two thirds along the segment, with heights
				// set by the tangents times that third, so x grows evenly with the Bézier
				// parameter.
				float length = (points[3].x - points[0].x) / 3;

				points[1] = points[0] + new Vector2(length, length * f.keys[i].outTangent);
				points[2] = points[3] - new Vector2(length, length * f.keys[i + 1].inTangent);

				yield return points;
			}
		}


		struct Invalidity
        {
			public int keyIndex;
			public Kind kind;

			public enum Kind
            {
				leftTangent,
				rightTangent,
				keyHeight
            }

            public override string ToString() => string.Format("{0} at {1}", kind, keyIndex);
        }


		/// <summary>
		/// Adds each segment's exact integral over its overlap with [start, end]. For ClampForever
		/// wrap modes it then adds the flat area before the first key and after the last.
		/// </summary>
		public static float Integrate(this AnimationCurve f, float start, float end)
		{
			var integral = 0.0f;
			foreach (var points in f.GetControlPoints())
			{
				if (points[3].x <= start || points[0].x >= end)
					continue;

				// Calculate the coefficients
				float coefficient1 = -points[0].y + 3 * points[1].y - 3 * points[2].y + points[3].y;
				float coefficient2 = 3 * points[0].y - 6 * points[1].y + 3 * points[2].y;
				float coefficient3 = -3 * points[0].y + 3 * points[1].y;
				float coefficient4 = points[0].y;

				// Assemble the aproximations from the coefficients
				float Integral(float x)
				{
					return x * x * x * x * coefficient1 / 4 + x * x * x * coefficient2 / 3 + x * x * coefficient3 / 2 + x * coefficient4;
				}

				// Calculate the start and end points
				float a = Mathf.Max(points[0].x, start);
				float b = Mathf.Min(points[3].x, end);

				// Calculate the integral
				float length = points[3].x - points[0].x;
				// u = (x - x0) / length maps the segment to [0, 1], so the area is length times
				// the integral over u. For a flat segment at y 2 from x 0 to 3 with start 1, only
				// c4 = 2 remains and the result is (2 - 2/3) * 3 = 4.
				integral += (Integral((b - points[0].x) / length) - Integral((a - points[0].x) / length)) * length;
			}

			if (f.preWrapMode == WrapMode.ClampForever)
            {
				var firstPoint = f.keys.FirstOrDefault();
				if (firstPoint.time > start)
                {
					integral += firstPoint.value * (firstPoint.time - start);
                }
            }

			if (f.postWrapMode == WrapMode.ClampForever)
			{
				var lastPoint = f.keys.LastOrDefault();
				if (lastPoint.time < end)
				{
					integral += lastPoint.value * (end - lastPoint.time);
				}
			}


			return integral;
		}

		/// <summary>
		/// Applies the trapezoid rule: each slice of width (end - start) / steps adds its width
		/// times the mean of the curve at its two ends. Start 0, end 1 and steps 4 give slices of
		/// 0.25.
		/// </summary>
		public static float ApproxIntegral(this AnimationCurve f, float start, float end, int steps)
		{
			var t = 0.0f;
			var width = (end - start) / steps;
			for (var i = start; i < end; i += width)
			{
				t += width * (f.Evaluate(i) + f.Evaluate(i + width)) / 2;
			}
			return t;
		}


		/// <summary>
		/// Makes the curve non-negative by zeroing negative key values, and tangents that carry the
		/// curve below zero. It writes the keys back and returns whether anything changed.
		/// </summary>
		public static bool MakePositive(this AnimationCurve f)
		{
			bool good = true;
			bool modifiedCurve = false;

			foreach (var points in f.GetControlPoints())
			{
				// A Bézier segment stays within the convex hull of its control points, so when all
				// of them are non-negative the curve is too, and nothing is changed.
				good &= points.All(a => a.y >= 0);
			}

			if (!good)
			{
				using (var pooledInvalidities = PooledList<Invalidity>.Create())
				{
					var keys = f.keys;

					for (int i = 0; i < keys.Length; i++)
                    {
						if (keys[i].value < 0)
                        {
							pooledInvalidities.Add(new Invalidity
							{
								kind = Invalidity.Kind.keyHeight,
								keyIndex = i
							});
                        }

						if (i > 0)
                        {
							var tlength = keys[i].time - keys[i - 1].time;
							// The incoming tangent's control point lies a third of the segment
							// before the key. When it is below zero, samples across the
							// half-segment ending at the key check whether the curve actually
							// dips. A key at time 2 with its neighbour at 1 is sampled at 1.5,
							// 1.6, 1.7, 1.8 and 1.9.
							if (keys[i].value - keys[i].inTangent * tlength / 3 < 0)
                            {
								for (float t = keys[i].time - tlength / 2; t < keys[i].time; t += tlength / 10)
								{
									if (f.Evaluate(t) < 0)
									{
										pooledInvalidities.Add(new Invalidity
                                        {
											kind = Invalidity.Kind.leftTangent,
											keyIndex = i
                                        });
										break;
									}
								}
							}
                        }

						if (i < keys.Length - 1)
						{
							var tlength = keys[i + 1].time - keys[i].time;
							if (keys[i].value + keys[i].outTangent * tlength / 3 < 0)
							{
								for (float t = keys[i].time; t < keys[i].time + tlength / 2; t += tlength / 10)
								{
									if (f.Evaluate(t) < 0)
									{
										pooledInvalidities.Add(new Invalidity
										{
											kind = Invalidity.Kind.rightTangent,
											keyIndex = i
										});
										break;
									}
								}
							}
						}
					}

					// Fixes are applied only after every key has been examined, so all the
					// Evaluate checks above see the unmodified curve.
					foreach (var inv in pooledInvalidities)
                    {
						modifiedCurve = true;
						switch (inv.kind)
                        {
							case Invalidity.Kind.leftTangent:
								keys[inv.keyIndex].inTangent = 0; break;
							case Invalidity.Kind.rightTangent:
								keys[inv.keyIndex].outTangent = 0; break;
							case Invalidity.Kind.keyHeight:
								keys[inv.keyIndex].value = 0; break;
                        }
                    }

					// AnimationCurve.keys returns a copy, so the edited array must be assigned
					// back for the changes to take effect.
					if (modifiedCurve)
                        f.keys = keys;
				}
			}

			return modifiedCurve;
		}

		public static void AndThen(this Task task, System.Action continuation)
		{
			// ContinueWith runs the continuation whether the task succeeded, failed or was
			// cancelled, and the action itself is handed to Async.Invoke.
			task.ContinueWith(_ => Async.Invoke(continuation));
		}

		public static void AndThen<T>(this Task<T> task, System.Action<T> continuation)
		{
			task.ContinueWith(t => Async.Invoke(continuation, t.Result));
		}

		/// <summary>
		/// Multiplies the vectors component by component, so (1, 2, 3) and (4, 5, 6) give (4, 10,
		/// 18).
		/// </summary>
		public static Vector3 TransposeMultiply(Vector3 vT, Vector3 u)
        {
			return new Vector3(
				vT.x * u.x,
				vT.y * u.y,
				vT.z * u.z
				);
			
		}

		/// <summary>
		/// Replaces the mesh contents with the sprite's geometry. Its 2D vertices become 3D with z
		/// 0, its 16-bit triangle indices become int, and its UVs go to channel 0.
		/// </summary>
		public static void EmulateSpriteWithMesh(Sprite modelSprite, Mesh outMesh)
        {
			outMesh.Clear();

			using(PooledList<Vector3> verticePool = PooledList<Vector3>.Create())
            {
				for (int i = 0; i < modelSprite.vertices.Length; ++i)
                {
					verticePool.Add(modelSprite.vertices[i]);
                }

				// Vertices are set before triangles because SetTriangles rejects indices beyond
				// the current vertex count.
				outMesh.SetVertices(verticePool);
            }

			using (PooledList<int> indexPool = PooledList<int>.Create())
			{
				for (int i = 0; i < modelSprite.triangles.Length; ++i)
				{
					indexPool.Add((int) modelSprite.triangles[i]);
				}

				outMesh.SetTriangles(indexPool, 0);
			}

			using (PooledList<Vector2> uvPool = PooledList<Vector2>.Create())
			{
				for (int i = 0; i < modelSprite.uv.Length; ++i)
				{
					uvPool.Add(modelSprite.uv[i]);
				}

				outMesh.SetUVs(0, uvPool);
			}
		}

		public class Comparer<T> : IComparer<T>
        {
			private Func<T, T, int> impl;
			
			public Comparer(Func<T, T, int> impl)
            {
				this.impl = impl;
            }

			public int Compare(T x, T y)
            {
				return impl(x, y);
            }
        }

		public static readonly Comparer<RaycastHit> k_RaycastHitDistanceComparer = new Comparer<RaycastHit>((x, y) => x.distance.CompareTo(y.distance));

		/// <summary>
		/// Only the first length entries are sorted, nearest first, and entries past that are left
		/// in place.
		/// </summary>
		public static void SortRayCastHitsByDistance(RaycastHit[] hits, int length)
        {
			// Sort based off of raycast hit distance
			Array.Sort(hits, 0, length, k_RaycastHitDistanceComparer);
		}
	}
}
