// Replacement of BeauUtil's RNG, written from how Lorbetor calls it.
using System;
using System.Collections.Generic;

namespace BeauUtil
{
	/// <summary>Shared random source and helpers over System.Random.</summary>
	static public class RNG
	{
		static public readonly Random Instance = new Random();

		/// <summary>A float in [0, inMax).</summary>
		static public float NextFloat(this Random inRandom, float inMax)
		{
			return (float)(inRandom.NextDouble() * inMax);
		}

		/// <summary>Shuffles the whole list in place.</summary>
		static public void Shuffle<T>(this Random inRandom, IList<T> ioList)
		{
			Shuffle(inRandom, ioList, 0, ioList.Count);
		}

		/// <summary>Shuffles inLength elements of the list in place, starting at inIndex.</summary>
		static public void Shuffle<T>(this Random inRandom, IList<T> ioList, int inIndex, int inLength)
		{
			if (inIndex < 0 || inLength < 0 || inIndex + inLength > ioList.Count)
				throw new ArgumentOutOfRangeException("inLength");

			for (int i = inLength - 1; i > 0; --i)
			{
				int j = inRandom.Next(i + 1);
				T temp = ioList[inIndex + i];
				ioList[inIndex + i] = ioList[inIndex + j];
				ioList[inIndex + j] = temp;
			}
		}
	}
}
