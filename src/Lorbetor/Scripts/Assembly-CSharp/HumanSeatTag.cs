/*
 * HumanSeatTag ties a collider to the human that owns it, and SeatTriggerZone uses that link to
 * make humans sit while their tagged collider is inside the zone. On entry the zone adds a
 * temporary Sit leg state at the human's sitting priority and keeps the handle per human. On exit
 * the state is removed but the handle stays in the dictionary, so a later entry passes it to
 * ReplaceState instead of adding a new state. Disabling the zone, or live mode being about to turn
 * off, removes every held state and empties the dictionary.
 */
using System.Collections.Generic;
using BeauCast;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanSeatTag : MonoBehaviour
    {
        #region Inspector

        public HumanAdultController human { get; private set; }

        public void Init(HumanAdultController inHuman)
        {
            human = inHuman;
        }

        #endregion // Inspector
    }
    
    public class SeatTriggerZone : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// One leg-state handle per human that has entered. Entries are not removed on exit, only
        /// in the bulk cleanup below.
        /// </summary>
        private Dictionary<HumanAdultController, StateArbiter<LegAnimationKey>.Handle> m_Handles =
            new Dictionary<HumanAdultController, StateArbiter<LegAnimationKey>.Handle>();

        private void Awake()
        {
            Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeWillChange, liveMode =>
            {
                // When live mode is about to turn on, toggling an enabled zone off and on runs
                // OnDisable, which releases and forgets every handle before play starts.
                if (liveMode)
                {
                    if (enabled)
                    {
                        enabled = false;
                        enabled = true;
                    }
                }
                else
                {
                    foreach (var handle in m_Handles)
                    {
                        if (handle.Key != null && handle.Key.Controllers.legsController != null)
                        {
                            handle.Key.Controllers.legsController.RemoveState(handle.Value);
                        }
                    }
                    
                    m_Handles.Clear();
                }
            });
        }

        private void OnTriggerEnter(Collider inCollider)
        {
            // A collider without a HumanSeatTag yields null here, and the Unity bool test below
            // then skips it.
            var human = inCollider?.GetComponent<HumanSeatTag>()?.human;

            if (human)
            {
                // A human seen before reuses its stored handle, so each human holds at most one
                // handle in this zone.
                if (m_Handles.TryGetValue(human, out var legsHandle))
                {
                    human.Controllers.legsController.ReplaceState(LegAnimationKey.Sit, legsHandle);
                }
                else
                {
                    human.Controllers.legsController.AddTemporaryState(LegAnimationKey.Sit, out legsHandle,
                        human.config.priorities.sitting);
                    m_Handles[human] = legsHandle;
                }
            }
        }

        private void OnTriggerExit(Collider inCollider)
        {
            var human = inCollider?.GetComponent<HumanSeatTag>()?.human;

            if (human)
            {
                if (m_Handles.TryGetValue(human, out var legsHandle))
                {
                    human.Controllers.legsController.RemoveState(legsHandle);
                }
            }
        }

        /// <summary>
        /// Releases the Sit state of every tracked human whose legs controller still exists, then
        /// forgets them all, so re-enabling starts from an empty map.
        /// </summary>
        private void OnDisable()
        {
            foreach (var handle in m_Handles)
            {
                if (handle.Key != null && handle.Key.Controllers.legsController != null)
                {
                    handle.Key.Controllers.legsController.RemoveState(handle.Value);
                }
            }
            
            m_Handles.Clear();
        }

        #endregion // Inspector
    }
}
