/*
 * Keeps one LorbetorCam rendering at a time through broadcasts on the root messenger. A starting
 * camera claims activeCamera and tells the others to disable their render cameras. When a camera
 * is destroyed, it clears activeCamera if it held it and announces the loss, and the first
 * surviving camera to hear this takes over.
 */
using UnityEngine;
using BeauCast;

namespace Lorbetor
{
    /**********************************************************************/
    public class LorbetorCam : MonoBehaviour
    {
        public static class Message
        {
            public readonly static MsgType<LorbetorCam> Activated = MsgType.Declare<LorbetorCam>("LorbetorCam.Activated").Immediate().Discard();
            public readonly static MsgType<LorbetorCam> Destroyed = MsgType.Declare<LorbetorCam>("LorbetorCam.Destroyed").Immediate().Discard();
        }
        
        public Camera renderCam;

        public static LorbetorCam activeCamera { get; private set; }
        
        public void Start()
        {
            // Activating before registering means the camera does not receive its own Activated
            // broadcast, so it does not disable itself.
            ActivateCamera();
            
            Messenger.Root.Register<LorbetorCam>(Message.Activated, OnCamActivated);
            Messenger.Root.Register<LorbetorCam>(Message.Destroyed, OnCamDestroyed);
        }

        private void OnDestroy()
        {
            if (Messenger.Root != null)
            {
                Messenger.Root.Deregister<LorbetorCam>(Message.Activated, OnCamActivated);
                Messenger.Root.Deregister<LorbetorCam>(Message.Destroyed, OnCamDestroyed);

                if (activeCamera == this)
                {
                    activeCamera = null;
                }

                Messenger.Root.Broadcast(Message.Destroyed, this);
            }
        }

        private void OnCamActivated(LorbetorCam cam)
        {
            if (cam != this)
            {
                renderCam.enabled = false;
            }
        }

        private void OnCamDestroyed(LorbetorCam cam)
        {
            // The first survivor to handle this sets activeCamera, so later ones find it set and
            // stay off.
            if (cam != this && !activeCamera)
            {
                ActivateCamera();
            }
        }
        
        private void ActivateCamera()
        {
            activeCamera = this;
            Messenger.Root.Broadcast(Message.Activated, this);
            renderCam.enabled = true;
        }
    }
}
