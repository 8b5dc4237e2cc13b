/*
 * Fires confetti particles together with an audio event when asked, and stops and clears the
 * particles when live mode ends.
 */
using UnityEngine;

using BeauRoutine;
using BeauCast;
using Beaudio;

namespace Lorbetor
{
	public class Course_ConfettiCannon : MonoBehaviour
	{
		public ParticleSystem particles;

		private Messenger m_Messenger;

		private void Start()
		{
			m_Messenger = Messenger.Require(this);
			m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
		}

		public void ShootParticles() 
		{
			particles.Play();
			// AudioObject.Require supplies this object's audio object as the target of the posted
			// event.
			AudioEngine.PostEvent(12758475, AudioObject.Require(this.gameObject), 0);
		}
		private void ResetParticles()
		{
			particles.Stop();
			particles.Clear();
		}
		private void OnLiveModeChanged(bool inLive)
		{
			if (!inLive)
			{
				ResetParticles();
			}
		}
	}
}
