/*
 * Keeps one float mood value. Changes come through handler, either as a fixed delta per discrete
 * action or as a multiplier times an amount per scalar action. After every change, and on each
 * drift tick, Refresh picks a resting face and fires any reaction whose limit the mood has fallen
 * below, one firing per grace period. Pause, sleep and HardReset gate that flow, and drift only
 * starts once Resume runs on an active host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;
using Mood = Lorbetor.Humans.HumanTypes.Mood;

namespace Lorbetor.Humans
{
	/// <summary>
	/// The human's mood: a value that actions lower or raise, that drifts back to zero,
	/// that shows as a resting face, and that sets off reactions (sweat, say stop, wake up ...) when it falls
	/// below their limits.
	/// </summary>
	public class HumanMoodController
	{
		/// <summary>
		/// What changes the mood.
		/// </summary>
		public sealed class Handler
		{
			/// <summary>
			/// Bound to this controller's private methods in the constructor, so callers can change
			/// the mood through handler without any other access.
			/// </summary>
			public Action<Mood.DiscreteAction> discreteAction;
			public Action<Mood.ScalarAction, float> scalarAction;
			public Action<float> setMood;
		}

		private readonly HumanConfigurables m_Config;
		private readonly MonoBehaviour m_Host;
		private readonly Action<Mood.Reaction> m_OnReaction;
		private readonly Action<StaticFacialAnimationKey> m_SetRestingMood;
		private readonly Action m_RemoveRestingMood;

		/// <summary>
		/// For each reaction, the Time.time before which it may not fire again.
		/// </summary>
		private readonly Dictionary<Mood.Reaction, float> m_GraceUntil = new Dictionary<Mood.Reaction, float>();
		private float m_Mood;
		/// <summary>
		/// While set, actions and drift are ignored and no reaction fires. setMood still applies
		/// and still updates the face.
		/// </summary>
		private bool m_Paused;
		private bool m_Sleeping;
		private bool m_HasRestingMood;
		private StaticFacialAnimationKey m_RestingMood;
		private Routine m_TickRoutine;

		public HumanMoodController(HumanConfigurables inConfig, MonoBehaviour inHost, Action<Mood.Reaction> inOnReaction, Action<StaticFacialAnimationKey> inSetRestingMood, Action inRemoveRestingMood)
		{
			m_Config = inConfig;
			m_Host = inHost;
			m_OnReaction = inOnReaction;
			m_SetRestingMood = inSetRestingMood;
			m_RemoveRestingMood = inRemoveRestingMood;

			handler = new Handler()
			{
				discreteAction = OnDiscreteAction,
				scalarAction = OnScalarAction,
				setMood = SetMood
			};
		}

		public Handler handler { get; private set; }

		/// <summary>
		/// The mood: zero is content, below zero is upset.
		/// </summary>
		public float mood
		{
			get { return m_Mood; }
		}

		private HumanMoodConfigurable settings
		{
			get { return m_Config != null ? m_Config.moodConfigurable : null; }
		}

		#region Actions

		private void OnDiscreteAction(Mood.DiscreteAction inAction)
		{
			if (m_Paused || settings == null || settings.discreteActionData == null)
				return;

			// Actions missing from the configured data are ignored.
			if (settings.discreteActionData.TryGetValue(inAction, out float delta))
				ChangeMood(delta);
		}

		private void OnScalarAction(Mood.ScalarAction inAction, float inAmount)
		{
			if (m_Paused || settings == null || settings.scalarActionData == null)
				return;

			if (settings.scalarActionData.TryGetValue(inAction, out float multiplier))
				ChangeMood(multiplier * inAmount);
		}

		private void SetMood(float inMood)
		{
			m_Mood = inMood;
			Refresh();
		}

		private void ChangeMood(float inDelta)
		{
			m_Mood += inDelta;
			Refresh();
		}

		#endregion // Actions

		#region States

		/// <summary>
		/// Stops the mood from changing and reacting (while knocked out).
		/// </summary>
		public void Pause()
		{
			m_Paused = true;
			m_TickRoutine.Stop();
		}

		/// <summary>
		/// Lets the mood change and react again.
		/// </summary>
		public void Resume()
		{
			m_Paused = false;
			if (m_Host != null && m_Host.isActiveAndEnabled)
				m_TickRoutine.Replace(m_Host, TickRoutine());
			// Refreshing at once lets reactions that became due while paused fire now.
			Refresh();
		}

		/// <summary>
		/// While asleep, the only reaction is to wake up.
		/// </summary>
		public void EnterSleepState()
		{
			m_Sleeping = true;
		}

		public void ExitSleepState()
		{
			m_Sleeping = false;
		}

		/// <summary>
		/// Back to content, with no resting face and no reaction pending.
		/// </summary>
		public void HardReset()
		{
			// Ticking stays stopped until the next Resume.
			m_TickRoutine.Stop();
			m_Mood = 0;
			m_Paused = false;
			m_Sleeping = false;
			m_GraceUntil.Clear();
			if (m_HasRestingMood)
			{
				m_HasRestingMood = false;
				// The face is cleared only if one was set; the next Refresh shows a resting face
				// again.
				m_RemoveRestingMood?.Invoke();
			}
		}

		/// <summary>
		/// How much the human's upset is worth as a penalty.
		/// </summary>
		public float GetPenaltyAmount()
		{
			if (settings == null)
				return 0;

			var penalty = settings.penaltyData;
			if (m_Mood >= penalty.startingValue)
				return 0;

			// With startingValue −3, a mood of −5 and a factor of 10, the penalty is 2 × 10 = 20.
			return (penalty.startingValue - m_Mood) * penalty.moodValueToPenaltyValue;
		}

		#endregion // States

		#region Ticking

		private IEnumerator TickRoutine()
		{
			// Read once when the routine starts; a zero, negative or missing value falls back to
			// 0.25 seconds.
			float interval = settings != null && settings.decayTickInterval > 0 ? settings.decayTickInterval : 0.25f;
			while (true)
			{
				yield return interval;

				if (m_Paused || settings == null)
					continue;

				// drift back to content
				float step = settings.moodElasticity * interval;
				// MoveTowards never overshoots: from −1.2 with a step of 0.5, the mood goes to
				// −0.7, then −0.2, then 0, and stays there.
				m_Mood = Mathf.MoveTowards(m_Mood, 0, step);
				Refresh();
			}
		}

		private void Refresh()
		{
			if (settings == null)
				return;

			UpdateRestingMood();
			if (!m_Paused)
				CheckReactions();
		}

		private void UpdateRestingMood()
		{
			StaticFacialAnimationKey animation = settings.lowestMoodAnimation;
			float bestBound = float.NegativeInfinity;
			bool found = false;

			if (settings.facialAnimationZones != null)
			{
				foreach (var zone in settings.facialAnimationZones)
				{
					// Picks the highest bound the mood has reached; on equal bounds the later zone
					// wins. With zones at 0 and −5, a mood of −2 gets the −5 zone's face.
					if (m_Mood >= zone.lowerBound && zone.lowerBound >= bestBound)
					{
						bestBound = zone.lowerBound;
						animation = zone.animation;
						found = true;
					}
				}
			}

			if (!found)
				animation = settings.lowestMoodAnimation;

			// The setter runs on the first call after a reset and whenever the chosen face
			// changes, not on every refresh.
			if (!m_HasRestingMood || animation != m_RestingMood)
			{
				m_HasRestingMood = true;
				m_RestingMood = animation;
				m_SetRestingMood?.Invoke(animation);
			}
		}

		private void CheckReactions()
		{
			if (settings.reactionData == null)
				return;

			float now = Time.time;
			foreach (var pair in settings.reactionData)
			{
				Mood.Reaction reaction = pair.Key;
				// While asleep only WakeUp is checked; while awake WakeUp is skipped.
				if (m_Sleeping != (reaction == Mood.Reaction.WakeUp))
					continue;
				if (m_Mood >= pair.Value.upperLimit)
					continue;
				if (m_GraceUntil.TryGetValue(reaction, out float until) && now < until)
					continue;

				// Grace is counted from this firing. Refresh runs on every tick, so a mood that
				// stays low repeats the reaction about every graceTime seconds; a graceTime of 0
				// fires on each refresh.
				m_GraceUntil[reaction] = now + pair.Value.graceTime;
				m_OnReaction?.Invoke(reaction);
			}
		}

		#endregion // Ticking
	}
}
