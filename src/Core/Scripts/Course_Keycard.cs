using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// A keycard: its collider presses the course buttons that need a keycard.
	/// </summary>
	public class Course_Keycard : MonoBehaviour
	{
	}
}
