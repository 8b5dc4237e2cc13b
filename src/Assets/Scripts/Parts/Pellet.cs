/*
 * Implements a physics projectile. ResetPellet hides it, moves it to the origin, stops its motion
 * and restores its drag values. AddForce shows it again, pushes it, and adds a random torque of up
 * to 150 on each axis using the same force mode.
 */
using System;
using UnityEngine;

namespace Lorbetor {
    public class Pellet : MonoBehaviour {

        [SerializeField] private Rigidbody m_RB;

        public void ResetPellet() {
            gameObject.SetActive(false);
            transform.position = Vector3.zero;
            m_RB.velocity = Vector3.zero;
            m_RB.angularVelocity = Vector3.zero;

            m_RB.drag = 0;
            m_RB.angularDrag = .5f;
        }

        public void AddForce(Vector3 inForce, ForceMode inMode) {
            gameObject.SetActive(true);
            m_RB.AddForce(inForce, inMode);
            m_RB.AddTorque(new Vector3(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f)),inMode);
        }

    }
}
