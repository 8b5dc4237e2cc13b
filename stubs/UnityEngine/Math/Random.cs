// Stand-in of Unity's Random for running Lorbetor off the engine.
using System;

namespace UnityEngine
{
	public static class Random
	{
		/// <summary>
		/// It is seeded by System.Random's default constructor, and this stub has no InitState, so
		/// unlike Unity's Random the sequence can never be reset to a fixed seed.
		/// </summary>
		private static System.Random s_Random = new System.Random();

		/// <summary>Random float in [0, 1].</summary>
		public static float value { get { return (float)s_Random.NextDouble(); } }

		/// <summary>Random float in [minInclusive, maxInclusive].</summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * (float)s_Random.NextDouble();
		}

		/// <summary>Random int in [minInclusive, maxExclusive).</summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
				return minInclusive;
			return s_Random.Next(minInclusive, maxExclusive);
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		public static Quaternion rotation
		{
			get
			{
				// uniform over rotations (Shoemake)
				float u1 = value, u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
				float s1 = (float)Math.Sqrt(1f - u1), s2 = (float)Math.Sqrt(u1);
				return new Quaternion(s1 * (float)Math.Sin(u2), s1 * (float)Math.Cos(u2), s2 * (float)Math.Sin(u3), s2 * (float)Math.Cos(u3));
			}
		}
	}
}
