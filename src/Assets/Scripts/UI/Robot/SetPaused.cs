/*
 * Lets UI events set the pause state through Playspace.SetPaused.
 */
using UnityEngine;

namespace Lorbetor
{
    public class SetPaused : MonoBehaviour
    {
        public void SetMode(bool inValue)
        {
            Playspace.SetPaused(inValue, true);
        }
    }
}
