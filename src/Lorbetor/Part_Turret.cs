/*
 * Fires pellets from this part during live mode. ShootPellet waits firingFrequency and spawns a
 * copy of pellet at the turret. It detaches the copy, launches it along the turret's forward axis
 * with an impulse of firingForce, then replaces itself to fire again. Leaving live mode destroys
 * every tracked pellet and stops firing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    public class Part_Turret : Part
    {
        float firingFrequency = 1f;
        float firingForce = 100f;
        public GameObject pellet;
        /// <summary>
        /// Zero means no limit, and with no initializer the field starts at zero.
        /// </summary>
        int ballLimit;

        private List<GameObject> m_pellets = new List<GameObject>();

        private BeauRoutine.Routine Routine_ShootPellet;

        private BeauCast.Messenger m_Messenger;

        private void Start()
        {
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(OnLiveModeChanged));
        }

        IEnumerator ShootPellet()
        {
            yield return firingFrequency;
            // Once m_pellets reaches a nonzero ballLimit, the loop stops and stays stopped until
            // live mode is entered again.
            if (m_pellets.Count < ballLimit || ballLimit == 0)
            {
                GameObject tempPellet = GameObject.Instantiate(pellet, transform);
                // The pellet spawns under the turret to take its position, then is unparented so
                // it moves independently.
                tempPellet.transform.SetParent(null);
                // Tracked so DestroyPellets can remove it when live mode ends.
                m_pellets.Add(tempPellet);
                Rigidbody tempPelletRb = tempPellet.GetComponent<Rigidbody>();
                tempPellet.SetActive(true);
                tempPelletRb.isKinematic = false;
                tempPelletRb.AddForce(transform.forward * firingForce, ForceMode.Impulse); //Force * Time * 1/Mass

                Routine_ShootPellet.Replace(this, ShootPellet());

            }
            else
            {
                Routine_ShootPellet.Stop();
            }

        }

        private void DestroyPellets()
        {
            foreach (var pellet in m_pellets)
            {
                Destroy(pellet);
            }
            // Clearing the list restarts the count used against ballLimit.
            m_pellets.Clear();
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (inLive)
            {
                Routine_ShootPellet.Replace(this, ShootPellet());
            }
            else
            {
                DestroyPellets();
                Routine_ShootPellet.Stop();
            }
        }



    }
}
