/*
 * Faces the active player's camera like a plain billboard, then tilts by the Rigidbody's velocity
 * relative to that camera. Motion along the camera's forward axis adds X rotation, and motion
 * toward its right adds Z rotation. Each tilt is scaled by speed and a multiplier, then clamped.
 * Below speed 1, only the facing is applied.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class BillboardWithVelocityOffset : MonoBehaviour
    {
        [SerializeField] private float m_ZMultiplier = 2.5f;
        [SerializeField] private float m_MaxZRotation = 75;
        
        [SerializeField] private float m_XMultiplier = 1;
        [SerializeField] private float m_MaxXRotation = 45;
        
        [SerializeField] private Rigidbody m_Rigidbody;

        [SerializeField] private bool m_Debug = false;

        // Start is called before the first frame update
        void Start()
        {
            if (m_Rigidbody == null)
            {
                Debug.LogError("[BillboardWithVelocityOffset] m_Rigidbody is null");
            }
        }
        
        void Update()
        {
            var cameraTransform = PlayerManager.activePlayer?.cameraTransform;
            // The Rigidbody is read every frame, so it must be assigned; Start only logs an error
            // when it is missing.
            float speed = m_Rigidbody.velocity.magnitude;
            
            if (cameraTransform)
            {
                transform.LookAt(cameraTransform.position, -Vector3.up);

                if (speed >= 1)
                {
                    // The dot of the camera's forward axis with the unit velocity is 1 when moving
                    // straight away from the camera and -1 when moving toward it.
                    float dot = Vector3.Dot(cameraTransform.forward, m_Rigidbody.velocity.normalized);

                    float offsetZ = 0;
                    float offsetX = 0;
                        
                    if (dot > 0)
                    {
                        // For example, a dot of 0.5, speed 4 and multiplier 1 give -2 degrees
                        // about X. Moving toward the camera flips the sign.
                        offsetX = dot * speed * -m_XMultiplier;

                        if (m_Debug)
                        {
                            Debug.Log("offset " + offsetX);
                        }
                    }
                    else if (dot < 0)
                    {
                        offsetX = dot * speed * -m_XMultiplier;
                        
                        if (m_Debug)
                        {
                            Debug.Log("offset " + offsetX);
                        }
                    }

                    dot = Vector3.Dot(cameraTransform.right, m_Rigidbody.velocity.normalized);

                    if (dot > 0)
                    {
                        // For example, a dot of 1, speed 40 and multiplier 2.5 give -100, which
                        // the clamp below cuts to -75.
                        offsetZ = dot * speed * -m_ZMultiplier;

                        if (m_Debug)
                        {
                            Debug.Log("offset " + offsetZ);
                        }
                    }
                    else if (dot < 0)
                    {
                        offsetZ = dot * speed * -m_ZMultiplier;

                        if (m_Debug)
                        {
                            Debug.Log("offset " + offsetZ);
                        }
                    }

                    offsetZ = Mathf.Clamp(offsetZ, -m_MaxZRotation, m_MaxZRotation);
                    offsetX = Mathf.Clamp(offsetX, -m_MaxXRotation, m_MaxXRotation);
                    
                    // The offsets are added as local Euler angles on top of the LookAt result.
                    // LookAt resets the rotation every frame, so the tilt never builds up.
                    transform.Rotate(new Vector3(offsetX, 0, offsetZ));
                }
            }
        }
    }
}
