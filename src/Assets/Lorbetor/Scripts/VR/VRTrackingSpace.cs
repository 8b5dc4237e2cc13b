/*
 * On start, asks every XR input subsystem found to use the configured tracking origin, which
 * defaults to floor.
 */
using UnityEngine;
using UnityEngine.XR;
using BeauPools;

namespace Lorbetor
{
    public class VRTrackingSpace : MonoBehaviour
    {
        [SerializeField]
        private TrackingOriginModeFlags m_TrackingOrigin = TrackingOriginModeFlags.Floor;

        private void Start() {
            using(PooledList<XRInputSubsystem> list = PooledList<XRInputSubsystem>.Create()) {
                SubsystemManager.GetInstances(list);
     
                foreach (var subsystem in list) {
                    // The result is ignored, so a subsystem that refuses keeps its current mode.
                    subsystem.TrySetTrackingOriginMode(m_TrackingOrigin);
                }
            }
        }
    }
}
