/*
 * Connects the recording-camera UI inputs to whichever RecordCam singleton is currently active.
 * Awake subscribes to singleton spawn and trash messages, so the cached camera follows parts as
 * they are created and removed. Start then picks up a camera that already exists, wires the input
 * fields' change events and captures the VR camera's culling mask. Every public method is a UI
 * entry point that does nothing while no camera is cached; otherwise it parses field text or
 * copies a toggle value onto the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorbetor;
using BeauCast;

namespace Lorbetor
{
    public class RecordCamScreen : MonoBehaviour
    {
        /// <summary>
        /// UI element displaying orbit lerp speed and its linked field. Will be parsed as an int.
        /// </summary>
        public InputField orbitLerp;
        /// <summary>
        /// UI element displaying orbit speed and its linked field. Will be parsed as an int.
        /// </summary>
        public InputField orbitSpeed;
        /// <summary>
        /// UI element displaying orbit distance and its linked field. Will be parsed as an int.
        /// </summary>
        public InputField orbitDistance;
        /// <summary>
        /// UI element displaying field of view and its linked field. Will be parsed as an int.
        /// </summary>
        public InputField fov;

        /// <summary>
        /// LayerSettings for hiding the player.
        /// </summary>
        private int m_prevMask;

        /// <summary>
        /// Messenger to connect functions to record cam events.
        /// </summary>
        private Messenger m_Messenger;

        /// <summary>
        /// Currently parented RecordCam.
        /// </summary>
        private RecordCam m_ActiveCam;

        /// <summary>
        /// Stores orbitLerp as int.
        /// </summary>
        private int orbitLerpParse = 0;

        /// <summary>
        /// Stores orbitSpeed as int.
        /// </summary>
        private int orbitSpeedParse = 0;

        /// <summary>
        /// Stores orbitDistance as int.
        /// </summary>
        private int orbitDistanceParse = 0;

        /// <summary>
        /// Stores FOV as int.
        /// </summary>
        private int fovParse = 0;

        /// <summary>
        /// Registration happens in Awake, before Start, so spawn and trash messages are heard from
        /// the start. The lambdas forward every singleton to the private handlers, which keep only
        /// RecordCam parts.
        /// </summary>
        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register(SingletonPart.Message.Spawn, (SingletonPart inSingleton) => OnSpawnSingleton(inSingleton));
            m_Messenger.Register(SingletonPart.Message.Trash, (SingletonPart inSingleton) => OnTrashSingleton(inSingleton));
        }

        // Start is called before the first frame update
        void Start()
        {
            // Finds a RecordCam that was already active before this component started. If there is
            // none, the null-conditional leaves m_ActiveCam null until a spawn message arrives.
            SingletonPart singletonPart = SingletonPart.GetActive(PartType.RecordCam);

            m_ActiveCam = singletonPart?.GetComponent<RecordCam>();

            // All three orbit fields share one handler, so editing any one of them re-reads and
            // re-applies all three values.
            orbitLerp.onValueChanged.AddListener(delegate { UpdateOrbit(); });
            orbitSpeed.onValueChanged.AddListener(delegate { UpdateOrbit(); });
            orbitDistance.onValueChanged.AddListener(delegate { UpdateOrbit(); });

            fov.onValueChanged.AddListener(delegate { UpdateFOV(); });
            if (m_ActiveCam != null)
            {
                // Only the VR camera's mask is saved, and ShowPlayer later writes this one value
                // onto both the VR and desktop cameras.
                m_prevMask = m_ActiveCam.cam_vr.cullingMask;
            }
        }

        /// <summary>
        /// Moves the camera pivot to the given transform's position and unparents it.
        /// </summary>
        public void ResetCamera(Transform t)
        {
            if (m_ActiveCam != null)
            {
                // The position is copied before unparenting, so once detached the pivot sits at
                // t's world position. t must not be null while a camera is cached.
                m_ActiveCam.transform.position = t.position;
                m_ActiveCam.transform.SetParent(null);
            }
        }

        /// <summary>
        /// Toggles the camera orbiting around the player.
        /// </summary>
        /// <param name="isOrbiting">If true, the camera will orbit around the player, if false the camera will not. Provided by the UI, interally handled otherwise.</param>
        public void Orbit(bool isOrbiting)
        {
            if (m_ActiveCam != null)
            {
                if (isOrbiting == true)
                {
                    m_ActiveCam.isOrbiting = true;
                    // Pushes the current field values at once, so the orbit starts with what the
                    // UI shows rather than with the camera's earlier settings.
                    UpdateOrbit();
                }
                else
                {
                    m_ActiveCam.isOrbiting = false;
                }
            }
        }

        /// <summary>
        /// Orbit function used by UI. Gets called OnValueChanged.
        /// </summary>
        public void UpdateOrbit()
        {
            if (m_ActiveCam != null)
            {
                // Each field is parsed on its own. Text that is not a whole number, such as empty,
                // "2.5" or "12a", fails TryParse and leaves that camera setting unchanged while
                // the other two still apply. On failure the out field becomes 0 but is not copied
                // to the camera.
                if (int.TryParse(orbitLerp.text, out orbitLerpParse))
                {
                    m_ActiveCam.orbitLerp = orbitLerpParse;
                }
                if (int.TryParse(orbitSpeed.text, out orbitSpeedParse))
                {
                    m_ActiveCam.orbitSpeed = orbitSpeedParse;
                }
                if (int.TryParse(orbitDistance.text, out orbitDistanceParse))
                {
                    m_ActiveCam.orbitDistance = orbitDistanceParse;
                }
            }
        }

        /// <summary>
        /// Field of view function used by UI. Gets called OnValueChanged.
        /// </summary>
        public void UpdateFOV()
        {
            if (m_ActiveCam != null)
            {
                if (int.TryParse(fov.text, out fovParse))
                {
                    // Both cameras get the same value so the VR and desktop views match; for
                    // example, text "60" sets both fields of view to 60.
                    m_ActiveCam.cam_vr.fieldOfView = fovParse;
                    m_ActiveCam.cam_desktop.fieldOfView = fovParse;
                }
            }
        }

        /// <summary>
        /// Toggles whether or not the record cam can see the player. Used by UI via toggle action.
        /// </summary>
        public void ShowPlayer(bool showPlayer)
        {
            if (m_ActiveCam != null)
            {
                // A mask of -1 has every bit set, so every layer renders, the player's included.
                // The false branch puts back the mask saved in Start.
                if(showPlayer==true)
                {
                    //Show everything
                    m_ActiveCam.cam_vr.cullingMask = -1;
                    m_ActiveCam.cam_desktop.cullingMask = -1;
                }
                else
                {
                    //Return to previous mask
                    m_ActiveCam.cam_vr.cullingMask = m_prevMask;
                    m_ActiveCam.cam_desktop.cullingMask = m_prevMask;
                }
            }
        }

        /// <summary>
        /// Toggles whether or not the camera is following the player with a delay. Used by UI via toggle action.
        /// </summary>
        public void FollowPlayer(bool followPlayer)
        {
            if (m_ActiveCam != null)
            {
                // The toggle state is copied straight onto the camera flag; the call is ignored
                // while no camera is cached.
                if (followPlayer == true)
                {
                    m_ActiveCam.isFollowing = true;
                }
                else
                {
                    m_ActiveCam.isFollowing = false;
                }
            }
        }

        /// <summary>
        /// Toggles whether or not the camera is looking at a robot. Used by UI via toggle action.
        /// </summary>
        public void LookAtRobot(bool lookAtRobot)
        {
            if (m_ActiveCam != null)
            {
                // Same pattern as FollowPlayer: the toggle state becomes the camera's look-at
                // flag.
                if (lookAtRobot == true)
                {
                    m_ActiveCam.isLookAt = true;
                }
                else
                {
                    m_ActiveCam.isLookAt = false;
                }
            }
        }

        /// <summary>
        /// Activates when a new singleton is created, used to check for record cams.
        /// </summary>
        /// <param name="inSingleton"></param>
        private void OnSpawnSingleton(SingletonPart inSingleton)
        {
            // Any spawned RecordCam replaces the cached one, so the most recently spawned camera
            // becomes the target of every UI handler.
            if (inSingleton.part.partType == PartType.RecordCam)
            {
                m_ActiveCam = inSingleton.GetComponent<RecordCam>();
            }
        }

        /// <summary>
        /// Activates when a singleton is trashed, used to uncheck for record cams.
        /// </summary>
        /// <param name="inSingleton"></param>
        private void OnTrashSingleton(SingletonPart inSingleton)
        {
            if (inSingleton.part.partType == PartType.RecordCam)
            {
                // Clearing the reference turns every UI handler into a no-op until another
                // RecordCam spawns.
                m_ActiveCam = null;
            }
        }
    }
}
