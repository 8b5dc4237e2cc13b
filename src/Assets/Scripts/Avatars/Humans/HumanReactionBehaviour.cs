/*
 * Abstract base for a Human's reaction behaviours: Init hands each subclass its controller and
 * switches the behaviour on, giving subclasses shared state to check before reacting.
 */
using BeauCast;
using BeauRoutine;
using BeauUtil;
using static Lorbetor.Playspace;
using UnityEngine;

namespace Lorbetor.Humans {
    /// <summary>
    /// Unity component that represents some set of reactions a Human may have based on player actions
    /// </summary>
    public abstract class HumanReactionBehaviour : MonoBehaviour {
        protected HumanAdultController m_Human;
        /// <summary>
        /// Stays false until Init runs, so a subclass can tell whether it has been given a
        /// controller yet.
        /// </summary>
        protected bool m_Active = false;

        /// <summary>
        /// Initializes this Behaviour
        /// </summary>
        /// <param name="inHuman">Human Controller</param>
        public virtual void Init(HumanAdultController inHuman) {
            m_Human = inHuman;
            m_Active = true;
        }

    }
}
