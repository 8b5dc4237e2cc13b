/*
 * Decides where a human looks. Requests, given as stare keys, transforms or ready GazeTargets,
 * become states in a StateArbiter that keeps the winning GazeTarget: a transform plus the farthest
 * distance at which it counts. Stare keys are turned into transforms once, when they are added.
 * Timed states are tracked with their timers so ClearAnimations can cancel them, and a single
 * indefinite slot is managed separately; HardReset and Awaken put the arbiter back on the starting
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Humans.HumanTypes;
using Stare = Lorbetor.Humans.HumanTypes.StareKey;

namespace Lorbetor.Humans
{
	public class HumanGazeController
	{
		#region Fields
		[Serializable]
		public struct GazeTarget
		{
			#region Fields
			public Transform target;
			/// <summary>
			/// InRange is true only while the head is closer than this; PositiveInfinity accepts
			/// any distance.
			/// </summary>
			public float maxDistance;
        #endregion
        #region Methods
        public override string ToString()
			{
				return string.Format("{0} @ {1}", target, maxDistance);
			}
        #endregion
		}
        #endregion

        private HumanConfigurables m_Config;
		private Transform m_LeftHand;
		private Transform m_RightHand;
        private Transform m_DefaultTransform;

        private StateArbiter<GazeTarget> m_State;
        public GazeTarget currentTarget
		{
			get
			{
				GazeTarget target;
				if(!m_State.currentState.TryGetValue(out target))
				{
					// With no winning state, this is a default target: a null transform and
					// distance 0.
					return default;
				}
				return target;
			}
		}
        public IEnumerable<(StateArbiter<GazeTarget>.Key, GazeTarget)> states => m_State.states;
		
		/// <summary>
		/// Handles of timed states, kept so ClearAnimations can remove them before their timers
		/// fire.
		/// </summary>
		private List<StateArbiter<GazeTarget>.Handle> m_StateRemovalCallback = new List<StateArbiter<GazeTarget>.Handle>();
		#region Search Config
        public bool ignoreRobot { get;private set;}
        #endregion

        /// <summary>
        /// The priority held by the indefinite slot; it goes back to Lowest after ClearAnimations.
        /// </summary>
        private StateArbiter.Priority m_IndefinitePriority = StateArbiter.Priority.Lowest;
		private StateArbiter<GazeTarget>.Handle m_IndefiniteHandle;
		private List<Routine> m_ActiveRoutines = new List<Routine>();

		private MonoBehaviour m_Host;

        private GazeTarget m_StartingTarget;
        private Stare m_InitialStareKey;
        public HumanGazeController(HumanConfigurables inConfig, Transform inLeftHand, Transform inRightHand, Stare inInitialStareKey,  Transform inInitialTarget, float inMaxDistance, MonoBehaviour inHost)
		{
			m_Config = inConfig;
			m_LeftHand = inLeftHand;
			m_RightHand = inRightHand;
			m_Host = inHost;
            m_DefaultTransform = inInitialTarget;
            m_InitialStareKey = inInitialStareKey;
            // Resolved at construction; a key whose transform does not exist yet resolves to null
            // until Awaken resolves it again.
            m_StartingTarget = GetTarget(m_InitialStareKey, inMaxDistance);
            m_State = new StateArbiter<GazeTarget>(OnChange, m_StartingTarget, StateArbiter.Priority.Lowest);
		}

        /// <summary>
        /// The arbiter needs a change callback, but gaze does nothing on change; the winner is read
        /// through currentTarget.
        /// </summary>
        private void OnChange(GazeTarget a)
		{
        }
        /// <summary>
        /// Affects only later resolutions of StareKey.Robot; targets already added keep their
        /// transform.
        /// </summary>
        public void SetIgnoreRobot(bool inIgnoreRobot)
		{
			ignoreRobot = inIgnoreRobot;
		}
		private GazeTarget GetTarget(StareKey inKey, float distance)
		{
			return new GazeTarget()
			{
				target = GetTransform(inKey),
				maxDistance = distance
            };
		}
		private Transform GetTransform(StareKey inKey)
		{
			switch (inKey)
			{
                case StareKey.Robot:
                    { 
                            // There is no robot target when robots are ignored or no unfrozen
                            // robot exists; otherwise the target is the first unfrozen robot's
                            // biggest rigidbody, or null if it has none.
                            if (ignoreRobot || BeauUtil.Singleton<RobotManager>.I.unfrozenRobots.Count == 0)
                            {
                                return null;
								}
							else
							{
							
                            return BeauUtil.Singleton<RobotManager>.I.unfrozenRobots[0].FindBiggestRigidbody()?.transform;
							}
                    
                    }
				case StareKey.LHand:
					return m_LeftHand;
				case StareKey.RHand:
					return m_RightHand;
				case StareKey.Default:
					return m_DefaultTransform;
				// Keys not listed resolve to a null transform.
				default:
                    return null;
			}
		}
		
		#region Add? Replace? Difference?
		#region Temporary States
		#region State Keys with Max Distance
		public void AddTemporaryState(Stare inKey, float inMaxDistance, float inDuration, StateArbiter.Priority inPriority)
		{
			AddTemporaryState(GetTarget(inKey, inMaxDistance), inDuration, inPriority);
		}
		public void AddTemporaryState(Transform inTarget, float inMaxDistance, float inDuration, StateArbiter.Priority inPriority)
		{
			AddTemporaryState(new GazeTarget()
			{
				target = inTarget,
				maxDistance = inMaxDistance
            }, inDuration, inPriority);
		}
		/// <summary>
		/// The handle and timer are recorded so ClearAnimations can stop the timer and remove the
		/// state early.
		/// </summary>
		public void AddTemporaryState(GazeTarget inTarget, float inDuration, StateArbiter.Priority inPriority)
		{
			StateArbiter<GazeTarget>.Handle handle;
			m_State.AddTemporaryState(inTarget, out handle, inPriority);
			Routine removalRoutine = Routine.Start(m_Host, Routine.Delay(() =>
			{
				m_State.RemoveState(handle);
			}, inDuration));
			m_StateRemovalCallback.Add(handle);
			m_ActiveRoutines.Add(removalRoutine);
		}
		public void AddTemporaryState(Stare inKey, float inMaxDistance, out StateArbiter<GazeTarget>.Handle handle, StateArbiter.Priority inPriority)
		{
			AddTemporaryState(GetTarget(inKey, inMaxDistance), out handle, inPriority);
		}
		public void AddTemporaryState(Transform inTarget, float inMaxDistance, out StateArbiter<GazeTarget>.Handle handle, StateArbiter.Priority inPriority)
		{
			AddTemporaryState(new GazeTarget()
			{
				target = inTarget,
				maxDistance = inMaxDistance
            }, out handle, inPriority);
		}
		#endregion
		#region State Keys w/o Max Distance
		public void AddTemporaryState(Stare inStareKey, out StateArbiter<GazeTarget>.Handle handle, StateArbiter.Priority inPriority)
		{
			AddTemporaryState(GetTarget(inStareKey, float.PositiveInfinity), out handle, inPriority);
		}
		/// <summary>
		/// Handles returned through out are not tracked here, so ClearAnimations leaves them, and
		/// the caller removes them with RemoveState.
		/// </summary>
		public void AddTemporaryState(GazeTarget inTarget, out StateArbiter<GazeTarget>.Handle handle, StateArbiter.Priority inPriority)
		{
			m_State.AddTemporaryState(inTarget, out handle, inPriority);
        }
        #endregion
        #endregion
        #region Replace States
        #region StateKeys
        #region With Max Distance
		/// <summary>
		/// Wraps the priority in a QuickOption and forwards to the general overload.
		/// </summary>
		internal void ReplaceState(StareKey robot, float infinity, StateArbiter<GazeTarget>.Handle gazeHandle, StateArbiter.Priority priority)
		{
			ReplaceState(robot, infinity, gazeHandle, new Algebraic.QuickOption<StateArbiter.Priority>(priority));
		}

        public void ReplaceState(StareKey inKey, float inMaxDistance, StateArbiter<GazeTarget>.Handle inHandle, Algebraic.QuickOption<StateArbiter.Priority> inNewPriority)
		{
			ReplaceState(GetTarget(inKey, inMaxDistance), inHandle, inNewPriority);
		}
        #endregion
        #endregion
        #region Transforms
        #region With Max Distance
        public void ReplaceState(Transform inTarget, float inMaxDistance, StateArbiter<GazeTarget>.Handle inHandle, Algebraic.QuickOption<StateArbiter.Priority> inNewPriority)
		{
			ReplaceState(new GazeTarget()
			{
				target = inTarget,
				maxDistance = inMaxDistance
            }, inHandle, inNewPriority);
		}
		#endregion
		#region Without
		public void ReplaceState(GazeTarget inTarget, StateArbiter<GazeTarget>.Handle inHandle, Algebraic.QuickOption<StateArbiter.Priority> inNewPriority)
		{
			// Passes the optional new priority straight to the arbiter, together with the new
			// target.
			m_State.ReplaceState(inTarget, inHandle, inNewPriority);
		}
		#endregion
        #endregion
        #endregion
        #region Indefinite States
        #region StateKeys 
		#region With Max Distance
		public void AddIndefiniteState(StareKey inKey, float inMaxDistance, StateArbiter.Priority inPriority)
		{
			AddIndefiniteState(GetTarget(inKey, inMaxDistance), inPriority);
		}
		#endregion	
		#endregion
		#region Transforms
		#region With Max Distance
		public void AddIndefiniteState(Transform inTarget,  float inMaxDistance, StateArbiter.Priority inPriority)
		{
			AddIndefiniteState(new GazeTarget()
			{
				target = inTarget,
				maxDistance = inMaxDistance
            }, inPriority);
		}
		#endregion
		#region Without
		public void AddIndefiniteState(GazeTarget inTarget, StateArbiter.Priority inPriority)
		{
			// The request is taken only when the held priority compares greater than or equal to
			// the new one. It then revokes the previous indefinite state, so at most one exists at
			// a time.
			if (m_IndefinitePriority >= inPriority)
			{
				m_IndefinitePriority = inPriority;
				m_IndefiniteHandle?.Revoke(m_State);
				m_State.AddTemporaryState(inTarget, out m_IndefiniteHandle, inPriority);
			}
			
		}
        #endregion
        #endregion
        #endregion
        #endregion
        #region Un-Add
        public void RemoveState(StateArbiter<GazeTarget>.Handle inHandle)
		{
			m_State.RemoveState(inHandle);
		}
		public void ClearAnimations()
		{
			// Stops pending timers before removing their states, then drops the indefinite state
			// and resets its priority, so the next indefinite request is compared afresh.
			m_ActiveRoutines.ForEach(a => a.Stop());
			m_StateRemovalCallback.ForEach(m_State.RemoveState);
			m_IndefiniteHandle?.Revoke(m_State);
			m_IndefiniteHandle = null;
			m_IndefinitePriority = StateArbiter.Priority.Lowest;
			m_ActiveRoutines.Clear();
			m_StateRemovalCallback.Clear();
		}
        #endregion
        public void HardReset()
		{
			ClearAnimations();
			// Returns to the starting target as last resolved, at Lowest priority, after
			// everything tracked has been cleared.
			m_State.Reset(m_StartingTarget, StateArbiter.Priority.Lowest);
		}
		public void Awaken()
		{
			// Re-resolves the initial key but keeps the starting maxDistance; for example, a Robot
			// key that was null at construction now finds a robot.
			m_StartingTarget = GetTarget(m_InitialStareKey, m_StartingTarget.maxDistance);
			m_State.Reset(m_StartingTarget, StateArbiter.Priority.Lowest);
		}
		#region Range Check
		public bool InRange(Transform inHead)
		{
			// Example: a head 3 m from the target with maxDistance 5 is in range, but at exactly 5
			// m it is not.
			return Vector3.Distance(inHead.position, currentTarget.target.position) < currentTarget.maxDistance;
		}
        #endregion
    }
}
