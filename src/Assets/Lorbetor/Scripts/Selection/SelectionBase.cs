/*
 * Keeps an ordered set of selectable objects of type T and keeps each member's isSelected flag in
 * line with membership and the visibility switch. Each public change goes through a protected
 * overload with a notify flag, so compound operations such as Set clear silently and then
 * broadcast SelectionChanged once. Message types are declared per T, with names built from T's
 * type name, so selections of different types do not share listeners. Query helpers clear
 * caller-owned lists and then fill them.
 */
using System;
using System.Collections.Generic;
using BeauCast;
using Lorbetor;

namespace Lorbetor
{
    public abstract class SelectionBase<T> where T : ISelectable
    {
        static public class Message
        {
            /// <summary>
            /// For a T named X these become "XSelection.SelectionChanged" and
            /// "XSelection.VisibleChanged".
            /// </summary>
            static public readonly MsgType<SelectionBase<T>> SelectionChanged = MsgType.Declare<SelectionBase<T>>(typeof(T).Name + "Selection.SelectionChanged").Immediate();
            static public readonly MsgType<SelectionBase<T>> VisibleChanged = MsgType.Declare<SelectionBase<T>>(typeof(T).Name + "Selection.VisibleChanged").Immediate();
        }

        /// <summary>
        /// When false, members stay in the set but their isSelected flags are off, and Add leaves
        /// new members unflagged.
        /// </summary>
        protected bool m_IsVisible = true;
        protected QuickIndexList<T> m_Objects = new QuickIndexList<T>();
        /// <summary>
        /// Created lazily by objects as a read-only view over m_Objects, so it shows later changes
        /// without copying.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<T> m_ObjectsReadOnly;
        
        public abstract bool Add(Robot inRobot);
        public abstract bool Remove(Robot inRobot);

        #region Properties

        public bool isVisible {
            get { return m_IsVisible; }
            set {
                // Pushes the new visibility onto every member's isSelected and broadcasts
                // VisibleChanged rather than SelectionChanged, because membership does not change.
                if (m_IsVisible != value) {
                    m_IsVisible = value;
                    for(int i = 0, len = m_Objects.Count; i < len; ++i) {
                        T obj = m_Objects[i];
                        obj.isSelected = m_IsVisible;
                    }
               
                    Messenger.Root.Broadcast(Message.VisibleChanged, this);
                }
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<T> objects {
            get {
                if (m_ObjectsReadOnly == null) {
                    m_ObjectsReadOnly = new System.Collections.ObjectModel.ReadOnlyCollection<T>(m_Objects);
                }
                return m_ObjectsReadOnly;
            }
        }

        public int count {
            get { return m_Objects.Count; }
        }

        #endregion // Properties

        public bool Contains(T inObject) {
            return m_Objects.Contains(inObject);
        }

        /// <summary>
        /// Counts as the same selection when the counts match and every input item is already a
        /// member; order is ignored, so current {a, b} and input [b, a] with length 2 match.
        /// </summary>
        private bool IsSelection(IEnumerable<T> inObjects, int inLength) {
            if (m_Objects.Count != inLength) {
                return false;
            }

            foreach(var item in inObjects) {
                if (!m_Objects.Contains(item)) {
                    return false;
                }
            }

            return true;
        }

        public bool Set(T inObject)
        {
            // Casting to object compares references without requiring an equality operator on T;
            // reselecting the only member is a no-op that returns false.
            if (m_Objects.Count == 1 && (object)m_Objects[0] == (object)inObject)
            {
                return false;
            }

            // A non-null object replaces the selection: a silent clear, then Add broadcasts if it
            // accepts the object. Null clears the selection with a broadcast.
            if (inObject != null)
            {
                Clear(false);
                return Add(inObject);
            }

            return Clear();
        }

        public bool Set(IList<T> inObjects) {
            return Set(inObjects, inObjects.Count);
        }

        /// <summary>
        /// length must equal the number of items inObjects yields, because it drives both the match
        /// test and the choice between adding and clearing.
        /// </summary>
        public bool Set(IEnumerable<T> inObjects, int length) {
            if (IsSelection(inObjects, length)) {
                return false;
            }

            // A length of 0 clears the selection instead of adding.
            if(length > 0) {
                Clear(false);
                return Add(inObjects);
            }
            return Clear();
        }

        virtual public bool Add(T inObject)
        {
            return Add(inObject, true);
        }

        protected bool Add(T inObject, bool inNotify)
        {
            bool changed = false;
            // Duplicates and objects with no robot are rejected, and a rejection causes no
            // broadcast.
            if (!m_Objects.Contains(inObject) && inObject.robot != null)
            {
                // Flags the object as selected only while the selection is visible.
                if (m_IsVisible) {
                    inObject.isSelected = m_IsVisible;
                }
                m_Objects.Add(inObject);
                changed = true;
            }

            if (inNotify & changed)
            {
                Messenger.Root.Broadcast(Message.SelectionChanged, this);
            }

            return changed;
        }

        virtual public bool Add(IEnumerable<T> inObjects)
        {
            return Add(inObjects, true);
        }

        protected bool Add(IEnumerable<T> inObjects, bool inNotify)
        {
            bool changed = false;
            // All accepted items are added before one broadcast, which happens only if at least
            // one item was accepted.
            foreach (T obj in inObjects)
            {
                if (!m_Objects.Contains(obj) && obj.robot != null)
                {
                    if (m_IsVisible) {
                        obj.isSelected = m_IsVisible;
                    }
                    m_Objects.Add(obj);
                    changed = true;
                }
            }

            if (inNotify & changed)
            {
                Messenger.Root.Broadcast(Message.SelectionChanged, this);
            }

            return changed;
        }

        virtual public bool Remove(T inObject)
        {
            return Remove(inObject, true);
        }

        protected bool Remove(T inPart, bool inNotify)
        {
            // The flag is cleared only for objects that really were members.
            bool changed = m_Objects.Remove(inPart);
            if (changed)
            {
                inPart.isSelected = false;
                if (inNotify)
                {
                    Messenger.Root.Broadcast(Message.SelectionChanged, this);
                }
            }
            return changed;
        }

        virtual public bool Remove(IEnumerable<T> inObjects)
        {
            return Remove(inObjects, true);
        }

        protected bool Remove(IEnumerable<T> inObjects, bool inNotify)
        {
            bool changed = false;
            foreach (T item in inObjects)
            {
                if (m_Objects.Remove(item))
                {
                    item.isSelected = false;
                    changed = true;
                }
            }

            if (inNotify & changed)
            {
                Messenger.Root.Broadcast(Message.SelectionChanged, this);
            }

            return changed;
        }

        /// <summary>
        /// Collects each robot once even when several members share it; the linear Contains check
        /// makes this quadratic in the member count.
        /// </summary>
        public void GetRobots(List<Robot> outRobots)
        {
            outRobots.Clear();

            for (int i = 0; i < m_Objects.Count; ++i)
            {
                if (!outRobots.Contains(m_Objects[i].robot))
                {
                    outRobots.Add(m_Objects[i].robot);
                }
            }
        }

        public bool Clear()
        {
            return Clear(true);
        }

        protected bool Clear(bool inNotify)
        {
            // Clearing an empty selection returns false and broadcasts nothing.
            if (m_Objects.Count > 0)
            {
                // Flags are reset before the list is cleared, because afterwards the members can
                // no longer be reached.
                for (int i = 0, length = m_Objects.Count; i < length; ++i)
                {
                    var obj = m_Objects[i];
                    obj.isSelected = false;
                }
                m_Objects.Clear();
                if (inNotify)
                {
                    Messenger.Root.Broadcast(Message.SelectionChanged, this);
                }
                return true;
            }
            return false;
        }

        public void GetObjects<ObjectT>(List<ObjectT> outObjects) where ObjectT : class
        {
            outObjects.Clear();

            for (int i = 0, length = m_Objects.Count; i < length; ++i)
            {
                // Going through object allows an as-cast from the unconstrained T; members that
                // are not ObjectT are skipped.
                ObjectT obj = (object)m_Objects[i] as ObjectT;
                if (obj != null)
                {
                    outObjects.Add(obj);
                }
            }
        }

        public void GetRuntimeIds(List<uint> outRuntimeIds)
        {
            outRuntimeIds.Clear();

            for (int i = 0, length = m_Objects.Count; i < length; ++i)
            {
                outRuntimeIds.Add(m_Objects[i].runtimeId);
            }
        }

        public void FindObjects(List<T> outObjects, Predicate<T> inPredicate)
        {
            outObjects.Clear();

            for (int i = 0, length = m_Objects.Count; i < length; ++i)
            {
                if (inPredicate(m_Objects[i]))
                {
                    outObjects.Add(m_Objects[i]);
                }
            }
        }
    }
    
}
