/*
 * Steps through an authored list of named events, one per Advance or SetEventIndex call. It fires
 * On Start, On Event and On Complete triggers on the owning entity, plus each event's optional
 * trigger. m_EventOrder maps positions to indices in m_Events; it is filled with 0..n-1 on first
 * use and shuffled in place when shuffling is on. m_CurrentEventIdx is a position in that order,
 * with -1 meaning nothing is visited. InitOrder must run before EventForIndex or TryReshuffle
 * touch m_EventOrder, so the lifecycle methods and actions call it first.
 */
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Event list.
    /// </summary>
    [RSComponent("event-list")]
    [DisallowMultipleComponent]
    [AddComponentMenu("Scripting/Logic/RS Event List")]
    public sealed class RSEventList : RSComponent
    {
        public static class Triggers
        {
            [RSTrigger("event-list:on-start", Name = "Logic/Event List/On Start", Description = "Triggers when the event list visits its first event")]
            static public readonly RSTriggerId OnStart = default;

            [RSTrigger("event-list:on-event", Name = "Logic/Event List/On Event", Description = "Triggers when the event list visits an event", ParameterType = typeof(string), ParameterName = "Event Name")]
            static public readonly RSTriggerId OnEvent = default;

            [RSTrigger("event-list:on-complete", Name = "Logic/Event List/On Complete", Description = "Triggers when the event list visits its last event")]
            static public readonly RSTriggerId OnComplete = default;
        }

        [System.Serializable]
        public class Event
        {
            [Tooltip("Name of the event. Dispatched with the On Event trigger.")]
            public string Name;

            [Header("Optional"), Tooltip("If set, this trigger will also be dispatched to the current entity")]
            public RSTriggerId Trigger;
        }

        [SerializeField, Tooltip("Array of events to visit")] private Event[] m_Events = null;
        [SerializeField, Tooltip("If set, the list will loop back around to the first event after visiting the last event")] private bool m_Loop = false;
        [SerializeField, Tooltip("If set, the list will automatically advance to the first event when the entity begins visiting")] private bool m_AdvanceOnStart = false;

        [Header("Randomization"), SerializeField, Tooltip("If set, the order of these events will be randomized.")]
        private bool m_ShuffleOrder = false;
        [SerializeField, ShowIfField("m_ShuffleOrder"), Tooltip("If set while shuffling, this will attempt to prevent the last event from being repeated as the first event for the next loop.")]
        private bool m_TryPreventRepeatOnLoop = false;
        [SerializeField, Tooltip("If set, this random number generator will be used for shuffling.")]
        private RSRandomGenerator m_ShuffleRandomSource = null;

        [System.NonSerialized] private int m_CurrentEventIdx = -1;
        [System.NonSerialized] private int[] m_EventOrder = null;
        [System.NonSerialized] private bool m_OrderInitialized = false;

        private void Dispatch(Event inEvent)
        {
            // Every event fires On Event with its Name. The event's own trigger is sent only when
            // it is set, and it carries no argument.
            Entity.Trigger(Triggers.OnEvent, inEvent.Name);
            if (inEvent.Trigger != RSTriggerId.Null)
                Entity.Trigger(inEvent.Trigger, null);
        }

        private Event EventForIndex(int inIndex)
        {
            // inIndex is a position in the current order, not an index into m_Events. For example,
            // with order [2, 0, 1], position 0 yields m_Events[2].
            int eventIdx = m_EventOrder[inIndex];
            return m_Events[eventIdx];
        }

        private void EnsureEventOrderArray()
        {
            // Built only once, in identity order, sized from m_Events as it is at that moment.
            if (m_EventOrder == null)
            {
                m_EventOrder = new int[m_Events.Length];
                for(int i = 0; i < m_Events.Length; i++)
                {
                    m_EventOrder[i] = i;
                }
            }
        }

        private void InitOrder()
        {
            EnsureEventOrderArray();
            // The flag limits the initial shuffle to once per run. StopExecuting clears it, so the
            // next start shuffles again.
            if (!m_OrderInitialized)
            {
                TryReshuffle(false, false);
                m_OrderInitialized = true;
            }
        }

        /// <summary>
        /// inbForce shuffles even when m_ShuffleOrder is off, as the Shuffle action needs.
        /// inbFromLoop selects the two-pass shuffle. m_EventOrder must already exist.
        /// </summary>
        private void TryReshuffle(bool inbFromLoop, bool inbForce = false)
        {
            if (!inbForce && !m_ShuffleOrder)
                return;

            System.Random source;
            // Unity's bool conversion falls back to the shared RNG.Instance when no generator is
            // assigned or it was destroyed.
            if (m_ShuffleRandomSource)
                source = m_ShuffleRandomSource.Generator();
            else
                source = RNG.Instance;

            // Two passes over ranges starting at 0 and at 1 replace the single full shuffle. This
            // is how m_TryPreventRepeatOnLoop is applied, and it happens only on reshuffles caused
            // by looping.
            if (m_TryPreventRepeatOnLoop && inbFromLoop)
            {
                RNG.Shuffle(source, m_EventOrder, 0, m_EventOrder.Length-1);
                RNG.Shuffle(source, m_EventOrder, 1, m_EventOrder.Length-1);
            }
            else
            {
                RNG.Shuffle(source, m_EventOrder);
            }
        }

        public override void OnInitialized()
        {
            base.OnInitialized();

            InitOrder();
            m_CurrentEventIdx = -1;
        }

        public override void StartExecuting()
        {
            base.StartExecuting();

            InitOrder();
            // Auto-advances only when nothing has been visited, so resuming after an index was
            // already set does not skip ahead.
            if (m_CurrentEventIdx == -1 && m_AdvanceOnStart)
            {
                Advance();
            }
        }

        public override void StopExecuting()
        {
            m_CurrentEventIdx = -1;
            // Clearing the flag and reshuffling here means a shuffled list is shuffled again by
            // InitOrder on the next start.
            m_OrderInitialized = false;
            TryReshuffle(false, false);
            
            base.StopExecuting();
        }

        #region Queries

        [RSQuery("event-list:current-event-name", Name = "Logic/Event List/Current Event Name", Description = "Returns the name of the last visited event")]
        public string CurrentEventName()
        {
            if (m_CurrentEventIdx < 0 || m_CurrentEventIdx >= m_Events.Length)
                return null;
            // Null means nothing has been visited. An event with no name gives an empty string, so
            // callers can tell the two cases apart.
            return EventForIndex(m_CurrentEventIdx).Name ?? string.Empty;
        }

        [RSQuery("event-list:current-event-index", Name = "Logic/Event List/Current Event Index", Description = "Returns the index of the last visited event")]
        public int CurrentEventIndex()
        {
            return m_CurrentEventIdx;
        }

        [RSQuery("event-list:current-event-progress", Name = "Logic/Event List/Current Event Process", Description = "Returns the percentage progress through the event list")]
        public float CurrentEventProgress()
        {
            // Computes (index + 1) / count. With 4 events, -1 gives 0, position 1 gives 0.5 and
            // position 3 gives 1.
            return (float) (m_CurrentEventIdx + 1) / m_Events.Length;
        }

        [RSQuery("event-list:event-count", Name = "Logic/Event List/Event Count", Description = "Returns the number of events in the event list")]
        public int EventCount()
        {
            return m_Events.Length;
        }

        #endregion // Queries

        #region Actions

        [RSAction("event-list:stop", Name = "Logic/Event List/Reset", Description = "Resets the event list to its initial state, before it started")]
        public void Stop()
        {
            // Only the position resets. The order and the initialized flag are kept, and no
            // trigger fires.
            m_CurrentEventIdx = -1;
        }

        [RSAction("event-list:restart", Name = "Logic/Event List/Restart", Description = "Resets the event list to its initial state and advances to the first event")]
        public void Restart()
        {
            m_CurrentEventIdx = -1;
            // Reshuffles only when m_ShuffleOrder is on, then visits the first position, which
            // fires On Start.
            TryReshuffle(false, false);
            Advance();
        }

        [RSAction("event-list:shuffle", Name = "Logic/Event List/Shuffle Events", Description = "Attempts to reshuffle the events")]
        public void Shuffle()
        {
            InitOrder();
            // Forced, so it reorders even when m_ShuffleOrder is off. The current position is kept
            // but now points into the new order.
            TryReshuffle(false, true);
        }

        [RSAction("event-list:advance", Name = "Logic/Event List/Advance", Description = "Advances to the next event")]
        public void Advance()
        {
            InitOrder();
            // Advances only while the position is before the last one. With 3 events and m_Loop
            // set: -1→0 fires On Start and On Event, 0→1 fires On Event, and 1→2 fires On Event
            // and On Complete, then resets to -1 and reshuffles. Without m_Loop the index stays at
            // 2, and further calls do nothing.
            if (m_CurrentEventIdx < m_Events.Length - 1)
            {
                if (m_CurrentEventIdx < 0)
                {
                    m_CurrentEventIdx = 0;
                }
                else
                {
                    m_CurrentEventIdx++;
                }

                if (m_CurrentEventIdx == 0)
                {
                    Entity.Trigger(Triggers.OnStart, null);
                }

                Dispatch(EventForIndex(m_CurrentEventIdx));

                if (m_CurrentEventIdx == m_Events.Length - 1)
                {
                    Entity.Trigger(Triggers.OnComplete, null);
                    if (m_Loop)
                    {
                        m_CurrentEventIdx = -1;
                        TryReshuffle(true);
                    }
                }
            }
        }

        [RSAction("event-list:set-index", Name = "Logic/Event List/Set Index", Description = "Attempts to visit the event at the given index")]
        public void SetEventIndex([RSParameter("Event Index")] int inIndex)
        {
            // Out-of-range requests are clamped; for example, 10 with 4 events becomes 3.
            // Requesting the current position does nothing, and unlike Advance this never fires On
            // Start.
            inIndex = Mathf.Clamp(inIndex, 0, m_Events.Length - 1);
            if (m_CurrentEventIdx == inIndex)
                return;

            InitOrder();
            m_CurrentEventIdx = inIndex;
            Dispatch(EventForIndex(m_CurrentEventIdx));

            if (m_CurrentEventIdx == m_Events.Length - 1)
            {
                Entity.Trigger(Triggers.OnComplete, null);
                if (m_Loop)
                {
                    // Looping resets the position to -1 as Advance does, so CurrentEventIndex
                    // reports -1 right after the last event.
                    m_CurrentEventIdx = -1;
                    TryReshuffle(true);
                }
            }
        }

        #endregion // Actions
    }
}
