/*
 * Gives the human one proximity reaction per dangerous robot part: a nervous sweat at 8 units,
 * ending beyond 12, at the seeBlade priority. Reactions are created in Init when already in live
 * mode, or when live mode turns on while the behaviour is active. They are finished and discarded
 * when it turns off. BladeFinder caches its part scan per frame time, so every human asking in the
 * same frame shares one scan.
 */
using System.Collections.Generic;
using System.Linq;
using Algebraic;
using BeauCast;
using BeauUtil;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanReactionToBladesBehaviour : HumanReactionBehaviour
    {
        private void Awake()
        {
            Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, LiveModeChanged);
        }

        #region Human Behaviour

        [SerializeField] private HumanProximityReaction.Data m_ReactionData = new HumanProximityReaction.Data
        {
            faceKey = HumanTypes.StaticFacialAnimationKey.NervousSweat,
            reactDistance = 8,
            loseInterestDistance = 12
        };

        private List<HumanProximityReaction> m_Reactions = new List<HumanProximityReaction>();

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);

            if (Playspace.liveMode)
            {
                LookForBlades();
            }
        }

        private void LiveModeChanged(bool inLiveMode)
        {
            // Live mode changes are ignored unless m_Active is set.
            if (m_Active)
            {
                if (inLiveMode)
                {
                    LookForBlades();
                }
                else
                {
                    foreach (var proximityReaction in m_Reactions)
                    {
                        proximityReaction.Finish();
                    }
                    
                    m_Reactions.Clear();
                }
            }
        }

        /// <summary>
        /// Appends a new reaction per blade found. Existing entries in m_Reactions are left in
        /// place.
        /// </summary>
        private void LookForBlades()
        {
            foreach (var blade in BladeFinder.FindBlades(Time.time))
            {
                m_Reactions.Add(HumanProximityReaction.Create(m_ReactionData, blade, m_Human, new HumanProximityReaction.FaceData
                {
                    useOnlyOnce = false,
                    duration = OptionUtil.None
                }, m_Human.config.priorities.seeBlade));
            }
        }

        #endregion // Human Behaviour

        private static class BladeFinder
        {
            private static List<Part> m_Blades        = new List<Part>();
            /// <summary>
            /// Starts at -1 so that the first call always scans, since Time.time is never negative.
            /// </summary>
            private static float              m_LastTimeUpdated = -1;

            public static IEnumerable<Transform> FindBlades(float time)
            {
                // Repeated calls with the same time reuse the list. For example, three humans
                // initialising at time 12.5 trigger one scan, and the other two reuse its result.
                if (m_LastTimeUpdated == time)
                {
                    // The query is deferred and reads the shared static list. Callers must
                    // enumerate it before a call with a new time clears the list. Parts with no
                    // roBit or transform are skipped.
                    return m_Blades.Where(a => a.roBit?.transform != null)
                        .Select(a => a.roBit.transform);
                }

                m_LastTimeUpdated = time;
                
                m_Blades.Clear();
                
                // Refills the shared list with every part whose metadata marks it as dangerous.
                Singleton<RobotManager>.I.FindParts(a => a.metadata.isDangerous, m_Blades, false);

                return m_Blades.Where(a => a.roBit?.transform != null)
                    .Select(a => a.roBit.transform);
            }
        }
    }
}
