/*
 * Wraps a StateArbiter keyed by TKey so a host MonoBehaviour can layer prioritized states: timed
 * states are removed by a BeauRoutine delay, handle-based states are removed by the caller, and
 * one slot holds an indefinite state. Start must run before any other call, because it creates the
 * arbiter. Each arbiter change raises the public event first and then the subclass's OnChange.
 * ClearAnimations and HardReset undo what this class added.
 */
using System.Collections.Generic;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor.Humans {
	public abstract class HumanStateController<TKey> {

		public event OnChangeDelegate onChangeDelegate = inKey => {};

		protected StateArbiter<TKey> m_State;
		private StateArbiter<TKey>.Handle m_IndefiniteHandle;
		protected MonoBehaviour m_Host;

		/// <summary>
		/// Falls back to the starting state when the arbiter reports no current value.
		/// </summary>
		public TKey currentState => m_State.currentState.TryGetValue(out TKey a) ? a : m_StartingState;
		public IEnumerable<(StateArbiter<TKey>.Key key, TKey value)> states => m_State.states;

		private List<StateArbiter<TKey>.Handle> m_StateRemovalCallback = new List<StateArbiter<TKey>.Handle>();
		private StateArbiter.Priority m_IndefinitePriority = StateArbiter.Priority.Lowest;
		private TKey m_StartingState;
		private List<Routine> m_ActiveRoutines = new List<Routine>();

		protected HumanStateController(MonoBehaviour inHost, TKey inStartingState) {
			m_Host = inHost;
			m_StartingState = inStartingState;
		}

		protected void Start() {
			m_State = new StateArbiter<TKey>(OnChangeInternal, m_StartingState, StateArbiter.Priority.Lowest);
		}

		private void OnChangeInternal(TKey inKey) {
			onChangeDelegate(inKey);
			OnChange(inKey);
		}

		protected abstract void OnChange(TKey inKey);

		public void AddTemporaryState(TKey inKey, float inDuration, StateArbiter.Priority inPriority) {
			m_State.AddTemporaryState(inKey, out StateArbiter<TKey>.Handle handle, inPriority);
			// The delay removes the state after inDuration seconds. The routine and handle are
			// both kept so ClearAnimations can stop the timer early and drop the state itself.
			Routine anim = Routine.Start(m_Host, Routine.Delay(() => m_State.RemoveState(handle), inDuration));
			m_StateRemovalCallback.Add(handle);
			m_ActiveRoutines.Add(anim);
		}

		public void AddTemporaryState(TKey inKey, out StateArbiter<TKey>.Handle handle, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral) {
			m_State.AddTemporaryState(inKey, out handle, inPriority);
		}

		public void ReplaceState(TKey inKey, StateArbiter<TKey>.Handle inHandle) {
			m_State.ReplaceState(inKey, inHandle, inHandle.priority);
		}

		public void AddIndefiniteState(TKey inKey, StateArbiter.Priority inPriority) {
			// Only a priority comparing at or below the stored one replaces the indefinite state.
			// The old handle is revoked first, so at most one indefinite state is held.
			if (inPriority <= m_IndefinitePriority) {
				m_IndefiniteHandle?.Revoke(m_State);
				m_State.AddTemporaryState(inKey, out m_IndefiniteHandle, inPriority);
				m_IndefinitePriority = inPriority;
			}
		}

		public void RemoveState(StateArbiter<TKey>.Handle inHandle) {
			m_State.RemoveState(inHandle);
		}

		public void ClearAnimations() {
			m_ActiveRoutines.ForEach(a => a.Stop());
			m_StateRemovalCallback.ForEach(m_State.RemoveState);
			m_IndefiniteHandle?.Revoke(m_State);
			m_IndefiniteHandle = null;
			// Restores the starting threshold so the next AddIndefiniteState compares against
			// Lowest again.
			m_IndefinitePriority = StateArbiter.Priority.Lowest;
			m_ActiveRoutines.Clear();
			m_StateRemovalCallback.Clear();
		}

		public void HardReset() {
			ClearAnimations();
			// Reset runs after ClearAnimations, so this class's own handles are already gone
			// before the arbiter returns to the starting state.
			m_State.Reset(m_StartingState, StateArbiter.Priority.Lowest);
		}

		public delegate void OnChangeDelegate(TKey inKey);
	}
}
