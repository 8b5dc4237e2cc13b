/*
 * Pushes a robot part with impulses every physics step while its RoBit's robot is neither held nor
 * frozen. Without lookAtTransform it steers relative to the desktop player's camera and then adds
 * a small forward push. With lookAtTransform it pulls the front of the part toward that target.
 * Every force acts 1.5 units along the part's forward axis, so it turns the part as well as moving
 * it. The RoBit and its rigidbody are looked up in FixedUpdate until found.
 */
using UnityEngine;

namespace Lorbetor
{
    public class ForceTowardsPosition : MonoBehaviour
    {
        public float baseForce = 100f;
        public Transform lookAtTransform;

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
                    Vector3 force;
                    Vector3 point;
                    if (!lookAtTransform)
                    {
                        // If the camera is no more than 3 units above the part, it is pushed
                        // toward the camera at a point behind its center.
                        if (PlayerManager.desktopPlayer.cameraController.transform.position.y <= transform.position.y + 3)
                        {
                            Vector3 dir = PlayerManager.desktopPlayer.cameraController.transform.position - transform.position;
                            force = (dir.normalized * baseForce);
                            point = transform.position - transform.forward * 1.5f;

                            _rb.AddForceAtPosition(force, point, ForceMode.Impulse);
                            Debug.DrawRay(point, force, Color.yellow);
                        }
                        else
                        {
                            // If the camera is higher, the aim is a point 5 units below the
                            // camera. The impulse is reversed and applied at the front, pushing
                            // the front away from that point.
                            Vector3 dir = PlayerManager.desktopPlayer.cameraController.transform.position + Vector3.up * -5 - transform.position;
                            Vector3 reverseForce = (dir.normalized * baseForce);
                            Vector3 reversePoint = transform.position + transform.forward * 1.5f;
                            _rb.AddForceAtPosition(-reverseForce, reversePoint, ForceMode.Impulse);
                            Debug.DrawRay(reversePoint, -reverseForce, Color.yellow);
                        }
                    }

                    // This second impulse is applied every step, in addition to any camera-based
                    // one above.
                    if (lookAtTransform)
                    {
                        Vector3 dir = lookAtTransform.transform.position - transform.position;
                        force = (dir.normalized * baseForce);
                        point = transform.position + transform.forward * 1.5f;
                        _rb.AddForceAtPosition(force, point, ForceMode.Impulse);
                        Debug.DrawRay(point, force, Color.yellow);
                    }
                    else
                    {
                        // transform.forward has length 1, so this push is far weaker than
                        // baseForce, which defaults to 100.
                        force = transform.forward;

                        point = transform.position + transform.forward * 1.5f;

                        _rb.AddForceAtPosition(force, point, ForceMode.Impulse);
                        Debug.DrawRay(point, force, Color.yellow);
                    }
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
