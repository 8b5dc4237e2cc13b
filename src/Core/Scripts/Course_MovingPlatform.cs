/*
 * Moves a rigidbody platform back and forth between its starting position and targetPosition while
 * live mode is on, and snaps it back to the start at any other time.
 */
using UnityEngine;

using BeauRoutine;
using BeauCast;

namespace Lorbetor
{
	public class Course_MovingPlatform : MonoBehaviour
	{
		public Rigidbody platform;
		public float speed = 10;
		public Transform targetPosition;

		private Vector3 m_defaultPosition;
		private Vector3 m_nextPosition;

		private Rigidbody m_rb;

		void Start()
		{
			m_defaultPosition = platform.position;
			m_rb = platform;
		}
		void FixedUpdate()
		{
			if (Playspace.liveMode)
			{
				// Within 0.1 units of either end, the goal switches to the other end.
				// m_nextPosition starts at zero, so from the start position the first live step
				// chooses the target.
				if (Vector3.Distance(platform.position, m_defaultPosition) <= 0.1f && m_nextPosition != targetPosition.position)
				{
					m_nextPosition = targetPosition.position;
				}
				else if (Vector3.Distance(platform.position, targetPosition.position) <= 0.1f && m_nextPosition != m_defaultPosition)
				{
					m_nextPosition = m_defaultPosition;
				}
				Vector3 direction = (m_nextPosition - platform.position).normalized;

				// Each step moves speed times the step time. For example, speed 10 with a 0.02 s
				// physics step moves the platform 0.2 units.
				m_rb.MovePosition(platform.position + direction * UnityEngine.Time.deltaTime * speed);
			}
			else
			{
				platform.position = m_defaultPosition;
			}
		}
	}
}
