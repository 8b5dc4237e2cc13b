/*
 * Accepts claw grabs and releases without reacting to either.
 */
using UnityEngine;

namespace Lorbetor
{
    public class Lighter : MonoBehaviour, IClawGrabbable
    {
        public void OnGrab(Claw grabber)
        {
        }

        public void OnRelease(Claw grabber)
        {
        }

    }
}
