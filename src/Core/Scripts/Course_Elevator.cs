/*
 * Start remembers the starting floor and listens for live mode changes. When live mode ends,
 * currentFloor returns to that floor and the elevator jumps to its transform, unless the index is
 * out of range or the slot is empty.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// A course elevator: course buttons move it between its floors. Leaving live mode puts it back on its starting floor.
	/// </summary>
	public class Course_Elevator : MonoBehaviour
	{
		public int currentFloor;
		public Transform[] floors;

		private int m_StartFloor;

		private void Start()
		{
			m_StartFloor = currentFloor;
			Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
		}

		private void OnLiveModeChanged(bool inLive)
		{
			if (!inLive)
			{
				currentFloor = m_StartFloor;
				if (floors != null && currentFloor >= 0 && currentFloor < floors.Length && floors[currentFloor])
					transform.position = floors[currentFloor].position;
			}
		}
	}
}
