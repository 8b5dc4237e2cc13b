/*
 * Plays at most one of several labelled coroutines at a time and lets a StateArbiter pick which
 * registered id is current. Each id maps to an AnimationData holding its label, its arbiter handle
 * if it is removable, and either its unstarted enumerator or the Routine started from it. When the
 * arbiter reports a new current id, the running routine is paused, the new one is started on
 * m_Host or resumed where it stopped, and the owner gets the label through m_OnChange. Timed
 * animations are removed when they finish or when their quit action is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Algebraic;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor.Util
{
	/// <summary>
	/// Stack to keep track of Animations. This stack keeps track of which animator is overriding another,
	/// and will set the animators time to where the animated had last been.
	/// </summary>
	public class AnimationStack<AnimationLabel>
	{

		#region Fields

		/// <summary>
		/// The routine currently allowed to run; it is none when the arbiter has no state.
		/// </summary>
		private Option<Routine>						m_CurrentRoutine	= Option<Routine>.None;
		private Dictionary<Int32, AnimationData>	m_AnimationData		= new Dictionary<int, AnimationData>();
		/// <summary>
		/// The next id to hand out; Reset sets it back to zero, so ids are reused afterwards.
		/// </summary>
		private	Int32								m_IdCounter;
		private StateArbiter<int>					m_Arbiter;
		/// <summary>
		/// While this is set, routines that become current are started or kept paused.
		/// </summary>
		private bool								m_IsPaused;

		private	MonoBehaviour						m_Host;

		private Action<QuickOption<AnimationLabel>>	m_OnChange;

		#endregion // Fields

		#region Accessors

		public IEnumerable<Tuple<StateArbiter<int>.Key, AnimationLabel>>	states
		{
            get
            {
				// Ids without data, such as removed animations, are left out.
				return 
					from s in m_Arbiter.states
					where m_AnimationData.ContainsKey(s.Item2)
					select Tuple.Create(s.Item1, m_AnimationData[s.Item2].label);
            }
		}

		public Option<AnimationLabel>	currentLabel
		{
            get
            {
				int	curState;
				if (!m_Arbiter.currentState.TryGetValue(out curState))
				{
					return (Option<AnimationLabel>)OptionUtil.None;
				}

				return Option<AnimationLabel>.Some(m_AnimationData[curState].label);
            }
		}

		#endregion // Accessors

		#region Init

		public AnimationStack(Action<QuickOption<AnimationLabel>> inOnChange, MonoBehaviour inHost)
		{
			m_OnChange = inOnChange;
			m_Arbiter = new StateArbiter<int>(OnStateChange);
			m_Host = inHost;
		}

		public AnimationStack(Action<QuickOption<AnimationLabel>> inOnChange, AnimationLabel label, IEnumerator inAnimation, MonoBehaviour inHost, StateArbiter.Priority priority = StateArbiter.Priority.Lowest)
		{
			m_OnChange = inOnChange;
			m_Arbiter = new StateArbiter<int>(OnStateChange);
			m_Host = inHost;

			AddPermanentAnimation(label, inAnimation, priority);
		}

		#endregion // Init

		#region Animation Control

		/// <summary>
		/// The callback given to the arbiter: a value is the winning id, and an empty option means
		/// no state remains.
		/// </summary>
		private void OnStateChange(QuickOption<int> inState)
		{
			int id;
			if (inState.TryGetValue(out id))
			{
				AnimationData animationData;
				if (m_AnimationData.TryGetValue(id, out animationData))
				{
					m_OnChange.Invoke(new QuickOption<AnimationLabel>(animationData.label));
                    m_CurrentRoutine.Match
                    (// Some
                        routine => routine.Pause(), // Pause the routine when a new routine takes over
                        // None
                        () => { }
                    );

					// The first activation starts the enumerator and stores the Routine back, so
					// later activations resume it instead of restarting it.
					m_CurrentRoutine = (Option<Routine>)animationData.routine.Match
					(
						coroutine => 
						{
							Routine routine = Routine.Start(m_Host, coroutine)
								.OnComplete(()=>CleanUpAnimation(id));
							if (m_IsPaused) routine.Pause();
							animationData.routine = Sum<IEnumerator, Routine>.Inr(routine);
							// AnimationData is a struct, so the changed copy must be written back
							// into the dictionary.
							m_AnimationData[id] = animationData;

							return routine;
						},
						routine => m_IsPaused ? routine : routine.Resume() // Resume our defaults behind the current animation
					);
				}
				else
				{
					Debug.LogWarning($"[{GetType()}] Missing Animation ID");
				}
			}
			else
			{
				// With no state left, the running routine is stopped rather than paused, and the
				// owner receives an empty label.
				m_CurrentRoutine.Match
				(
					routine => routine.Stop(),
					() => { }
				);
				m_CurrentRoutine = (Option<Routine>)OptionUtil.None;
				m_OnChange.Invoke(default(QuickOption<AnimationLabel>));
			}
		}

		private void CleanUpAnimation(int inId)
		{
			AnimationData	animationData;
			if (m_AnimationData.TryGetValue(inId, out animationData))
			{
				animationData.routine.Match
				(
					coroutine => default(Routine),
					routine => routine.Stop()
				);
				// Removing the handle's state lets the arbiter choose another current id;
				// permanent entries have no handle and skip this step.
				animationData.handle.Match
				(
					m_Arbiter.RemoveState,
					() => { }
				);
				m_AnimationData.Remove(inId);
			}
		}

		public void AddAnimation(AnimationLabel inLabel, IEnumerator inAnimation, out Action outQuitEarly, StateArbiter.Priority priority)
		{
			var id = m_IdCounter++;
            var handle = m_Arbiter.CreateHandle(priority);

			// The entry is stored before the state is added, so a callback for this id during
			// AddStateWithHandle finds its data.
			m_AnimationData[id] = new AnimationData() 
			{
				label	= inLabel, 
				handle	= (Option<StateArbiter<int>.Handle>)handle, 
				routine	= Sum<IEnumerator, Routine>.Inl(inAnimation)
			};

			m_Arbiter.AddStateWithHandle(id, handle);

			AnimationData animationData;
			// Re-reads the entry, which that callback may have replaced with a started routine,
			// before writing the handle into it.
			if (m_AnimationData.TryGetValue(id, out animationData))
			{
				animationData.handle = (Option<StateArbiter<int>.Handle>)handle;
				m_AnimationData[id] = animationData;
			}
			else
			{
				Debug.LogWarning("[AnimationStack] Invalid State");
			}
			// Calling the quit action after the animation is gone does nothing, because
			// CleanUpAnimation finds no entry.
			outQuitEarly = () => CleanUpAnimation(id);

		}

		public void AddPermanentAnimation(AnimationLabel inLabel, IEnumerator inAnimation, StateArbiter.Priority priority)
		{
			var id = m_IdCounter++;

			m_AnimationData[id] = new AnimationData()
			{
				label	= inLabel,
				routine = Sum<IEnumerator, Routine>.Inl(inAnimation),
				handle	= (Option<StateArbiter<int>.Handle>)OptionUtil.None
			};

			m_Arbiter.AddPermanentState(id, priority);
		}

		public void Pause()
		{
			m_CurrentRoutine.Match
			(
				routine => routine.Pause(),
				() => { }
			);
			m_IsPaused = true;
		}

		public void Resume()
		{
			m_IsPaused = false;
			m_CurrentRoutine.Match
			(
				routine => routine.Resume(),
				() => { }
			);
		}

		public void Reset()
		{
			foreach (var data in m_AnimationData.Values)
			{
				data.routine.Match
				(
					coroutine => default(Routine),
					routine => routine.Stop()
				);
			}
			m_AnimationData.Clear();
			m_IsPaused			= false;
			m_IdCounter			= 0;

			m_CurrentRoutine.Match
			(
				a => a.Stop(),
				() => { }
			);
			m_CurrentRoutine = (Option<Routine>)OptionUtil.None;

			m_Arbiter.Reset();
		}

		#endregion // Animation Control

		private struct AnimationData
		{
			public Sum<IEnumerator, Routine>	routine;
			public AnimationLabel				label;
			public Option<StateArbiter<int>.Handle> handle;
		}
	}
}
