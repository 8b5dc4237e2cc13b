// Stand-in of Unity types the gameb helper's callers need, for the lead to fold into the engine stand-in.
namespace UnityEngine
{
	/// <summary>
	/// Unity's constant-force component; Lorbetor only strips it from inventory model icons.
	/// </summary>
	public class ConstantForce : Behaviour
	{
	}
}
