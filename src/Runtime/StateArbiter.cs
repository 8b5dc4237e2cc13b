/*
 * Chooses one current value of T among competing states, each tagged with a priority and a
 * creation order, and reports changes of the winner through a callback. States sit in a priority
 * queue ordered by Key.Compare, and the queue's head is the current state. Callers hold either the
 * single permanent state or temporary states reached through Handle objects, which keep their key
 * so they can later revoke or replace their own entry. Each reset bumps a counter that handles
 * record, so handles stamped before a reset can't remove entries afterward. The callback fires
 * when an add, remove or replace changes the head key, and on every reset.
 */
using Data.Datatypes;
using System;
using System.Collections.Generic;
using UnityEngine;
using Algebraic;
using RuleScript.Parsing;

namespace Lorbetor
{
    public class StateArbiter<T> : IStateArbiter<T>
    {
        /// <summary>
        /// Receives the new head value, or an empty option once the queue has become empty.
        /// </summary>
        private Action<QuickOption<T>> m_OnChange;
        private global::Data.Datatypes.PriorityQueue<Key, T> m_States = new global::Data.Datatypes.PriorityQueue<Key, T>(new KeyComparer());
        /// <summary>
        /// Key of the single permanent state, empty until one is added.
        /// </summary>
        private QuickOption<Key> m_PermanentStateKey;
        /// <summary>
        /// Source of recency values; each new key takes the next number, so later keys count as
        /// newer.
        /// </summary>
        private int m_RecencyCounter = 0;
        private int m_ResetCounter = 0;

        public IEnumerable<(Key, T)> states
        {
            get
            {
                return m_States;
            }
        }

        public QuickOption<T> currentState
        {
            get
            {
                T value;
                Key key;
                if (m_States.Peek(out key, out value))
                {
                    return new QuickOption<T>(value);
                }

                return default(QuickOption<T>);
            }
        }

        #region Key

        /// <summary>
        /// Identifies one entry; two keys of equal priority differ in recency, so Compare returns
        /// zero only when both are the same key.
        /// </summary>
        public struct Key
        {
            private int recency;
            public StateArbiter.Priority priority;

            public static Key Create(StateArbiter<T> arbiter, StateArbiter.Priority inPriority)
            {
                Key key = new Key();
                key.recency = arbiter.m_RecencyCounter++;
                key.priority = inPriority;
                return key;
            }

            public static int Compare(Key x, Key y)
            {
                if (x.priority == y.priority)
                {
                    // Equal priorities put newer first: recency 5 against 3 gives -2, so the newer
                    // key compares as smaller.
                    return y.recency - x.recency;
                }

                // Otherwise the smaller priority enum value compares as smaller, whatever the
                // recency.
                return (int)x.priority - (int)y.priority;
            }
        }

        #endregion // Key

        #region Handle

        /// <summary>
        /// Holds a key for a state that may or may not be in the arbiter right now, plus the reset
        /// count from when it last added or replaced that state.
        /// </summary>
        public class Handle
        {
            private QuickOption<Key> key;
            private int resetCounter;

            public QuickOption<StateArbiter.Priority> priority
            {
                get
                {
                    Key key;
                    if (this.key.TryGetValue(out key))
                    {
                        return new QuickOption<StateArbiter.Priority>(key.priority);
                    }
                    return default(QuickOption<StateArbiter.Priority>);
                }
            }

            public Handle(Key key, int resetCounter)
            {
                this.key = new QuickOption<Key>(key);
                this.resetCounter = resetCounter;
            }

            public void Revoke(StateArbiter<T> arbiter)
            {
                // A handle stamped before the last Reset does nothing, because its entry was
                // already cleared by that reset.
                if (arbiter.m_ResetCounter == resetCounter)
                {
                    Key key;
                    if (this.key.TryGetValue(out key))
                    {
                        arbiter.RemoveState(key);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(string.Format("[StateArbiter<{0}>] Temporary state double remove.", typeof(T)));
                    }
                }
            }

            public void AddState(T inValue, StateArbiter<T> inArbiter)
            {
                Key key;
                if (this.key.TryGetValue(out key))
                {
                    // The stamp is refreshed so a later Revoke works, and the entry goes back
                    // under its original key, keeping its old recency rather than counting as
                    // newest.
                    resetCounter = inArbiter.m_ResetCounter;
                    inArbiter.AddState(key, inValue, key.priority);
                }
                else
                {
                    UnityEngine.Debug.LogWarning(string.Format("[StateArbiter<{0}>] Temporary state double remove.", typeof(T)));
                }
            }

            public void ReplaceState(T inValue, StateArbiter<T> inArbiter, QuickOption<StateArbiter.Priority> inPriority)
            {
                Key key;
                if (this.key.TryGetValue(out key))
                {
                    Key newKey;
                    StateArbiter.Priority newPriority;
                    Key oldKeyTop;
                    T holdValue;

                    // The head is recorded before the change so the callback fires only if the
                    // head key differs afterward; an empty queue is recorded as default(Key).
                    if (!inArbiter.m_States.Peek(out oldKeyTop, out holdValue))
                    {
                        oldKeyTop = default(Key);
                    }

                    inArbiter.m_States.Remove(key);

                    resetCounter = inArbiter.m_ResetCounter;
                    if (inPriority.TryGetValue(out newPriority))
                    {
                        // A new key is always made, so the replaced entry becomes the newest
                        // within its priority.
                        newKey = Key.Create(inArbiter, newPriority);
                    }
                    else
                    {
                        newKey = Key.Create(inArbiter, key.priority);
                    }
                    this.key = new QuickOption<Key>(newKey);
                    inArbiter.m_States.Set(newKey, inValue);

                    Key newKeyTop;
                    inArbiter.m_States.Peek(out newKeyTop, out holdValue);
                    // Keys, not values, are compared: replacing the current head yields a key with
                    // a new recency, so the callback fires even when the value is the same.
                    if (Key.Compare(oldKeyTop, newKeyTop) != 0)
                    {
                        // holdValue was refreshed by the second Peek, so this is the new head's
                        // value.
                        inArbiter.m_OnChange.Invoke(new QuickOption<T>(holdValue));
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning(string.Format("[StateArbiter<{0}>] Temporary state replace after remove.", typeof(T)));
                }
            }
        }

        #endregion // Handle

        #region Key Comparer

        /// <summary>
        /// Adapts Key.Compare to the IComparer the priority queue takes.
        /// </summary>
        sealed class KeyComparer : IComparer<Key>
        {
            public int Compare(Key x, Key y)
            {
                return Key.Compare(x, y);
            }
        }

        #endregion // Key Comparer

        #region Constructors

        public StateArbiter(Action<QuickOption<T>> onChange)
        {
            m_OnChange = onChange;
        }

        public StateArbiter(Action<T> onChange, T startingPermanentValue, StateArbiter.Priority inPriority = StateArbiter.Priority.Lowest)
        {
            // Wraps the plain callback so empty options are dropped; with this constructor,
            // Reset() without a default gives no callback.
            m_OnChange = (newStateOption) =>
            {
                T newState;
                if (newStateOption.TryGetValue(out newState))
                {
                    onChange(newState);
                }
            };

            // The starting value is the only entry, so adding it fires the callback at once.
            AddPermanentState(startingPermanentValue, inPriority);
        }

        #endregion // Constructors

        #region Single States

        private Key AddState(T inValue, StateArbiter.Priority inPriority)
        {
            Key stateKey = Key.Create(this, inPriority);
            AddState(stateKey, inValue, inPriority);
            return stateKey;
        }

        private void AddState(Key inKey, T inValue, StateArbiter.Priority inPriority)
        {
            m_States.Set(inKey, inValue);

            Key topKey;
            T topValue;
            // Notifies only when the added entry became the head; a lower-ranked addition changes
            // nothing visible.
            if (m_States.Peek(out topKey, out topValue) && Key.Compare(topKey, inKey) == 0)
            {
                m_OnChange.Invoke(new QuickOption<T>(inValue));
            }
        }

        private void RemoveState(Key inKey)
        {
            Key oldKey;
            T oldState;
            // If the queue is empty, inKey stands in as the head so the branch below runs and
            // reports an empty option.
            Key topKey = m_States.Peek(out oldKey, out oldState) ? oldKey : inKey;
            m_States.Remove(inKey);

            // Removing any entry other than the head leaves the current state as it was, so there
            // is no callback.
            if (Key.Compare(topKey, inKey) == 0)
            {
                T topState;
                if (m_States.Peek(out topKey, out topState))
                {
                    m_OnChange.Invoke(new QuickOption<T>(topState));
                }
                else
                {
                    m_OnChange.Invoke(default(QuickOption<T>));
                }
            }
        }

        public void AddStateWithHandle(T inValue, Handle inHandle)
        {
            inHandle.AddState(inValue, this);
            return;
        }

        public void ReplaceState(T inValue, Handle inHandle)
        {
            ReplaceState(inValue, inHandle, default(QuickOption<StateArbiter.Priority>));
        }

        public void ReplaceState(T inValue, Handle inHandle, StateArbiter.Priority inNewPriority)
        {
            ReplaceState(inValue, inHandle, new QuickOption<StateArbiter.Priority>(inNewPriority));
        }

        public void ReplaceState(T inValue, Handle inHandle, QuickOption<StateArbiter.Priority> inNewPriority)
        {
            inHandle.ReplaceState(inValue, this, inNewPriority);
        }

        public void AddTemporaryState(T inValue, out Handle outHandle, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral)
        {
            // The state is added before the handle exists, so the callback may already have fired
            // when this returns.
            outHandle = new Handle(AddState(inValue, inPriority), m_ResetCounter);
        }

        public void RemoveState(Handle inHandle)
        {
            inHandle.Revoke(this);
        }

        public void AddPermanentState(T inValue, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral)
        {
            Key oldStateKey;
            // A new permanent state replaces the old one only if its priority value is less than
            // or equal to the old one's; otherwise the call is ignored.
            if (!m_PermanentStateKey.TryGetValue(out oldStateKey) || inPriority <= oldStateKey.priority)
            {
                if (m_PermanentStateKey.TryGetValue(out oldStateKey))
                {
                    // The old permanent entry is removed directly with no callback; AddState below
                    // reports only if the new entry becomes the head.
                    m_States.Remove(oldStateKey);
                }

                m_PermanentStateKey = new QuickOption<Key>(AddState(inValue, inPriority));
            }
        }

        public void Reset()
        {
            // Bumping the counter turns every existing handle's Revoke into a no-op until that
            // handle adds or replaces again.
            ++m_ResetCounter;

            m_States.Clear();
            m_OnChange.Invoke(default(QuickOption<T>));
        }

        public void Reset(T newDefault, StateArbiter.Priority inPriority = StateArbiter.Priority.Lowest)
        {
            ++m_ResetCounter;

            m_States.Clear();
            // Clearing the permanent key lets the new default be added at any priority, since
            // AddPermanentState would otherwise compare against the old key.
            m_PermanentStateKey = default(QuickOption<Key>);
            AddPermanentState(newDefault, inPriority);
        }

        public Handle CreateHandle(StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral)
        {
            // Reserves a key, and with it a recency, without adding any state; AddStateWithHandle
            // later inserts under that key.
            return new Handle(Key.Create(this, inPriority), m_ResetCounter);
        }

        #endregion // Single States
    }
}
