/*
 * Empty component type marked with the Obsolete attribute, so code that references it gets
 * compiler warnings.
 */
using UnityEngine;
using Beaudio;
using BeauRoutine;

namespace Lorbetor
{
	[System.Obsolete]
	public class MusicTrigger : MonoBehaviour
	{
	}
}
