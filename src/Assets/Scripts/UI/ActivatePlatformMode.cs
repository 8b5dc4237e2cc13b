/*
 * Sets the platform to the mode chosen in the inspector when ActivateMode is called, for example
 * from a UI event.
 */
using UnityEngine;

namespace Lorbetor
{
	public class ActivatePlatformMode : MonoBehaviour
    {
        [SerializeField] private PlatformMode m_PlatformMode;

        public void ActivateMode()
		{
            Platform.SetMode(m_PlatformMode, false);
		}
    }
}
