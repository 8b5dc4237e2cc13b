/*
 * Answers the lock state of any hash id from three layers. An explicit state comes first (set by
 * SetState, RestoreStates or loading), then a default from SetDefaultState, then Unlocked.
 * SetState tells the per-id listeners and then onChanged, unless the call is silent. A set of the
 * locked ids is cached and dropped on every change. Serialization writes and reads only the
 * explicit states; defaults are not saved.
 */
using System;
using System.Collections.Generic;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// Lock state of each asset of an inventory (and of its categories), by hash id.
    /// Assets take their default state (unlocked if none) until a state is set for them.
    /// </summary>
    public class LockStateTable : ISerializedObject, ISerializedVersion
    {
        /// <summary>
        /// Calls the listeners of an asset when its state changes.
        /// </summary>
        public class LockNotificationSystem
        {
            /// <summary>
            /// Listener lists per hash id; a list created for an id stays even when emptied.
            /// </summary>
            private readonly Dictionary<int, List<Action>> m_Listeners = new Dictionary<int, List<Action>>();

            public void AddListener(int inHashId, Action inListener)
            {
                // Null listeners are ignored.
                if (inListener == null)
                    return;
                List<Action> listeners;
                if (!m_Listeners.TryGetValue(inHashId, out listeners))
                    m_Listeners[inHashId] = listeners = new List<Action>(1);
                listeners.Add(inListener);
            }

            public void RemoveListener(int inHashId, Action inListener)
            {
                List<Action> listeners;
                // List.Remove drops only the first equal delegate, so a listener added twice must
                // be removed twice.
                if (m_Listeners.TryGetValue(inHashId, out listeners))
                    listeners.Remove(inListener);
            }

            internal void Notify(int inHashId)
            {
                List<Action> listeners;
                if (!m_Listeners.TryGetValue(inHashId, out listeners) || listeners.Count == 0)
                    return;
                // Listeners run from a copy, so one may add or remove listeners for this id while
                // being called.
                Action[] copy = listeners.ToArray();
                for (int i = 0; i < copy.Length; ++i)
                    copy[i]();
            }
        }

        /// <summary>
        /// One saved state, written under the keys "id" and "state".
        /// </summary>
        private struct Entry : ISerializedObject
        {
            public int hashId;
            public LockState state;

            public void Serialize(Serializer ioSerializer)
            {
                ioSerializer.Serialize("id", ref hashId);
                ioSerializer.Enum("state", ref state);
            }
        }

        /// <summary>
        /// States an asset has until an explicit one is set; never serialized.
        /// </summary>
        private readonly Dictionary<int, LockState> m_Defaults = new Dictionary<int, LockState>();
        /// <summary>
        /// Explicit states; RestoreStates replaces the whole dictionary, so the field is not
        /// readonly.
        /// </summary>
        private Dictionary<int, LockState> m_States = new Dictionary<int, LockState>();
        private readonly LockNotificationSystem m_Notifications = new LockNotificationSystem();

        /// <summary>
        /// Cache for GetLockStateSet; set to null on every change so it is rebuilt on the next
        /// request.
        /// </summary>
        private HashSet<int> m_LockedSet;

        /// <summary>
        /// Called after any state changes.
        /// </summary>
        public event Action onChanged;

        public LockNotificationSystem notificationSystem { get { return m_Notifications; } }

        #region States

        /// <summary>
        /// Sets the state an asset has until another is set.
        /// </summary>
        public void SetDefaultState(int inHashId, LockState inState)
        {
            m_Defaults[inHashId] = inState;
            m_LockedSet = null;
        }

        public LockState GetState(int inHashId)
        {
            LockState state;
            // An explicit state beats the default: default Locked with explicit Unlocked reads
            // Unlocked. An id in neither reads Unlocked.
            if (m_States.TryGetValue(inHashId, out state))
                return state;
            if (m_Defaults.TryGetValue(inHashId, out state))
                return state;
            return LockState.Unlocked;
        }

        public LockState GetState(IInventoryMetadata inMetadata)
        {
            // Null metadata counts as Locked.
            return inMetadata == null ? LockState.Locked : GetState(inMetadata.hashId);
        }

        /// <summary>
        /// Sets the state of an asset; silently tells no one.
        /// </summary>
        public void SetState(int inHashId, LockState inState, bool inbSilent = false)
        {
            // Returns early only when the same state is already set explicitly. A state equal to
            // the default is still stored and notified: with default Locked, SetState Locked
            // stores it, and later default changes no longer affect that id.
            if (GetState(inHashId) == inState && m_States.ContainsKey(inHashId))
                return;

            m_States[inHashId] = inState;
            m_LockedSet = null;

            // Silent calls still store the state and drop the cache; only listeners and onChanged
            // are skipped.
            if (!inbSilent)
            {
                m_Notifications.Notify(inHashId);
                onChanged?.Invoke();
            }
        }

        public void SetState(IInventoryMetadata inMetadata, LockState inState, bool inbSilent = false)
        {
            if (inMetadata != null)
                SetState(inMetadata.hashId, inState, inbSilent);
        }

        /// <summary>
        /// A copy of every state set.
        /// </summary>
        public Dictionary<int, LockState> CopyStates()
        {
            // Returns a new dictionary, so changing it does not affect the table; defaults are not
            // included.
            return new Dictionary<int, LockState>(m_States);
        }

        /// <summary>
        /// Replaces every state set, and tells everyone.
        /// </summary>
        public void RestoreStates(Dictionary<int, LockState> inStates)
        {
            // Every id in the old or new states is notified, even when its state did not change,
            // and onChanged is always raised.
            HashSet<int> changed = new HashSet<int>(m_States.Keys);
            changed.UnionWith(inStates.Keys);
            // Copied, so the caller's dictionary can change later without affecting the table.
            m_States = new Dictionary<int, LockState>(inStates);
            m_LockedSet = null;
            foreach (int id in changed)
                m_Notifications.Notify(id);
            onChanged?.Invoke();
        }

        /// <summary>
        /// The assets locked now, as a set that does not change.
        /// </summary>
        public ReadonlyLockStateSet GetLockStateSet()
        {
            if (m_LockedSet == null)
            {
                m_LockedSet = new HashSet<int>();
                // Defaults are checked through GetState, so a default of Locked that an explicit
                // state overrides is not counted.
                foreach (var pair in m_Defaults)
                {
                    if (GetState(pair.Key) == LockState.Locked)
                        m_LockedSet.Add(pair.Key);
                }
                // Ids set to Locked explicitly are added whether or not they have a default.
                foreach (var pair in m_States)
                {
                    if (pair.Value == LockState.Locked)
                        m_LockedSet.Add(pair.Key);
                }
            }
            // Each change replaces the cached set with a new one instead of editing it, so a set
            // handed out earlier keeps its contents.
            return new ReadonlyLockStateSet(m_LockedSet);
        }

        #endregion // States

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            // Only explicit states are written; defaults are not.
            List<Entry> entries = null;
            if (ioSerializer.IsWriting)
            {
                entries = new List<Entry>(m_States.Count);
                foreach (var pair in m_States)
                    entries.Add(new Entry() { hashId = pair.Key, state = pair.Value });
            }

            // The same call writes the list when writing and fills it when reading.
            ioSerializer.ObjectArray("states", ref entries);

            if (ioSerializer.IsReading)
            {
                // Loading replaces the explicit states but keeps the defaults, and tells no
                // listener.
                m_States.Clear();
                m_LockedSet = null;
                if (entries != null)
                {
                    for (int i = 0; i < entries.Count; ++i)
                        m_States[entries[i].hashId] = entries[i].state;
                }
            }
        }

        #endregion // ISerializedObject
    }
}
