/*
 * Scripting component that lazily builds one System.Random for other components to share.
 * Initialization drops the old generator, so the next Generator call rebuilds it: from m_Seed when
 * nonzero, repeating the same sequence, or with an unseeded default when zero.
 */
using System;
using RuleScript;
using UnityEngine;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// A random number source for other components (an event list's shuffle). With a seed, it gives the same
    /// numbers each time the entity is initialized; with none, different ones.
    /// </summary>
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Logic/RS Random Generator")]
    [RSComponent("random-generator")]
    public sealed class RSRandomGenerator : RSComponent
    {
        #region Inspector

        [SerializeField, Tooltip("Seed of the numbers; 0 for a different seed each time")]
        private int m_Seed = 0;

        #endregion // Inspector

        [NonSerialized] private System.Random m_Random;

        public override void OnInitialized()
        {
            base.OnInitialized();
            // Clearing instead of building here means a seeded entity restarts its sequence on
            // each initialization.
            m_Random = null;
        }

        /// <summary>
        /// The random number generator.
        /// </summary>
        public System.Random Generator()
        {
            if (m_Random == null)
                m_Random = m_Seed != 0 ? new System.Random(m_Seed) : new System.Random();
            return m_Random;
        }
    }
}
