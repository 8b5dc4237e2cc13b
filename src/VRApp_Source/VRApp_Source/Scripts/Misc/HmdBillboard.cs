/*
 * While its Grabbable is held, a LateUpdate routine turns this object each frame so its forward
 * axis points along the line from the active player's camera to the object. Picking it up starts
 * or replaces the routine, and dropping it stops it. The editor gizmo draws a line to the camera
 * while m_HoldRoutine is set.
 */
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
	public class HmdBillboard : MonoBehaviour
	{
		[SerializeField]
		private Grabbable m_Grabbable;
		
		private Transform m_Transform;
		private Routine m_HoldRoutine;

		private void Awake()
		{
			m_Transform = transform;
			m_Grabbable.onPickUp += OnPickUp;
			m_Grabbable.onDrop += OnDrop;
		}

		private void OnEnable()
		{
			
		}

		private void OnPickUp(Hand inHand)
		{
			m_HoldRoutine.Replace(this, HoldRoutine()).SetPhase(RoutinePhase.LateUpdate);
		}
		
		private void OnDrop(Hand inHand)
		{
			m_HoldRoutine.Stop();
		}

		IEnumerator HoldRoutine()
		{
			while (true)
			{
				Vector3 playerHeadPos = PlayerManager.activePlayer.cameraTransform.position;

				Vector3 toHead = m_Transform.position - playerHeadPos;
				if (toHead.sqrMagnitude > 0)
				{
					toHead.Normalize();

					// When the direction is nearly vertical (|y| of 0.9 or more) the last rotation
					// is kept, because LookRotation with the default up axis degenerates as
					// forward nears up.
					if (Mathf.Abs(toHead.y) < 0.9f)
					{
						m_Transform.rotation = Quaternion.LookRotation(toHead);
					}
				}
				
				yield return null;
			}
		}

		private void OnDrawGizmos()
		{
			if (m_HoldRoutine)
			{
				Vector3 playerHeadPos = PlayerManager.activePlayer.cameraTransform.position;
				Gizmos.DrawLine(playerHeadPos, m_Transform.position);
			}
		}
	}
}
