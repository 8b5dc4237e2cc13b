/*
 * Lets UI events switch live mode through Playspace.SetLiveMode.
 */
using UnityEngine;

namespace Lorbetor
{
    public class SetLiveMode : MonoBehaviour
    {
        public void SetMode(bool inValue)
        {
            Playspace.SetLiveMode(inValue, false);
        }
    }
}
