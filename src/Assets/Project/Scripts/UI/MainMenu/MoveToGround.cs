/*
 * Drops the current part selection so its lowest collider sits at the height of the active build
 * zone, and offers this as a button action that is enabled only when the move is allowed. The
 * static method wraps the change in a build edit. It prepares the edit, builds a temporary robot
 * from the selection, aligns it to world axes around the primary part, and moves it vertically. It
 * then merges the parts back into the original robot when needed and commits. The component
 * rechecks eligibility on selection and robot messages and refreshes the button only when the
 * answer changes.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public class MoveToGround : MonoBehaviour
    {
        static public void MoveSelectionToGround()
        {
            RobotManager robotMgr = RobotManager.I;
            robotMgr.TryPrepareBuildEdit();
            PartSelection selection = robotMgr.partSelection;

            if (selection.count == 0)
            {
                return;
            }

            BuildZone zone = Playspace.activeBuildZone;
            // With no active build zone, the ground is taken as world height 0.
            Vector3 buildZonePosition = zone != null ? zone.transform.position : Vector3.zero;

            // The last selected part is the primary one. Its robot is read before the temporary
            // robot is built, so it refers to the original robot.
            Part primaryPart = selection.objects[selection.count - 1];
            Robot primaryRobot = primaryPart.robot;

            bool selectionWasPurelyFloating = false;
            Robot tempRobot = selection.BuildSelectionRobot(ref selectionWasPurelyFloating);
            tempRobot.AlignToWorldAxes(primaryPart);
            Bounds colliderBounds = RobotUtil.CalculateWorldColliderBounds(tempRobot.parts);
            // The offset is zone height minus the lowest collider point: with the zone at y 0 and
            // bounds min y 0.3, the robot moves down by 0.3 so its bottom rests on the zone.
            tempRobot.cachedTransform.Translate(new Vector3(0, buildZonePosition.y - colliderBounds.min.y, 0), Space.World);

            // When the selection was built into a separate robot, its parts are split back into
            // the primary part's robot.
            if (primaryRobot != tempRobot)
            {
                tempRobot.SplitPartsToRobot(primaryRobot, tempRobot.parts);
            }
            // The zone is revalidated and the gizmo updated to the new positions before the edit
            // is committed.
            zone?.Validate();
            TransformGizmo.I?.activeControl?.UpdateGizmo();
            robotMgr.TryCommitBuildEdit();
        }

        [SerializeField]
        private BadgedButtonItem m_Button = null;

        private Messenger m_Messenger;
        private RobotManager m_RobotMgr;
        
        public bool canMove { get; private set; }

        private void Awake()
        {
            m_RobotMgr = RobotManager.I;
            m_Messenger = Messenger.Require(this)
                .Register(SelectionBase<Part>.Message.VisibleChanged, ValidateCanMove)
                .Register(SelectionBase<Part>.Message.SelectionChanged, ValidateCanMove)
                .Register(RobotManager.Message.CanSaveChanged, ValidateCanMove)
                .Register(RobotManager.Message.RobotPickedUp, ValidateCanMove)
                .Register(RobotManager.Message.RobotDropped, ValidateCanMove);

            ValidateCanMove();

            // The button's validate callback reads the cached canMove, so it reflects the most
            // recent ValidateCanMove result.
            m_Button.validate += (IBadgedItem _) => canMove;
        }

        private void ValidateCanMove()
        {
            PartSelection selection = m_RobotMgr.partSelection;

            // Moving is allowed only when the selection is visible, non-empty and not held, and
            // the robot manager can save.
            bool bNewValue = selection.isVisible && selection.count != 0 && !selection.IsHeld() && m_RobotMgr.canSave;
            // The button is revalidated only on a change, not on every message.
            if (bNewValue != canMove)
            {
                canMove = bNewValue;
                m_Button.ValidateItem();
            }
        }

        public void Invoke()
        {
            MoveSelectionToGround();
        }
    }
}
