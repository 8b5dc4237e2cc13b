/*
 * A pair of floats with value equality, so a Property<Range> can tell when a range really changed.
 * Equality compares min and max exactly, so a range holding NaN never equals itself and setting it
 * always notifies. Range(0, 1) prints as "[0, 1]".
 */
using System;
using BeauData;

namespace Lorbetor
{
	/// <summary>
	/// A span of values, from min to max.
	/// </summary>
	[Serializable]
	public struct Range : ISerializedObject, IEquatable<Range>
	{
		public float min;
		public float max;

		public Range(float inMin, float inMax)
		{
			min = inMin;
			max = inMax;
		}

		public void Serialize(Serializer ioSerializer)
		{
			ioSerializer.Serialize("min", ref min);
			ioSerializer.Serialize("max", ref max);
		}

		public bool Equals(Range other)
		{
			return min == other.min && max == other.max;
		}

		public override bool Equals(object obj)
		{
			return obj is Range && Equals((Range) obj);
		}

		public override int GetHashCode()
		{
			return min.GetHashCode() ^ (max.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1}]", min, max);
		}
	}
}
