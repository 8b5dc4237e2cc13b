/*
 * Face controller. A state arbiter picks the winning facial key, and OnChange tears down the
 * previous expression (its routine, particles and mouth handle) before showing the new one from
 * the config's animation data. Spoken keys get eyes, a voice, particles and a routine that flips
 * mouth sprites; static keys get eyes, one random mouth with its sound, particles and, if allowed,
 * a blink loop. The Add methods wrap arbiter states in one-shot removal actions, some of them
 * timed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using Beaudio;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
	/// <summary>
	/// The human's face: the winning expression is shown with the eye and mouth sprites of its animation data,
	/// its sound in the human's voice and its head particles. Static expressions hold (and blink);
	/// spoken ones move the mouth for a few frames.
	/// </summary>
	public class HumanFaceController : HumanStateController<FacialAnimationKey>
	{
		private const float k_MouthFrameTime = 0.12f;

		private readonly HumanBody m_Body;
		private readonly HumanConfigurables m_Config;
		private readonly HumanGender m_Gender;
		private readonly HumanParticleSystem m_Particles;

		private Routine m_FaceRoutine;
		private readonly List<Action> m_ParticleHandles = new List<Action>();

		public HumanFaceController(HumanBody inBody, HumanConfigurables inConfig, HumanGender inGender, HumanParticleSystem inParticles, StaticFacialAnimationKey inStartingFace)
			: base(inBody, (FacialAnimationKey) inStartingFace)
		{
			m_Body = inBody;
			m_Config = inConfig;
			m_Gender = inGender;
			m_Particles = inParticles;

			if (m_Config != null && m_Config.voiceSettings != null && Array.Exists(m_Config.voiceSettings, (v) => v.gender == inGender))
				m_Body.mouth.SetGenderedVoice(inGender);

			Start();
		}

		/// <summary>
		/// The expression shown.
		/// </summary>
		public FacialAnimationKey currentExpression
		{
			get { return currentState; }
		}

		/// <summary>
		/// Seconds a spoken expression lasts.
		/// </summary>
		public float speechDuration
		{
			// Matches SpeakRoutine's frame count: 5 mouth frames give 5 × 0.12 = 0.6 s, and a zero
			// or negative count still gives one frame, 0.12 s.
			get { return Mathf.Max(1, m_Config.numberOfMouthAnimationsPerSpeech) * k_MouthFrameTime; }
		}

		#region Static expressions

		public void AddStaticAnimation(StaticFacialAnimationKey inKey, out Action outRemove, StateArbiter.Priority inPriority)
		{
			AddTemporaryState((FacialAnimationKey) inKey, out StateArbiter<FacialAnimationKey>.Handle handle, inPriority);
			outRemove = MakeRemoval(handle);
		}

		public void AddStaticAnimation(StaticFacialAnimationKey inKey, float inDuration, StateArbiter.Priority inPriority)
		{
			AddTemporaryState((FacialAnimationKey) inKey, inDuration, inPriority);
		}

		public void AddStaticAnimation(StaticFacialAnimationKey inKey, float inDuration, out Action outRemove, StateArbiter.Priority inPriority)
		{
			AddTemporaryState((FacialAnimationKey) inKey, out StateArbiter<FacialAnimationKey>.Handle handle, inPriority);
			outRemove = MakeRemoval(handle);
			// The timer calls the same guarded removal, so removing early through outRemove turns
			// the later timed call into a no-op.
			Routine.Start(m_Host, Routine.Delay(outRemove, inDuration));
		}

		public void AddIndefiniteStaticAnimation(StaticFacialAnimationKey inKey, StateArbiter.Priority inPriority)
		{
			AddIndefiniteState((FacialAnimationKey) inKey, inPriority);
		}

		#endregion // Static expressions

		#region Spoken expressions

		public void AddSpokenAnimation(SpokenFacialAnimationKey inKey)
		{
			AddRevokableSpokenAnimation(inKey, out Action _);
		}

		public void AddRevokableSpokenAnimation(SpokenFacialAnimationKey inKey, out Action outRemove)
		{
			// Spoken faces always use the config's speech priority and remove themselves after
			// speechDuration, which matches the length of the mouth animation.
			AddTemporaryState((FacialAnimationKey) inKey, out StateArbiter<FacialAnimationKey>.Handle handle, m_Config.priorities.speech);
			outRemove = MakeRemoval(handle);
			Routine.Start(m_Host, Routine.Delay(outRemove, speechDuration));
		}

		#endregion // Spoken expressions

		/// <summary>
		/// Wraps a handle in an action that removes it only once; later calls, such as a timer
		/// firing after a manual removal, do nothing.
		/// </summary>
		private Action MakeRemoval(StateArbiter<FacialAnimationKey>.Handle inHandle)
		{
			bool removed = false;
			return () =>
			{
				if (removed)
					return;
				removed = true;
				RemoveState(inHandle);
			};
		}

		#region Showing

		protected override void OnChange(FacialAnimationKey inKey)
		{
			// The previous expression's blink or speech routine, its particles and its mouth
			// handle go first, so nothing of it lingers under the new face.
			m_FaceRoutine.Stop();
			ReleaseParticles();
			m_Body.mouth.ClearHandle();

			// Keys are tested as spoken first, so a key defined in the spoken enum never reaches
			// the static branch. A key with no config data leaves the face cleared.
			if (Enum.IsDefined(typeof(SpokenFacialAnimationKey), (int) inKey))
			{
				SpokenFacialAnimationData data;
				if (TryFindSpoken((SpokenFacialAnimationKey) inKey, out data))
				{
					ShowEyes(data.eyeSprites);
					PlayVoice(data.voiceData);
					PlayParticles(data.particles);
					m_FaceRoutine.Replace(m_Host, SpeakRoutine(data));
				}
			}
			else if (Enum.IsDefined(typeof(StaticFacialAnimationKey), (int) inKey))
			{
				StaticFacialAnimationData data;
				if (TryFindStatic((StaticFacialAnimationKey) inKey, out data))
				{
					ShowEyes(data.eyeSprites);
					if (data.mouthConfigurations != null && data.mouthConfigurations.Length > 0)
					{
						// One mouth configuration is picked at random; Random.Range with int
						// bounds excludes the upper bound, so every index is valid.
						HumanAudibleMouthConfig mouth = data.mouthConfigurations[UnityEngine.Random.Range(0, data.mouthConfigurations.Length)];
						m_Body.mouth.SetSprite(mouth.mouthSprite);
						PlayVoice(mouth.audio);
					}
					PlayParticles(data.particles);

					// Only static faces that allow it blink, and the loop runs until the next
					// change stops it.
					if (data.allowBlinking)
						m_FaceRoutine.Replace(m_Host, BlinkRoutine());
				}
			}
		}

		private IEnumerator SpeakRoutine(SpokenFacialAnimationData inData)
		{
			// Example: 5 frames show 5 random mouth sprites, each held for 0.12 s; with no
			// sprites, the mouth keeps its last sprite for the same time.
			int frames = Mathf.Max(1, m_Config.numberOfMouthAnimationsPerSpeech);
			for (int i = 0; i < frames; i++)
			{
				if (inData.mouthSprites != null && inData.mouthSprites.Length > 0)
					m_Body.mouth.SetSprite(inData.mouthSprites[UnityEngine.Random.Range(0, inData.mouthSprites.Length)]);
				yield return k_MouthFrameTime;
			}
		}

		private IEnumerator BlinkRoutine()
		{
			HumanConfigurables.FloatRange blinks = m_Config.BlinkPerSecond;
			while (true)
			{
				// A rate is drawn each cycle: 0.4 blinks a second waits 2.5 s before closing and
				// reopening the eyes, and a rate of 0 or less waits 4 s.
				float perSecond = UnityEngine.Random.Range(blinks.min, blinks.max);
				yield return perSecond > 0 ? 1f / perSecond : 4f;
				yield return m_Body.eyes.Close();
				yield return m_Body.eyes.Open();
			}
		}

		private void ShowEyes(EyeSprite[] inSprites)
		{
			if (inSprites != null && inSprites.Length > 0)
				m_Body.eyes.SetSprite(inSprites[UnityEngine.Random.Range(0, inSprites.Length)]);
		}

		private void PlayVoice(HumanAudioData[] inAudio)
		{
			if (inAudio == null)
				return;

			// Only the first entry that matches the gender and has a real event plays; if none
			// matches, there is silence.
			foreach (HumanAudioData audio in inAudio)
			{
				if (audio.gender == m_Gender && audio.audioID != AudioEventID.Null)
				{
					m_Body.mouth.PlaySound(audio.audioID);
					return;
				}
			}
		}

		private void PlayParticles(HeadParticleKey[] inParticles)
		{
			if (inParticles == null || m_Particles == null)
				return;

			foreach (HeadParticleKey key in inParticles)
			{
				if (!m_Particles.state.TryGetValue(key, out StateArbiter<HumanParticleSystem.ParticleState> particleState))
					continue;

				// Each Playing state added here gets a removal action, kept until ReleaseParticles
				// runs on the next change.
				particleState.AddTemporaryState(HumanParticleSystem.ParticleState.Playing, out StateArbiter<HumanParticleSystem.ParticleState>.Handle handle, StateArbiter.Priority.Neutral);
				m_ParticleHandles.Add(() => particleState.RemoveState(handle));
			}
		}

		private void ReleaseParticles()
		{
			foreach (Action release in m_ParticleHandles)
				release();
			m_ParticleHandles.Clear();
		}

		/// <summary>
		/// A linear search in which the first entry with the key wins; a missing key yields default
		/// data and false, so OnChange shows nothing.
		/// </summary>
		private bool TryFindStatic(StaticFacialAnimationKey inKey, out StaticFacialAnimationData outData)
		{
			if (m_Config.unvoicedFacialAnimations != null)
			{
				foreach (StaticFacialAnimationData data in m_Config.unvoicedFacialAnimations)
				{
					if (data.key == inKey)
					{
						outData = data;
						return true;
					}
				}
			}

			outData = default(StaticFacialAnimationData);
			return false;
		}

		private bool TryFindSpoken(SpokenFacialAnimationKey inKey, out SpokenFacialAnimationData outData)
		{
			if (m_Config.voicedFacialAnimations != null)
			{
				foreach (SpokenFacialAnimationData data in m_Config.voicedFacialAnimations)
				{
					if (data.key == inKey)
					{
						outData = data;
						return true;
					}
				}
			}

			outData = default(SpokenFacialAnimationData);
			return false;
		}

		#endregion // Showing
	}
}
