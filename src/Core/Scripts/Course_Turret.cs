/*
 * Fires copies of projectile from turret while live mode is on. ShootPellet spawns one pellet,
 * launches it along turret.up, waits, then replaces itself to fire again, until projectileLimit
 * copies exist. Spawned pellets are tracked so that leaving live mode can destroy them and stop
 * the firing.
 */
using System.Collections.Generic;
using UnityEngine;

using BeauRoutine;
using BeauCast;

namespace Lorbetor
{
	public class Course_Turret : MonoBehaviour
	{
		public GameObject projectile;
		public Transform turret;
		public float firingFrequency = 1;
		public int projectileLimit;
		public float firingForce = 100;
		public bool startOn = true;

		private Routine Routine_ShootPellet;
		private List<GameObject> m_pellets = new List<GameObject>();

		private Messenger m_Messenger;

		private void Start()
		{
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private System.Collections.IEnumerator ShootPellet()
		{
			// A projectileLimit of 0 means there is no limit.
			if (m_pellets.Count < projectileLimit || projectileLimit == 0)
			{
				// The pellet is spawned under this object to take its pose, then unparented so it
				// moves on its own.
				GameObject newPellet = Instantiate(projectile, gameObject.transform);
				newPellet.transform.SetParent(null);
				m_pellets.Add(newPellet);
				Rigidbody newPelletRB = newPellet.GetComponentInChildren<Rigidbody>();
				newPellet.SetActive(true);

				// Destructible pellets are reset and have their rigidbody enabled through their
				// detector; other pellets simply stop being kinematic.
				if (newPellet.GetComponentInChildren<DestructibleObjectDetector>())
				{
					newPellet.GetComponent<DestructibleObject>().ResetObject();
					newPellet.GetComponentInChildren<DestructibleObjectDetector>().ActivateRigidbody();
				} else {
					newPelletRB.isKinematic = false;
				}

				newPelletRB.AddForce(turret.up * firingForce, ForceMode.Impulse);
				// Waits firingFrequency seconds between shots, so the default of 1 fires once per
				// second.
				yield return firingFrequency;
				Routine_ShootPellet.Replace(this, ShootPellet());
			} else
			{
				Routine_ShootPellet.Stop();
			}
		}

		private void DestroyPellets()
		{
			foreach (GameObject pellet in m_pellets)
			{
				Destroy(pellet);
			}
			m_pellets.Clear();
		}
		public void TurnOn()
		{
			Routine_ShootPellet.Replace(this, ShootPellet());
		}

		private void OnLiveModeChanged(bool inLive)
		{
			// on challenge start
			if (inLive)
			{
				// start now
				if (startOn)
				{
					Routine_ShootPellet.Replace(this, ShootPellet());
				}
			}
			// on exit
			else
			{
				// turn off
				DestroyPellets();
				Routine_ShootPellet.Stop();
			}
		}
	}
}
