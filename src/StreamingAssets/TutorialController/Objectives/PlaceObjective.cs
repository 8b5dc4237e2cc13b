/*
 * Completes a tutorial step when the player drops a robot whose placement metadata matches a
 * configured inventory set, counting matches until a required number is reached. If attachment is
 * not required, every matching drop counts, and completion runs through Routine.StartCall, which
 * checks at that point that the dropped robot was not recycled. If attachment is required, a drop
 * only records the robot's first part. The count then rises when a merge edit is reported for the
 * robot that part belongs to, so a matching drop must happen before a merge can count.
 */
using System;
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using BeauCast;
using TMPro;

namespace Lorbetor
{
    public class PlaceObjective : TutorialObjective
    {
        [SerializeField] private InventoryIDSet m_Items = null;
        [SerializeField] private int m_RequiredCount = 1;
        [SerializeField] private bool m_RequireAttached = true;

        /// <summary>
        /// OnMerge reads this part's robot at the moment of the merge, so it keeps the part rather
        /// than the dropped robot.
        /// </summary>
        [NonSerialized] private Part m_PlacedPart;
        [NonSerialized] private int m_Count;

        public override void ResetObjective()
        {
            base.ResetObjective();
            m_Count = 0;
            m_PlacedPart = null;
        }

        #region Listening

        protected override void OnStartListening()
        {
            Messenger.Root.Register<RobotManager.Message.DropArgs>(RobotManager.Message.RobotDropped, OnPlace);

            // OnStopListening checks the same flag, so the merge handler is only deregistered when
            // it was registered.
            if (m_RequireAttached)
            {
                Messenger.Root.Register<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, OnMerge);
            }
        }

        protected override void OnStopListening()
        {
            // Root can already be gone during teardown, since OnDestroy also stops listening.
            if (Messenger.Root != null)
            {
                Messenger.Root.Deregister<RobotManager.Message.DropArgs>(RobotManager.Message.RobotDropped, OnPlace);

                if (m_RequireAttached)
                {
                    Messenger.Root.Deregister<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, OnMerge);
                }
            }
        }

        private void OnPlace(RobotManager.Message.DropArgs inArgs)
        {
            InventoryMetadata metadata = inArgs.placeMetadata;
            if (metadata && Evaluate(metadata))
            {
                m_PlacedPart = inArgs.robot.parts[0];
                // When attachment is required, the count is left to OnMerge.
                if (!m_RequireAttached)
                {
                    m_Count++;
                }
                // With m_RequiredCount 2 and no attachment, the first matching drop gives a count
                // of 1 and the second gives 2, which completes.
                if (m_Count >= m_RequiredCount && !m_RequireAttached)
                {
                    Routine.StartCall(() => {
                        if (!inArgs.robot.isRecycled)
                            Complete();
                    });
                }
            }
        }

        private void OnMerge(RobotManager.Message.EditArgs inArgs)
        {
            // Merges into any robot other than the one holding the recorded part are ignored.
            if (inArgs.HasEdits(Robot.EditMask.Merge) && m_PlacedPart != null && inArgs.robot == m_PlacedPart.robot)
            {
                m_Count++;
                if (m_Count >= m_RequiredCount)
                {
                    Complete();
                }
            }
        }

        protected virtual bool Evaluate(IInventoryMetadata inMetadata)
        {
            // A match needs the same inventoryId and an id found in the set's ids array.
            // Subclasses can override this to change which drops match.
            return inMetadata != null && inMetadata.inventoryId == m_Items.inventoryId && Array.IndexOf(m_Items.ids, inMetadata.id) != -1;
        }

        #endregion // Listening
    }
}
