// Stand-in of Unity's ConstantForce for running Lorbetor off the engine: a plain holder (no simulation).
namespace UnityEngine
{
	/// <summary>
	/// Unity's constant-force component; Lorbetor only strips it from inventory model icons.
	/// </summary>
	public class ConstantForce : Behaviour
	{
	}
}
