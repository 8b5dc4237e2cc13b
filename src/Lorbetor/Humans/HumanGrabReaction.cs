/*
 * Plays the human's reaction to being picked up: on the first of any overlapping grabs it pushes
 * temporary states to the arms, face, feet, head particles, speech bubble and gaze, and keeps the
 * handles they return. While the human stays held, a routine pings the mood once a second. When
 * the last grab ends, Reset spends those handles and stops the ping. OnGrab and OnRelease must be
 * called in matched pairs for the count to return to zero.
 */
using Lorbetor.Humans;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using Mood = Lorbetor.Humans.HumanTypes.Mood;

namespace Lorbetor.Humans
{
    public class HumanGrabReaction
	{
		/// <summary>
		/// One set of undo tokens for the reactions a first grab starts. Reset spends each one
		/// exactly once: the arbiter handles are removed from their arbiters, and the two Action
		/// fields are invoked to undo the face animation and the speech suppression.
		/// </summary>
		private struct StateHandles
		{
			public StateArbiter<ArmAnimationKey>.Handle armHandle;
			public StateArbiter<FootWeight>.Handle feetHandle;
			public System.Action faceHandle;
			public StateArbiter<HumanParticleSystem.ParticleState>.Handle particleHandle;
			public System.Action speechBubbleHandle;
            public StateArbiter<HumanGazeController.GazeTarget>.Handle gazeHandle;
        }
		public bool isGrabbed => m_GrabCount > 0;
		/// <summary>
		/// Counts overlapping grabs. Reactions start when it goes from 0 to 1 and end when it
		/// returns to 0, so with two hands holding, letting go with one (2 → 1) keeps the reactions
		/// running.
		/// </summary>
		private int m_GrabCount;
		/// <summary>
		/// Holds the handle sets added on a first grab until Reset spends and clears them.
		/// </summary>
		private List<StateHandles> m_OnRelease;
		private HumanFaceController m_FaceController;
		private HumanArmsController m_ArmController;
		private StateArbiter<FootWeight> m_FeetHeavyState;
		private HumanParticleSystem m_ParticleSystem;
		private HumanMoodController m_MoodController;
		private HumanSpeechBubble m_SpeechBubble;
		private HumanGazeController m_GazeController;
		private HumanConfigurables m_Config;
		private Routine m_MoodPingRoutine;

		public HumanGrabReaction(HumanControllers humanControllers, HumanIOBehaviours humanIOBehaviours, StateArbiter<FootWeight> feetState, HumanConfigurables inConfig)
		{
			m_FaceController = humanControllers.faceController;
			m_ArmController = humanControllers.armsController;
			m_FeetHeavyState = feetState;
			m_ParticleSystem = humanIOBehaviours.particleSystem;
			m_MoodController = humanControllers.moodController;
			m_SpeechBubble = humanIOBehaviours.speechBubble;
			m_GazeController = humanControllers.gazeController;
			m_Config = inConfig;
			m_GrabCount = 0;
			m_OnRelease = new List<StateHandles>();
		}
		public void OnGrab()
		{
			m_GrabCount += 1;
			if (m_GrabCount == 1)
			{
				m_ArmController.AddTemporaryState(ArmAnimationKey.Scared, out StateArbiter<ArmAnimationKey>.Handle armHandle, m_Config.priorities.grabReactArms);
                m_FaceController.AddStaticAnimation(StaticFacialAnimationKey.RandomAwkward, out System.Action faceHandle, m_Config.priorities.grabReactFace);
                m_FeetHeavyState.AddTemporaryState(FootWeight.Light, out StateArbiter<FootWeight>.Handle feetHandle, StateArbiter.Priority.High);
				m_ParticleSystem.state[HeadParticleKey.Surprise].AddTemporaryState(HumanParticleSystem.ParticleState.Playing, out StateArbiter<HumanParticleSystem.ParticleState>.Handle particleHandle, StateArbiter.Priority.Neutral);
				m_SpeechBubble.SuppressSpeech(out System.Action speechBubbleHandle, StateArbiter.Priority.High);
				m_GazeController.AddTemporaryState(HumanTypes.StareKey.Robot, out StateArbiter<HumanGazeController.GazeTarget>.Handle gazeHandle, StateArbiter.Priority.High);
				m_OnRelease.Add(new StateHandles()
				{
					armHandle = armHandle,
					faceHandle = faceHandle,
					feetHandle = feetHandle,
					particleHandle = particleHandle,
					speechBubbleHandle = speechBubbleHandle,
					gazeHandle = gazeHandle
				});
				// Restarts the once-a-second GrabHold ping. Replace drops any ping still running,
				// so only one ever ticks.
				m_MoodPingRoutine.Replace(MoodPing());
			}
			// Runs on every grab, not only the first, so each extra hand that grabs applies the
			// Grab mood delta again.
			AffectMood();
		}
		private void AffectMood()
		{
			m_MoodController.handler.discreteAction(Mood.DiscreteAction.Grab);
		}
		public void OnRelease()
		{
			m_GrabCount -= 1;
			if (m_GrabCount == 0)
			{
				Reset();
			}
		}
		/// <summary>
		/// Can also be called directly. It zeroes the count whatever its value, undoes every stored
		/// reaction and stops the ping, so a later OnGrab starts from scratch.
		/// </summary>
		public void Reset()
		{
			m_GrabCount = 0;
			m_OnRelease.ForEach(handles =>
			{
				handles.faceHandle();
				m_ParticleSystem.state[HeadParticleKey.Surprise].RemoveState(handles.particleHandle);
				m_FeetHeavyState.RemoveState(handles.feetHandle);
				m_ArmController.RemoveState(handles.armHandle);
				handles.speechBubbleHandle();
				m_GazeController.RemoveState(handles.gazeHandle);
            });
			m_OnRelease.Clear();
			m_MoodPingRoutine.Stop();
		}
		private IEnumerator MoodPing()
		{
			// The wait and the GrabHold amount share this value, so the mood changes by the
			// GrabHold multiplier once per held second; a 1.5 s hold gets one ping.
			const float deltaTime = 1f;
			while (true)
			{
				yield return Routine.WaitSeconds(deltaTime);
				m_MoodController.handler.scalarAction(Mood.ScalarAction.GrabHold, deltaTime);
			}
		}
	}
}
