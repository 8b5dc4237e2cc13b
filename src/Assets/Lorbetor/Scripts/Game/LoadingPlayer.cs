/*
 * Switches off both loading-screen cameras at Awake. Once the platform is ready, it turns on the
 * VR camera only for ExperimentalVR and the desktop camera only for Desktop. Any other mode leaves
 * both off.
 */
using System.Collections;
using UnityEngine;

namespace Lorbetor {
	public class LoadingPlayer : MonoBehaviour {
		[SerializeField] public GameObject m_DesktopCamera;
		[SerializeField] public GameObject m_VRCamera;

		private void Awake() {
			m_VRCamera.SetActive(false);
			m_DesktopCamera.SetActive(false);
			BeauRoutine.Routine.Start(this, AutoloadRoutine());
		}

		private IEnumerator AutoloadRoutine() {
			yield return Platform.Wait();

			PlatformMode mode = Platform.mode;
			m_VRCamera.SetActive(mode == PlatformMode.ExperimentalVR);
			m_DesktopCamera.SetActive(mode == PlatformMode.Desktop);
		}
	}
}
