/*
 * Declares the configuration step that every VR hand input device must implement.
 */
namespace Lorbetor
{
    public abstract class VRHandInputDevice : HandInputDevice
    {
        /// <summary>
        /// Configures the VR input device.
        /// </summary>
        public abstract void Init(Hand inHand, Handedness inType, bool inJoystick, float inGripThreshold);
    }
}
