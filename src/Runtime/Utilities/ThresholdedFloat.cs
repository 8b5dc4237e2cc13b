/*
 * Tracks a value against a sorted set of threshold keys and, when a set moves the value past one
 * or more thresholds, reports the data of every threshold crossed. Search finds which threshold
 * the value sits at or above; the value setter compares the old and new positions and passes the
 * slice between them to the callback. ThresholdedFloat fixes the value type to float.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorbetor
{
    public class ThresholdedValue<ValueT, ThresholdT>
    {
        private ValueT m_Value;
        private SortedList<ValueT, ThresholdT> m_Thresholds;
        private Action<IEnumerable<ThresholdT>> m_OnChange;
        private bool m_ListIsBig;
        private const int k_BigListMinSize = 16;
        private int m_CurrentIndex;

        public ThresholdedValue(IEnumerable<Tuple<ValueT, ThresholdT>> thresholds, ValueT startingValue, Action<IEnumerable<ThresholdT>> onChange)
        {
            // Duplicate threshold keys make ToDictionary throw, so each key must be unique.
            var dictionary = thresholds.ToDictionary(a => a.Item1, a => a.Item2);
            m_Thresholds = new SortedList<ValueT, ThresholdT>(dictionary);
            m_Value = startingValue;
            m_CurrentIndex = Search(m_Value);
            m_OnChange = onChange;

            m_ListIsBig = m_Thresholds.Count > k_BigListMinSize;
        }

        public ValueT value
        {
            get
            {
                return m_Value;
            }
            set
            {
                int newIndex = Search(value);
                if (m_CurrentIndex != newIndex)
                {
                    // Crossed thresholds are those after the lower index up to and including the
                    // higher one: moving from index 0 to 2 over keys 10, 20, 30 reports 20 and 30.
                    int start = Math.Min(m_CurrentIndex, newIndex) + 1;
                    int length = Math.Abs(m_CurrentIndex - newIndex);
                    IEnumerable<ThresholdT> changed = m_Thresholds.Skip(start).Take(length).Select(a => a.Value);

                    if (newIndex > m_CurrentIndex)
                    {
                        // Rising values report the crossed thresholds highest first; falling
                        // values report them in ascending order.
                        m_OnChange(changed.Reverse());
                    }
                    else
                    {
                        m_OnChange(changed);
                    }

                    m_CurrentIndex = newIndex;
                }
                m_Value = value;
            }
        }

        #region Misc

        /// <summary>
        /// Returns the index of the last key at or below x, or -1 below all keys, by briefly
        /// inserting x and reading its sorted position. With keys 10, 20, 30: x = 25 lands at index
        /// 2 and returns 1, x = 20 returns 1 directly, and x = 5 returns -1.
        /// </summary>
        private int Search(ValueT x)
        {
            if (m_Thresholds.ContainsKey(x))
            {
                return m_Thresholds.IndexOfKey(x);
            }

            m_Thresholds.Add(x, default(ThresholdT));
            int result = m_Thresholds.IndexOfKey(x) - 1;
            m_Thresholds.Remove(x);

            return result;
        }
        #endregion // Misc
    }

    public class ThresholdedFloat<ThresholdData> : ThresholdedValue<float, ThresholdData>
    {
        public ThresholdedFloat(IEnumerable<Tuple<float, ThresholdData>> thresholds, float startingValue, Action<IEnumerable<ThresholdData>> onChange)
            : base(thresholds, startingValue, onChange)
        { }
    }
}
