/*
 * Detects a shake from the object's vertical motion on each update while executing. On a shake it
 * plays particles and a sound and broadcasts a global trigger that names this entity. A fast
 * enough downward move arms the shaker, and a later upward move while the object is upside down
 * fires it. Updates run only between StartExecuting and StopExecuting.
 */
using UnityEngine;
using UpdateDispatching;
using Beaudio;
using RuleScript;
using RuleScript.Data;
using Lorbetor.Scripting;

namespace Lorbetor {
	public class CondimentShaker : RSComponent, IUpdateHandler {
		[SerializeField]
		private ParticleSystem m_ParticleSystem;
		[SerializeField]
		private float m_ShakeVelocity = 0.1f;

		float m_PrevHeight;
		bool m_Loaded;
		AudioObject m_AudioObject;
		AudioHandle m_Handle;

		[RSTrigger("condiment-shaker:on-shake", Name = "Lorbetor/Food/On Condiment Shaken", Description = "Triggers when a condiment shaker is shaken", Global = true, ParameterType = typeof(RSEntity), ParameterName = "Shaken Shaker")]
		public static readonly RSTriggerId OnShake;

		void Start() {
			m_AudioObject = AudioObject.Require(this);
		}

		public override void StartExecuting ()
		{
			base.StartExecuting ();

			UpdateContract.RegisterUpdate(this);

			// Resetting the previous height prevents a false velocity spike from wherever the
			// object was before execution began.
			m_PrevHeight = transform.position.y;
			m_Loaded = false;
		}

		public override void StopExecuting ()
		{
			base.StopExecuting ();

			UpdateContract.DeregisterUpdate(this);
		}

		public void OnUpdate () {
			// Calculate vertical velocity
			float height = transform.position.y;
			// With m_ShakeVelocity 0.1, a drop of 0.01 units in a 0.05 s frame gives a velocity of
			// -0.2, which arms the shaker.
			float velocity = (height - m_PrevHeight) / Time.deltaTime;
			m_PrevHeight = height;

			// Load shaker
			if (velocity < -m_ShakeVelocity) {
				m_Loaded = true;
				return;
			}

			// Activate condiment shaker
			if(m_Loaded) {
				// Fires only while moving upward with transform.up pointing down. Disarming first
				// means one down-then-up cycle gives one shake.
				if (velocity > 0 && transform.up.y < 0) {
					m_Loaded = false;
					Shake();
				}
			}
		}

		void Shake() {
			m_ParticleSystem.Play();

			// A new sound is posted only after the previous one has finished or its handle is
			// gone, so rapid shakes do not overlap sounds.
			if (!m_Handle.IsPlaying() || !m_Handle.Exists()) {
				m_Handle = AudioEngine.PostEvent(1478487948, m_AudioObject);
			}

			RSSystem.Instance(this).Broadcast(OnShake, Entity);
		}
	}
}
