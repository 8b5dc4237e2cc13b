/*
 * Applies a righting torque that turns this rigidbody's up axis toward world up while its robot is
 * neither held nor frozen. The parent RoBit and its rigidbody are looked up in FixedUpdate until
 * found, so the part can be attached after Start.
 */
using UnityEngine;

namespace Lorbetor
{
    public class ForceCorrection : MonoBehaviour
    {
        public float baseForce = 100f;
        public float stability = 0.3f;
        public float speed = 2f;
        private RoBit _robit;
        private Rigidbody _robitRigid;

        Rigidbody _rb;
        private void Start()
        {
            _rb = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            if (_robitRigid != null && _robit.robot)
            {
                if (!_robit.robot.isHeld && !_robit.robot.isFrozen && _rb)
                {
                    // The up axis is first rotated ahead by angular speed in degrees times
                    // stability over speed, so 1 rad/s gives 57.3 × 0.3 / 2 ≈ 8.6°. Crossing that
                    // with world up gives the axis that turns the part back toward upright.
                    Vector3 test = Vector3.Cross(Quaternion.AngleAxis((_rb.angularVelocity.magnitude * Mathf.Rad2Deg) * stability / speed, _rb.angularVelocity) * transform.up, Vector3.up);

                    // Torque scales with speed squared, 4 at the default of 2.
                    _rb.AddTorque(test * speed * speed);
                }
            }
            else if (GetComponentInParent<RoBit>())
            {
                _robit = GetComponentInParent<RoBit>();
                _robitRigid = _robit.GetComponent<Rigidbody>();


            }
        }
    }
}
