/*
 * Fires announce themselves through HumanFireReactionTag, which stays in a static registry while
 * enabled. Every HumanReactionToFireBehaviour is kept in a second static set from Awake to
 * OnDestroy. A fire that registers during live mode is pushed straight to every behaviour. A
 * behaviour that initialises in live mode, or sees live mode turn on while active, adds a reaction
 * for every registered fire. Turning live mode off finishes and clears all of that behaviour's
 * reactions. Deregistering a fire only removes it from the registry, so reactions already created
 * for it keep running until then.
 */
using System.Collections.Generic;
using Algebraic;
using BeauCast;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanFireReactionTag : MonoBehaviour
    {
        private void OnEnable()
        {
            HumanReactionToFireBehaviour.Register(this);
        }

        private void OnDisable()
        {
            HumanReactionToFireBehaviour.Deregister(this);
        }
    }
    
    public class HumanReactionToFireBehaviour : HumanReactionBehaviour
    {
        [SerializeField] private HumanProximityReaction.Data m_ReactionData = new HumanProximityReaction.Data
        {
            faceKey = HumanTypes.StaticFacialAnimationKey.NervousSweat,
            reactDistance = 8,
            loseInterestDistance = 12
        };

        /// <summary>
        /// Static registries shared by all instances. Being sets, they ignore a tag or behaviour
        /// that is added twice.
        /// </summary>
        private static HashSet<HumanFireReactionTag> s_Fires = new ();
        
        private static HashSet<HumanReactionToFireBehaviour> s_Behaviours = new ();

        private List<HumanProximityReaction> m_Reactions = new ();
        
        private void Awake()
        {
            s_Behaviours.Add(this);
            Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, LiveModeChanged);
        }

        private void OnDestroy()
        {
            s_Behaviours.Remove(this);
        }

        public static void Register(HumanFireReactionTag fire)
        {
            s_Fires.Add(fire);

            if (Playspace.liveMode)
            {
                // Every behaviour in the set receives the fire, whatever its m_Active state.
                foreach (var behaviour in s_Behaviours)
                {
                    behaviour.AddFire(fire);
                }
            }
        }

        public static void Deregister(HumanFireReactionTag humanFireReactionTag)
        {
            s_Fires.Remove(humanFireReactionTag);
        }

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);

            if (Playspace.liveMode)
            {
                foreach (var b in s_Fires)
                {
                    AddFire(b);
                }
            }
        }

        private void LiveModeChanged(bool inLiveMode)
        {
            if (m_Active)
            {
                if (inLiveMode)
                {
                    foreach (var fireTag in s_Fires)
                    {
                        AddFire(fireTag);
                    }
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

        private void AddFire(HumanFireReactionTag fire)
        {
            // The reaction follows the tag's transform every frame, so a moving fire is tracked.
            // It uses nervous sweat at 8 and 12 by default, with the seeFire priority.
            m_Reactions.Add(HumanProximityReaction.Create(m_ReactionData, fire.transform, m_Human,
                new HumanProximityReaction.FaceData
                {
                    useOnlyOnce = false,
                    duration = OptionUtil.None
                }, m_Human.config.priorities.seeFire));
        }
    }
}
