/*
 * Holds one tunable dust level, which defaults to 10.
 */
using UnityEngine;

namespace Lorbetor
{
	public class Cleanliness : MonoBehaviour
	{
		public float dustLevel = 10.0f;
	}
}
