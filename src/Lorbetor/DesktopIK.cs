/*
 * Computes an inverse-kinematics goal for the desktop player from a ray cast from the camera
 * through the mouse cursor.
 */
using UnityEngine;

namespace Lorbetor
{
    public class DesktopIKTransmitter : TransmitterItem, IIKTransmitter
    {
        private Vector3 m_IKGoal;
        
        public Vector3 GetIKGoal()
        {
            // The mask selects the environment layer plus layer 0 (bit value 1); trigger colliders
            // are ignored.
            int layerMask = (1 << Layers.environment) | 1;
            Ray camRay = PlayerManager.desktopPlayer.cameraController.camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(camRay, out RaycastHit hit,1000,layerMask,QueryTriggerInteraction.Ignore))
            {
                m_IKGoal = hit.point;
                
            }
            else
            {
                // With no hit, the goal is 1000 units along the ray, which matches the raycast's
                // range.
                m_IKGoal = camRay.origin+camRay.direction*1000;
            }
            
            return m_IKGoal;
        }
    }
}
