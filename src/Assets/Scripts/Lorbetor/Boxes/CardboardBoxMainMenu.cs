/*
 * Records the box's position once, at Awake, in a public field that other code reads.
 */
using UnityEngine;

/// <summary>
/// A cardboard box of the main menu scene: remembers where it started, so that falling off the scene puts it back there.
/// </summary>
public class CardboardBoxMainMenu : MonoBehaviour
{
	public Vector3 startPos;

	private void Awake()
	{
		startPos = transform.position;
	}
}
