/*
 * Runs the world's shutdown sequence. It starts when the penalty-limit message arrives, or when a
 * human raises an event during live mode that is handed to OnEnterShutdownMode. That call
 * broadcasts a message and starts a master routine, which launches looping coroutines that steer
 * human gaze, searching, waking and shutdown, and report meter progress and bar visibility to
 * registered observers. All routines share the human list, filled by Cook or by the preload
 * coroutine, and the observer list, filled by registration messages. Every started routine is
 * stored in one list, so leaving live mode can stop them all, and an empty list means shutdown has
 * not started.
 */
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Cooking;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Scripting;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class ShutdownManager : MonoBehaviour, IPreloader, ICookable
    {

        public static class Message {
            public static readonly MsgType OnEnterShutdownMode = MsgType.Declare("ShutdownManager.EnterShutdownMode");
            public static readonly MsgType<IShutdownObserver> RegisterObserver = MsgType.Declare<IShutdownObserver>("ShutdownManager.RegisterObserver");
        }

        #region Inspector
        /// <summary>
        /// Set only by Cook; Preload skips its coroutine path once this is true.
        /// </summary>
        [SerializeField][ReadOnly]
        private bool m_IsCooked;
        [SerializeField][ReadOnly]
        private List<HumanAdultController> m_Humans;
        /// <summary>
        /// Holds the master routine and each child it starts; a Count of zero is what lets
        /// OnEnterShutdownMode start shutdown again.
        /// </summary>
        List<Routine> m_Routines = new List<Routine>();
        List<IShutdownObserver> m_Observers = new List<IShutdownObserver>();
        Routine m_PenaltyLimitRoutine;
        #endregion

        private Messenger m_Messenger;

        public int preloadPriority => 0;

        private void Awake()
        {
            // Registration goes straight to List.Add, so an observer registered twice receives
            // every callback twice.
            m_Messenger = Messenger.Require(this)
                .Register<IShutdownObserver>(Message.RegisterObserver, m_Observers.Add)
                .Register(Lorbetor.Penalty.PenaltyManager.Message.PenaltyLimitReached, OnEnterShutdownMode)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnLiveModeChanged(bool inLive)
        {
            // Leaving live mode stops every shutdown routine, so the next live session starts with
            // an empty list.
            if (!inLive)
                ResetRoutines();
            foreach (HumanAdultController human in m_Humans ?? new List<HumanAdultController>())
            {
                // The listener is always removed before it may be re-added, so repeated live
                // toggles never stack duplicate subscriptions; it stays attached only while live.
                human.RSEvent.RemoveListener(OnHumanEvent);
                if (inLive)
                    human.RSEvent.AddListener(OnHumanEvent);
            }
        }

        private void OnHumanEvent(RSEventData inEvent)
        {
            inEvent.Match(OnEnterShutdownMode, null, null);
        }

        private void OnEnterShutdownMode()
        {
            // The broadcast happens on every call, even while shutdown is already running; only
            // the routine start below is guarded.
            m_Messenger.Broadcast(Message.OnEnterShutdownMode);
            // if we're not in shutdown mode yet, enter it
            if (m_Routines.Count == 0)
            {
                // Whichever of the master and its children is added first, the list is non-empty
                // after this call, so later triggers only rebroadcast until ResetRoutines clears
                // it.
                m_Routines.Add(Routine.Start(this.ShutdownRoutine()));
            }
        }

        private void ResetRoutines()
        {
            m_PenaltyLimitRoutine.Stop();
            m_Routines.ForEach(a => a.Stop());
            m_Routines.Clear();
        }

        /// <summary>
        /// Makes the nearest untried human stare at the first unfrozen robot for a second, and
        /// shuts down the first one who then sees or touches it. Humans who fail leave the
        /// candidate list until all have failed, then the list refills and the cycle repeats.
        /// Example: with humans 3, 8 and 20 units away, the 3-unit one stares first; if it fails,
        /// the 8-unit one is tried next.
        /// </summary>
        private IEnumerator PutFirstHumanInShutdownMode()
        {
            var robots = RobotManager.I.unfrozenRobots;

            // if we ever have more than 1 robot in the world this implicit assumption will break
            if (robots.Count == 0)
            {
                yield break;
            }
            if (m_Humans.Count == 0)
            {
                yield break;
            }
            Rigidbody robit = robots[0].FindBiggestRigidbody();
            if (robit != null)
            {
                // start repeatedly picking the closest human to the robit until we see the robot
                List<HumanAdultController> candidateHumans = new List<HumanAdultController>(m_Humans);
                while (true)
                {
                    // Re-read on every pass because the robot may have moved during the one-second
                    // wait.
                    Vector3 lorbetorPosition = robit.transform.position;
                    // if all the humans are too far away and unable to stare, reset the candidate list to try again
                    if (candidateHumans.Count == 0)
                    {
                        candidateHumans = new List<HumanAdultController>(m_Humans);
                    }
                    var closestHuman = candidateHumans
                        .OrderBy(human => Vector3.Distance(human.IOBehaviours.body.rigidbodies.headRb.transform.position, lorbetorPosition))
                        .FirstOrDefault();
                    // The stare has infinite duration and this routine never removes it.
                    closestHuman.Controllers.gazeController.AddTemporaryState(HumanTypes.StareKey.Robot, float.PositiveInfinity, 1.1f, StateArbiter.Priority.Highest);
                    yield return Routine.WaitSeconds(1);
                    // Touching the robot counts the same as seeing it.
                    bool sawTheRobot = HumanUtils.CanSeeRobot(closestHuman) || closestHuman.robotContactDetector.IsDirty();
                    if (sawTheRobot)
                    {
                        closestHuman.StartShutDown();
                        break;
                    }
                    else
                    {
                        candidateHumans.Remove(closestHuman);
                    }
                }
            }
        }

        private IEnumerator ShutdownRoutine()
        {
            m_Routines.Add(Routine.Start(this.PutFirstHumanInShutdownMode()));
            m_Routines.Add(Routine.Start(this.HandleMeter()));
            m_Routines.Add(Routine.Start(this.ProximityCheck()));
            m_Routines.Add(Routine.Start(this.BystandersPassiveSearching()));
            m_Routines.Add(Routine.Start(this.SetUIVisibility()));
            // Search recruitment and waking are held back five seconds; the other five children
            // start at once.
            yield return Routine.WaitSeconds(5);
            m_Routines.Add(Routine.Start(this.MakeHumansSearch()));
            m_Routines.Add(Routine.Start(this.WakeUpRoutine()));
        }

        private IEnumerator WakeUpRoutine()
        {
            System.Random rand = new System.Random();
            foreach (HumanAdultController human in m_Humans)
            {
                human.StopSleeping();
                // The 0.5 added on top of the random part sets the stagger between humans waking.
                float separation = RNG.NextFloat(rand, 1.5f) + 0.5f;
                yield return Routine.WaitSeconds(separation);
            }
        }

        /// <summary>
        /// Handles the meter that shows how close we are to shutting the robot down.
        /// Handles progress and reset logic, the UI does its own lerping.
        /// </summary>
        private IEnumerator HandleMeter()
        {
            // This is a lazy LINQ query, so every enumeration in the loop below repeats the prefab
            // lookup.
            IEnumerable<RSRobotTriggerVolume> triggers = RSSystem.Instance(this).Entities.Lookup.EntitiesWithPrefab("Trigger_ResetPlayer")
                .Select(a => a?.GetRSComponent<RSRobotTriggerVolume>())
                .Where(a => a != null);

            int duration = 5;
            float currentValue = 0f;
            while (true)
            {
                // Clamp01 caps each active trigger at 1, so the sum counts occupied triggers
                // rather than objects inside them.
                float inRange = triggers.Where(a => a.gameObject.activeInHierarchy)
                    .Select(a => Mathf.Clamp01(a.ObjectCount()))
                    .Sum();
                if (inRange > 0)
                {
                    // The square root gives diminishing returns: one occupied trigger fills the
                    // meter in 5 seconds, four triggers give progress 2 and fill it in 2.5
                    // seconds.
                    float effectiveProgress = Mathf.Sqrt(inRange);
                    currentValue += effectiveProgress * Time.deltaTime / duration;
                    m_Observers.ForEach(a => {
                        a?.ShutdownProgressChanged(currentValue);
                    });
                    if (currentValue > 1f)
                    {
                        var startTime = Time.time;
                        var skipReset = false;
                        // fade the screen for half a second
                        while(Time.time - startTime < 0.5f)
                        {
                            yield return null;
                            // Any frame of the half-second fade spent outside live mode sets the
                            // skip flag, even if live mode returns before the fade ends.
                            skipReset |= !Playspace.liveMode;
                        }

                        // if we turned off the robot before the fade finished, dont reset playspace
                        if (!skipReset && Playspace.liveMode)
                        {
                            // Posts an audio event by numeric id, waits one second, then turns
                            // live mode off.
                            Beaudio.AudioEngine.PostEvent(-423541555, null, default(Beaudio.AudioEventFlags));
                            yield return new WaitForSeconds(1);
                            Playspace.SetLiveMode(false, true);
                        }
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Sets the UI visibility based on whether any of the humans are in shutdown mode
        /// </summary>
        private IEnumerator SetUIVisibility()
        {
            // Observers learn that shutdown mode has started straight away, before any bar is
            // shown.
            m_Observers.ForEach( a =>
            {
                a?.EnterShutdownMode();
            });

            // if we havent seen anyone, dont show the UI bar since we're okay
            yield return Routine.WaitCondition(() => m_Humans.Any(a => a.isActivelyInShutdownMode), 0);
            // loop to hide/show the UI
            while (true)
            {
                m_Observers.ForEach(a => {
                    a?.ShowShutdownBar();
                });
                // wait for everyone to be safe again
                yield return Routine.WaitCondition(() => !m_Humans.Any(a =>
                    a.isActivelyInShutdownMode
                    || a.isUnconscious
                    ), 0);
                yield return Routine.WaitSeconds(1);
                // if, after a second they're still down, dont hide the UI yet
                if (!m_Humans.Any(a => a.isActivelyInShutdownMode))
                {
                    m_Observers.ForEach(a =>
                    {
                        a?.HideShutdownBar();
                    });
                }

                // wait for bystanders to see us again

                yield return Routine.WaitCondition(() => m_Humans.Any(a =>
                    a.isActivelyInShutdownMode
                    || a.isUnconscious
                    ), 0);
            }
        }

        private IEnumerator BystandersPassiveSearching()
        {
            // Checks the active-shutdown flag, while the pick below filters on isInShutdownMode, a
            // separate property.
            bool NoOneShutdown()
            {
                foreach (var human in m_Humans)
                {
                    if (human.isActivelyInShutdownMode)
                    {
                        return false;
                    }
                }
                return true;
            };

            while (true)
            {
                yield return Routine.WaitCondition(NoOneShutdown, 0);


                float lastTime = Time.time;

                // Requires four quiet seconds, sampled every half second; a sample that finds
                // someone actively shutting down restarts the timer. Example: a sighting at 2.5
                // seconds pushes the earliest pick to 6.5 seconds.
                while (Time.time - lastTime < 4)
                {
                    yield return Routine.WaitSeconds(.5f);

                    if (!NoOneShutdown())
                    {
                        lastTime = Time.time;
                    }
                }

                // If no idle human can see the robot, the loop goes back to waiting for the next
                // quiet period.
                var humanToShutDown = m_Humans.FirstOrDefault(a => !a.isInShutdownMode && HumanUtils.CanSeeRobot(a));
                if (humanToShutDown != null)
                {
                    humanToShutDown.StartShutDown();
                }
            }
        }

        IEnumerator MakeHumansSearch()
        {
            float waitTime = 5;
            float startTime = Time.time;
            // while were still operational, make some humans search
            while (true)
            {
                // Waits five seconds before every attempt, including the first.
                yield return Routine.WaitSeconds(waitTime);
                // Both queries are lazy and are re-evaluated on each attempt against the current
                // human states.
                var searchinghumans = m_Humans.Where(a => a.isSearching || a.isInShutdownMode);
                var activehumans = m_Humans.Where(a => !a.isInShutdownMode && !a.isSearching);

                // if its the first 10 seconds, only search with people who are standing
                if (Time.time - startTime < 10f)
                {
                    activehumans = activehumans.Where(a => a.isStanding);
                }

                // Picks the first idle human whose pelvis is within 30 units of someone already
                // searching or in shutdown, recruiting at most one per round.
                var newSearcher = activehumans
                    .FirstOrDefault(stander => searchinghumans.Any(searcher =>
                        Vector3.Distance(stander.IOBehaviours.body.rigidbodies.pelvisRb.position, searcher.IOBehaviours.body.rigidbodies.pelvisRb.position) < 30f));
                // Unity's implicit bool conversion treats a missing or destroyed controller as
                // false.
                if (newSearcher)
                {
                    newSearcher.StartSearching();
                }
            }
        }

        private IEnumerator ProximityCheck()
        {
            // Lazy; Count and each Any below re-enumerate the current unfrozen robots' roBits.
            var robits = RobotManager.I.unfrozenRobots.SelectMany(a => a.roBits);
            if (robits.Count() == 0)
            {
                yield break;
            }
            // Checked only after a full pass, so the loop runs until the human list is empty.
            while (m_Humans.Count > 0)
            {
                yield return null;
                foreach (HumanAdultController human in m_Humans.Where(a => !a.isInShutdownMode))
                {
                    // Spreads checks so that a pass over all humans takes about one second; with 4
                    // humans each waits 0.25 seconds.
                    yield return Routine.WaitSeconds(1f / m_Humans.Count);
                    // Only humans within 10 units of any roBit are tested, and then only sight or
                    // contact triggers searching.
                    if (robits.Any(robit => Vector3.Distance(human.IOBehaviours.body.rigidbodies.pelvisRb.position, robit.transform.position) < 10f))
                    {
                        bool sawRobit = HumanUtils.CanSeeRobot(human) || human.robotContactDetector.IsDirty();
                        if (sawRobit)
                        {
                            human.StartSearching();
                        }
                    }
                }
            }
        }

        public CookFlags CookOptions(int inLayer)
        {
            return default(CookFlags);
        }

        public int CookLayerMask()
        {
            // Cooks on layer 0 only.
            return (1 << 0);
        }

        public bool IsCooked(int inLayer)
        {
            return m_IsCooked;
        }

        public void Cook(int inLayer)
        {
            // Captures every HumanAdultController in the scene at cook time, active or not.
            m_Humans = GameObject.FindObjectsOfType<HumanAdultController>().ToList();
            m_IsCooked = true;
        }

        public Future<bool> Preload(MonoBehaviour inHost)
        {
            if (!m_IsCooked)
            {
                // Without cooked data, the human list is built by the coroutine below and the
                // returned future completes when it finishes.
                return Future.CreateLinked<bool>(Preload, inHost);
            }

            var future = Future.Create<bool>();
            future.Complete(true);
            return future;
        }

        private IEnumerator Preload(Future<bool> inFuture)
        {
            var system = RSSystem.Instance(this);

            var humans = system.Entities.Lookup.AllEntities().Select((a) => a.GetRSComponent<RSHuman>()?.human);
            // Unlike Cook, this path keeps only humans whose objects are active in the hierarchy.
            m_Humans = humans.Where(a => a != null && a.gameObject.activeInHierarchy).ToList();

            // Waits one frame before reporting that preloading is complete.
            yield return null;

            inFuture.Complete(true);
        }
    }
}
