/*
 * Lights this candle when an object carrying a Lighter enters its trigger, switching on the flame
 * light and particles. It puts the flame out whenever the Messenger reports a live-mode change, in
 * either direction.
 */
using UnityEngine;
using BeauCast;

namespace Lorbetor
{
	public class Candle : MonoBehaviour
	{
		public GameObject flameLight;
		public GameObject flameParticles;

		private Messenger m_Messenger;
		private bool m_isLit = false;

		// Start is called before the first frame update
		void Start()
		{
			m_Messenger = Messenger.Require(this);
			m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
		}
		private void FlameOn()
		{
			m_isLit = true;
			flameLight.SetActive(true);
			flameParticles.SetActive(true);
		}
		private void FlameOff()
		{
			m_isLit = false;
			flameLight.SetActive(false);
			flameParticles.SetActive(false);
		}
		private void OnTriggerEnter(Collider col)
		{
			// The m_isLit check stops a candle that is already burning from being lit again.
			if ((col.GetComponent<Lighter>() != null) && (!m_isLit))
			{
				FlameOn();
			}
		}

		private void OnLiveModeChanged(bool inLive)
		{
			FlameOff();
		}
	}
}
