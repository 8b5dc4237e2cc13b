/*
 * Serves as the base for tutorial steps. Subclasses hook their events in OnStartListening and
 * OnStopListening and call Complete once their condition holds. The m_IsListening flag makes
 * starting and stopping idempotent, so each hook runs once per start and stop pair. Complete marks
 * the step done, stops listening and then raises onComplete. ResetObjective stops listening and
 * clears completion but does not start listening again, so the caller has to call StartListening.
 */
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using BeauUtil;
using TMPro;

namespace Lorbetor
{
    public abstract class TutorialObjective : MonoBehaviour
    {
        public delegate void EventDelegate(TutorialObjective inListener);

        [SerializeField, FormerlySerializedAs("m_Metadata")]
        private TutorialInstruction m_Instruction = null;
        [SerializeField]
        private TutorialObjectiveUnlocks m_Unlocks;

        private bool m_IsListening;

        public TutorialInstruction instruction
        {
            get { return m_Instruction; }
        }

        public TutorialObjectiveUnlocks unlocks
        {
            get { return m_Unlocks; }
        }

        public bool isComplete { get; private set; }

        public event EventDelegate onComplete;

        #region Unity Events

        /// <summary>
        /// Ensures subclasses unhook their message handlers when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            StopListening();
        }

        #endregion // Unity Events

        #region Control

        public virtual void ResetObjective()
        {
            if (m_IsListening)
            {
                StopListening();
            }
            isComplete = false;
        }

        protected void Complete()
        {
            // Handlers that fire again after completion cannot raise onComplete a second time.
            if (isComplete)
            {
                return;
            }

            isComplete = true;
            // Listening stops before the event is raised, so a handler that resets and restarts
            // the objective inside onComplete is not undone afterwards.
            StopListening();

            if (onComplete != null)
            {
                onComplete(this);
            }
        }

        #endregion // Control

        #region Listening

        public bool isListening
        {
            get { return m_IsListening; }
        }

        public void StartListening()
        {
            if (!m_IsListening)
            {
                m_IsListening = true;
                OnStartListening();
            }
        }

        protected abstract void OnStartListening();

        public void StopListening()
        {
            if (m_IsListening)
            {
                m_IsListening = false;
                OnStopListening();
            }
        }

        protected abstract void OnStopListening();

        #endregion // Listening
    }
}
