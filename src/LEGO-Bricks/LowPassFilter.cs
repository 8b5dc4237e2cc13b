/*
 * Keeps a fixed-size ring buffer of samples and returns their weighted mean, using the caller's
 * scale, add and zero functions so any type works. Weights are read from the curve once, in the
 * constructor, one per age slot. Insert overwrites the oldest slot, and GetValue walks from newest
 * to oldest and divides by the summed weights.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Smooths a value over its last samples with a weighted average.
    /// The weight of each sample is read from a curve over its age (0 = newest, 1 = oldest).
    /// </summary>
    public class LowPassFilter<T>
    {
        private readonly Func<T, float, T> m_Scale;
        private readonly Func<T, T, T> m_Add;
        private readonly T m_Zero;
        private readonly float[] m_Weights;
        private readonly T[] m_History;

        private int m_Next;
        private int m_Count;

        /// <param name="inScale">Multiplies a value by a weight.</param>
        /// <param name="inAdd">Adds two values.</param>
        /// <param name="inZero">The zero value.</param>
        /// <param name="inWeights">Weight by sample age, over 0 (newest) to 1 (oldest).</param>
        /// <param name="inHistoryLength">Number of samples kept.</param>
        public LowPassFilter(Func<T, float, T> inScale, Func<T, T, T> inAdd, T inZero, AnimationCurve inWeights, int inHistoryLength)
        {
            m_Scale = inScale;
            m_Add = inAdd;
            m_Zero = inZero;
            m_History = new T[Math.Max(1, inHistoryLength)];
            m_Weights = new float[m_History.Length];

            bool hasCurve = inWeights != null && inWeights.length > 0;
            for (int i = 0; i < m_Weights.Length; i++)
            {
                // Ages are spread evenly over 0 to 1: with 5 slots, slot i gets age 0, 0.25, 0.5,
                // 0.75 or 1, and a single slot gets age 0.
                float age = m_Weights.Length > 1 ? (float) i / (m_Weights.Length - 1) : 0;
                // Negative curve values become 0, and without a usable curve every weight is 1,
                // which gives a plain mean.
                m_Weights[i] = hasCurve ? Mathf.Max(0, inWeights.Evaluate(age)) : 1;
            }
        }

        /// <summary>
        /// Adds a sample.
        /// </summary>
        public void Insert(T inValue)
        {
            m_History[m_Next] = inValue;
            m_Next = (m_Next + 1) % m_History.Length;
            if (m_Count < m_History.Length)
                m_Count++;
        }

        /// <summary>
        /// Returns the weighted average of the samples kept.
        /// </summary>
        public T GetValue()
        {
            T sum = m_Zero;
            float totalWeight = 0;
            // Only m_Count ages are visited, so a buffer that is only partly filled averages just
            // the samples it really holds.
            for (int age = 0; age < m_Count; age++)
            {
                // The newest sample sits just before m_Next; for example, with length 4 and m_Next
                // 1, age 0 reads index 0 and age 1 wraps to index 3.
                int index = (m_Next - 1 - age + m_History.Length) % m_History.Length;
                float weight = m_Weights[age];
                sum = m_Add(sum, m_Scale(m_History[index], weight));
                totalWeight += weight;
            }

            // Returns zero when nothing has been inserted or every weight used is 0, so there is
            // no division by zero.
            if (totalWeight <= 0)
                return m_Zero;

            return m_Scale(sum, 1f / totalWeight);
        }
    }
}
