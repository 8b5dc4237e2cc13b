/*
 * Names the kinds of controller hardware that a VR hand can be modelled on.
 */
namespace Lorbetor
{
    /// <summary>
    /// Kind of VR controller a hand is modelled on.
    /// </summary>
    public enum VRController
    {
        None,
        Vive,
        OculusTouch,
        SteamVRIndex,
        Fallback
    }
}
