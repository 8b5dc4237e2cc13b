/*
 * Forwards any collider entering or leaving this trigger to GearArbiter as an event for the
 * assigned gear; the other collider itself is ignored.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Gearing trigger.
    /// </summary>
    public class GearTrigger : MonoBehaviour
    {
        public GearBase gear = null;      // Gear.

        private void OnTriggerEnter(Collider other)
        {
            GearArbiter.I.OnGearTriggerEnter(gear);
        }

        private void OnTriggerExit(Collider other)
        {
            GearArbiter.I.OnGearTriggerExit(gear);
        }
    }

}
