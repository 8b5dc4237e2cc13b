/*
 * Declares the ramp part kind, adding nothing to Part.
 */
using Lorbetor.LorbetorScript;
using UnityEngine;
using UnityEngine.Assertions;

namespace Lorbetor
{
	public class Ramp : Part
	{

	}
}
