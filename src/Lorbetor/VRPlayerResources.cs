/*
 * Stores serialized input-device and hand prefabs, and instantiates the one matching a requested
 * platform, or controller and handedness, under a given parent. Hand lookup falls back to a
 * configured default controller, and both methods return null when nothing matches.
 */
using BeauUtil.Debugger;
using UnityEngine;

namespace Lorbetor {
    [CreateAssetMenu(fileName = "VRPlayerResources", menuName = "Lorbetor/VR Player Resources")]
    public class VRPlayerResources : ScriptableObject {
        [SerializeField] private VRHandInputDevice[] m_InputDevices = null;
        [SerializeField] private VRHandBase[] m_Hands = null;

        /// <summary>
        /// Controller whose hands stand in when the requested controller has no matching prefab.
        /// </summary>
        [SerializeField] private VRController m_MissingHandDefault = VRController.OculusTouch;

        public VRHandInputDevice InstantiateInputDevice(VRPlatform inPlatform, Transform inParent) {
            for (int i = 0, len = m_InputDevices.Length; i < len; i++) {
                VRHandInputDevice prefab = m_InputDevices[i];
                // The first match in array order wins, so later duplicates are ignored.
                if (prefab.platform == inPlatform) {
                    return Instantiate<VRHandInputDevice>(prefab, inParent);
                }
            }

            return null;
        }

        public VRHandBase InstantiateHand(VRController inController, Handedness inHandedness, Transform inParent) {
            VRHandBase handPrefab = FindHandPrefab(inController, inHandedness);

            // The second search is skipped when the default was already searched, since it would
            // fail identically.
            if (handPrefab == null && inController != m_MissingHandDefault) {
                handPrefab = FindHandPrefab(m_MissingHandDefault, inHandedness);
            }

            if (handPrefab != null) {
                return Instantiate<VRHandBase>(handPrefab, inParent);
            } else {
                return null;
            }
        }

        private VRHandBase FindHandPrefab(VRController inController, Handedness inHandedness) {
            for (int i = 0, length = m_Hands.Length; i < length; i++) {
                VRHandBase hand = m_Hands[i];
                if (hand.controller == inController) {
                    // Handedness.Both accepts the first prefab for the controller, whatever its
                    // own handedness.
                    if (inHandedness == Handedness.Both || hand.handedness == inHandedness) {
                        return hand;
                    }
                }
            }

            return null;
        }
    }
}
