/*
 * Tracks penalties for the current challenge. Each invoke adds its magnitude to a per-id total and
 * to a shared meter. It then broadcasts the trigger, the meter as a fraction of the limit, and,
 * once, the crossing of that limit. The limit comes from the scene parameter's gameplay settings,
 * and leaving live mode resets all totals. Penalties come from the global asset plus
 * scene-specific ones gathered during cooking or preloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algebraic;
using BeauCast;
using Cooking;
using Lorbetor.Scripting;
using UnityEngine;

namespace Lorbetor.Penalty
{
	public class PenaltyManager : MonoBehaviour, IPenaltyManager, ICookable, IPreloader
	{
		#region Nested type: Message

		public static class Message
		{
			public static readonly MsgType<Action<IPenaltyManager>> UseManager
				= MsgType.Declare<Action<IPenaltyManager>>("PenaltyManager.GetManager").Immediate();

			public static readonly MsgType<float> OnPenaltyMeterChanged
				= MsgType.Declare<float>("PenaltyManager.OnPenaltyMeterChanged");

			public static readonly MsgType PenaltyLimitReached
				= MsgType.Declare("PenaltyManager.PenaltyLimitReached").Immediate();

			public static readonly MsgType<Guid> OnPenaltyTrigger
				= MsgType.Declare<Guid>("PenaltyManager.OnPenaltyTrigger").Immediate();
		}

		#endregion

		[SerializeField] SceneSpecificPenalty[] m_SceneSpecificPenalties;
		[SerializeField] GlobalPenaltyList      m_GlobalPenaltyList;

		Dictionary<Guid, float> m_PenaltyValues = new Dictionary<Guid, float>();
		float                   m_PenaltyMeterValue;
		/// <summary>
		/// Stays infinite until a scene parameter arrives, so the meter cannot reach the limit and
		/// its fraction stays 0.
		/// </summary>
		float                   m_PenaltyLimit = float.PositiveInfinity;
		Messenger               m_Messenger;
		[SerializeField, ReadOnly] bool      m_IsCooked = false;

		public IEnumerable<PenaltyData> GetAllPenalties()
		{
			// Global entries come first, then scene-specific ones; PenaltyListUI pairs its items
			// with this order.
			return m_GlobalPenaltyList.data.Select(a => a.data)
				.Concat(m_SceneSpecificPenalties.Select(a => a.data));
		}

		/// <summary>
		/// A meter of 3 against a limit of 6 gives 0.5; the fraction can pass 1 because the meter
		/// keeps growing past the limit.
		/// </summary>
		public float penaltyMeterNormalValue => m_PenaltyMeterValue / m_PenaltyLimit;
		private void Awake()
		{
			m_Messenger = Messenger.Require(this)
				.Register<Action<IPenaltyManager>>(Message.UseManager, f => f((IPenaltyManager) this))
				.Register<Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.SceneParameter, a =>
				{
					a.Match(
						challenge => m_PenaltyLimit = challenge.challenge.gameplaySettings.PenaltyCounterLimit,
						sandbox => m_PenaltyLimit   = sandbox.challengeMetadata.gameplaySettings.PenaltyCounterLimit
					);
				})
				.Register<bool>(Playspace.Message.LiveModeChanged, liveMode =>
				{
					if (!liveMode)
					{
						// Resetting the meter lets the limit message fire again on the next
						// crossing.
						m_PenaltyMeterValue = 0f;
						m_PenaltyValues.Clear();

						m_Messenger.Broadcast(Message.OnPenaltyMeterChanged, 0.0f);
					}
				}).Register(DestructibleObject.Message.RobotDestroyObject, _ => InvokePenalty(GlobalPenalty.PropertyDamage, 1f));
		}

		#region IPenaltyManager Impl

		public void InvokePenalty(Guid inPenaltyId, float inMagnitude)
		{
			if (m_PenaltyValues.TryGetValue(inPenaltyId, out var currentMagnitude))
			{
				// Magnitudes accumulate per id, so a penalty stays active while the sum of its
				// triggers is above zero.
				m_PenaltyValues[inPenaltyId] = currentMagnitude + inMagnitude;
			}
			else
			{
				m_PenaltyValues[inPenaltyId] = inMagnitude;
			}

			m_Messenger.Broadcast(Message.OnPenaltyTrigger, inPenaltyId);
			AddToMeter(inMagnitude);
		}

		public void InvokePenalty(GlobalPenalty inPenalty, float inMagnitude)
		{
			// First throws if the list has no entry for this key.
			GlobalPenaltyList.GlobalPenaltyData data =
				m_GlobalPenaltyList.data.First(a => a.key == inPenalty);

			// The id getter creates a Guid when none is serialized, so default here means a stored
			// id failed to parse.
			if (data.data.id != default(Guid))
				InvokePenalty(data.data.id, inMagnitude);
			else
			{
				Debug.LogWarning($"[{GetType()}] Global penalty {inPenalty} not defined in {m_GlobalPenaltyList}.");
			}
		}


		private void AddToMeter(float inDelta)
		{
			float previous      = m_PenaltyMeterValue;
			m_PenaltyMeterValue += inDelta;
			// A zero delta still records the trigger but sends no meter update.
			if (inDelta != 0f)
			{
				m_Messenger.Broadcast(Message.OnPenaltyMeterChanged, penaltyMeterNormalValue);
			}

			// Fires only on the crossing: with a limit of 5, a meter of 4.5 plus 1 broadcasts, but
			// a further penalty from 5.5 does not.
			if (m_PenaltyMeterValue >= m_PenaltyLimit && previous < m_PenaltyLimit)
			{
				m_Messenger.Broadcast(Message.PenaltyLimitReached);
			}
		}

		public bool PenaltyIsActive(Guid inPenaltyId)
		{
			if (m_PenaltyValues.TryGetValue(inPenaltyId, out var penalty) && penalty > 0.0f)
			{
				return true;
			}

			return false;
		}

		#endregion

		public int preloadPriority => 1;

		public CookFlags CookOptions(int inLayer)
		{
			return 0;
		}

		public int CookLayerMask()
		{
			return 1;
		}

		public bool IsCooked(int inLayer)
		{
			return m_IsCooked;
		}

		public void Cook(int inLayer)
		{
			m_SceneSpecificPenalties = FindObjectsOfType<SceneSpecificPenalty>();
		}
		
		public BeauRoutine.Future<bool> Preload(UnityEngine.MonoBehaviour inHost)
		{
			var rv = new BeauRoutine.Future<bool>();
			//was cooked, so don't need to do anything.
			if (!m_IsCooked)
			{
				// Collects, inside a routine, every RuleScript entity that carries a
				// SceneSpecificPenalty component, and completes the future when done.
				BeauRoutine.Routine.StartCall(() =>
				{
					m_SceneSpecificPenalties = OptionUtil
						.FilterMap(RSSystem.Instance(this).Entities.Lookup.AllEntities(),
							a => a.GetRSComponent<SceneSpecificPenalty>().FromNullable())
						.ToArray();

					rv.Complete(true);
				});
			}
			else
			{
				rv.Complete(true);
			}

			return rv;
		}
	}
}
