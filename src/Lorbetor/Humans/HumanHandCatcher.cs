/*
 * Obsolete hand that catches HumanCatchable bodies entering its trigger. It pins each one to an
 * attach point with a FixedJoint added to the parent rigidbody's object, holds one body at a time,
 * and lets go when live mode ends.
 */
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.Events;
using static Lorbetor.Playspace;
using BeauCast;

namespace Lorbetor.Humans
{
	[System.Obsolete]
    public class HumanHandCatcher : MonoBehaviour
	{
		#region Inputs
        public GameObject objectAttachPoint;
        public ParticleSystem caughtParticles;
		#endregion

		private Rigidbody m_Rigidbody;
		private bool m_isHoldingSomething;

		private void OnValidate()
		{
			// Cache
			m_Rigidbody = GetComponentInParent<Rigidbody>();
		}

		private void Awake()
		{
			m_Rigidbody = GetComponentInParent<Rigidbody>();
			Messenger.Require(this).Register(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
		}

		private void OnTriggerEnter(Collider col)
		{
			// Skips bodies without HumanCatchable, and any entry while the hand is already holding
			// something.
			if (!col.attachedRigidbody.GetComponent<HumanCatchable>() || m_isHoldingSomething)
			{
				return;
			}

			caughtParticles.Play();

			// The body is frozen and made a trigger while it snaps to the attach point, then the
			// joint is added. Afterwards isKinematic and isTrigger both end false, whatever they
			// were before.
			col.attachedRigidbody.velocity = new Vector3(0, 0, 0);
			col.attachedRigidbody.isKinematic = true;
			col.isTrigger = true;
			col.transform.position = objectAttachPoint.transform.position;
			col.transform.rotation = objectAttachPoint.transform.rotation;

			// Attach to my rigidbody:
			m_Rigidbody.gameObject.AddComponent<FixedJoint>().connectedBody = col.attachedRigidbody;
			col.attachedRigidbody.isKinematic = false;
			col.isTrigger = false;
			m_isHoldingSomething = true;
        }

		private void OnLiveModeChanged(bool inLive)
		{
			if(!inLive)
			{
				// Destroy my fixed joint:
				if (GetComponentInParent<Rigidbody>().gameObject.GetComponent<FixedJoint>())
				{
					Destroy(GetComponentInParent<Rigidbody>().gameObject.GetComponent<FixedJoint>());
				}
				m_isHoldingSomething = false;
			}
		}
	}
}
