/*
 * Makes the human look at the first unfrozen robot, tracked through its biggest rigidbody, once it
 * comes within 25 units, until it moves beyond 30. The first approach also shows an intrigued face
 * for 1 second. Later approaches use gaze only, because useOnlyOnce is set. The reaction is
 * created in Init when already live, or when live mode turns on while active. It is finished when
 * live mode turns off.
 */
using BeauCast;
using BeauUtil;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanReactionToRobotBehaviour : HumanReactionBehaviour
    {
        #region Inspector

        [SerializeField] private HumanProximityReaction.Data m_Data = new HumanProximityReaction.Data
        {
            faceKey = HumanTypes.StaticFacialAnimationKey.Intrigued,
            reactDistance = 25,
            loseInterestDistance = 30
        };

        #endregion // Inspector

        /// <summary>
        /// Nullable, so Finish is skipped when no robot or rigidbody was found. Each LookForRobot
        /// that finds one overwrites it.
        /// </summary>
        private HumanProximityReaction? m_Reaction;
        
        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);
            
            if (Playspace.liveMode)
            {
                LookForRobot();
            }
        }

        private void Awake()
        {
            Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, LiveModeChanged);
        }

        private void LiveModeChanged(bool liveMode)
        {
            if (m_Active)
            {
                if (liveMode)
                {
                    LookForRobot();
                }
                else
                {
                    m_Reaction?.Finish();
                }
            }
        }

        private void LookForRobot()
        {
            // Only the first entry in unfrozenRobots is considered. With none, nothing is created.
            if (Singleton<RobotManager>.I.unfrozenRobots.Count > 0)
            {
                var rb = Singleton<RobotManager>.I.unfrozenRobots[0].FindBiggestRigidbody();

                if (rb)
                {
                    m_Reaction = HumanProximityReaction.Create(m_Data, rb.transform, m_Human, new HumanProximityReaction.FaceData
                    {
                        useOnlyOnce = true,
                        duration = 1f
                    }, m_Human.config.priorities.seeRobot);
                }
            }
        }
    }
}
