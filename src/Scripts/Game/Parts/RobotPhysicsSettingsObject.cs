/*
 * Defines an asset holding one set of solver tuning values for live robots. The defaults are set
 * in the field initializer and can be edited in the inspector. Other code reads the values through
 * solverSettings, which returns the struct by value, so a caller's changes to that copy never
 * reach the asset.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Physics tuning of live robots.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Robot Physics Settings", fileName = "RobotPhysicsSettings")]
    public class RobotPhysicsSettingsObject : ScriptableObject
    {
        /// <summary>
        /// How many solver iterations a RoBit gets: bodies jointed to much heavier bodies lose iterations.
        /// </summary>
        [Serializable]
        public struct SolverSettings
        {
            [Tooltip("Solver iterations of a RoBit with no problematic neighbours")]
            public float maxIterations;

            [Tooltip("Step between the mass ratios tested (must be above 1)")]
            public float thresholdRatio;

            [Tooltip("Smallest neighbour/own mass ratio that counts as problematic")]
            public float minProblematicMassRatio;

            [Tooltip("Largest neighbour/own mass ratio tested")]
            public float maxProblematicMassRatio;

            [Tooltip("Iterations lost per problematic neighbour at each tested ratio")]
            public float lossMultiplier;
        }

        /// <summary>
        /// Defaults: 30 iterations, problematic ratios tested from 4 up to 64 in steps of 2, and
        /// one iteration lost per problematic neighbour at each tested ratio.
        /// </summary>
        [SerializeField]
        private SolverSettings m_SolverSettings = new SolverSettings()
        {
            maxIterations = 30,
            thresholdRatio = 2,
            minProblematicMassRatio = 4,
            maxProblematicMassRatio = 64,
            lossMultiplier = 1,
        };

        public SolverSettings solverSettings
        {
            get { return m_SolverSettings; }
        }
    }
}
