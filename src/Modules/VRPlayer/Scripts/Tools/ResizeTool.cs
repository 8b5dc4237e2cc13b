/*
 * Resizes a held part with both hands. Start records the part's size and the hands' span in the
 * part's axes, opens a build edit and runs ResizeRoutine on the hand. Each frame the routine
 * compares the span with the start span, locks onto the first resizable axis moved past a
 * threshold, and sets that axis to the start size plus the rounded change. End stops the routine,
 * commits the edit (or waits until no robot is held), and broadcasts Ended; Started and Resized
 * tell listeners the resizer and axis.
 */
using System.Collections;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Two-handed resize in VR: with both hands on the same part, pulling the hands apart
    /// (or pushing them together) along one of the part's axes resizes it in whole grid units.
    /// </summary>
    public sealed class ResizeTool : VRTool
    {
        static public class Message
        {
            /// <summary>
            /// A part being resized: the axis being changed (-1 while none is) and its size.
            /// </summary>
            public struct Args
            {
                public ResizerBase resizer;
                public int axis;
                /// <summary>
                /// Read from the resizer when the args are built, so it is the size at that moment.
                /// </summary>
                public Vector3Int size;

                public Args(ResizerBase inResizer, int inAxis)
                {
                    resizer = inResizer;
                    axis = inAxis;
                    size = inResizer.size;
                }
            }

            static public readonly MsgType<Args> Started = MsgType.Declare<Args>("ResizeTool.Started").Immediate().Discard();
            static public readonly MsgType<Args> Resized = MsgType.Declare<Args>("ResizeTool.Resized").Immediate().Discard();
            static public readonly MsgType Ended = MsgType.Declare("ResizeTool.Ended").Immediate().Discard();
        }

        /// <summary>
        /// How far, in units of robot scale, the span must change along an axis before that axis
        /// locks.
        /// </summary>
        private const float k_AxisThreshold = 0.5f;

        private Part m_Part;
        private Robot m_Robot;
        /// <summary>
        /// These baselines drive every frame's size, rather than the last frame's result, so
        /// rounding never accumulates.
        /// </summary>
        private Vector3Int m_StartSize;
        private Vector3 m_StartSpan;
        /// <summary>
        /// Stays -1 until an axis locks; once locked, it stays locked until the tool ends.
        /// </summary>
        private int m_Axis = -1;
        private Routine m_Routine;

        public override VRToolType toolType { get { return VRToolType.Resize; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.resizeToolUI;
        }

        /// <summary>
        /// Returns if the given hand can resize the part that the other hand holds:
        /// it holds or hovers that same (resizable, editable) part.
        /// </summary>
        static public bool CanResize(VRHandBase inOtherHand, VRHandBase inHand)
        {
            if (inOtherHand == null || inHand == null || inOtherHand == inHand)
                return false;

            RobotUtil.GetHeldRobotAndPart(inOtherHand, out Robot robot, out Part part);
            if (robot == null || part == null || part.resizer == null || !robot.isEditable)
                return false;

            Part handPart = null;
            // A full hand counts by the part it holds and an empty one by the part it hovers. With
            // neither, handPart stays null and the check fails.
            if (!inHand.isEmpty)
            {
                RobotUtil.GetHeldRobotAndPart(inHand, out Robot _, out handPart);
            }
            else if (inHand.hoveringInteractable)
            {
                handPart = inHand.hoveringInteractable.GetComponentInParent<Part>();
            }

            return handPart == part;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);

            RobotUtil.GetHeldRobotAndPart(inHand, out m_Robot, out m_Part);
            // Without a resizable part or a second hand, no edit is opened and no routine runs, so
            // End skips the commit.
            if (m_Part == null || m_Part.resizer == null || inHand.otherHand == null)
                return;

            // Opened here and closed in End, so the whole resize is a single edit.
            Singleton<RobotManager>.I.TryPrepareBuildEdit();

            m_StartSize = m_Part.resizer.size;
            m_StartSpan = GetLocalSpan();
            m_Axis = -1;

            Messenger.Root.Broadcast(Message.Started, new Message.Args(m_Part.resizer, m_Axis));
            // Replace stops any routine left in this handle and runs the new one on the hand.
            m_Routine.Replace(inHand, ResizeRoutine());
        }

        public override void End()
        {
            // Only running when Start got past its checks.
            if (m_Routine)
            {
                m_Routine.Stop();
                RobotManager manager = Singleton<RobotManager>.I;
                // If the commit can't happen now, it is retried once no robot is held.
                if (!manager.TryCommitBuildEdit())
                    Routine.Start(manager, CommitWhenLetGo(manager));
                if (Messenger.Root)
                    Messenger.Root.Broadcast(Message.Ended);
            }

            m_Part = null;
            m_Robot = null;
            base.End();
        }

        // the edit is committed once no hand holds a robot (the other hand may still hold the resized one)
        static private IEnumerator CommitWhenLetGo(RobotManager inManager)
        {
            // The manager is checked every frame, so the wait ends if it is destroyed.
            while (inManager && inManager.heldCount > 0)
                yield return null;
            if (inManager)
                inManager.TryCommitBuildEdit();
        }

        // span between the hands, in the part's space
        private Vector3 GetLocalSpan()
        {
            Vector3 a = m_Hand.hoverSphereTransform.position;
            Vector3 b = m_Hand.otherHand.hoverSphereTransform.position;
            // Rotates the hand-to-hand vector into the part's axes, and Abs drops the sign so
            // swapping hands gives the same span. For example, hands 0.3 apart along the part's x
            // give (0.3, 0, 0).
            Vector3 span = m_Part.cachedTransform.InverseTransformDirection(b - a);
            return new Vector3(Mathf.Abs(span.x), Mathf.Abs(span.y), Mathf.Abs(span.z));
        }

        private IEnumerator ResizeRoutine()
        {
            while (m_Part != null)
            {
                // Waits a frame first, so the first check comes the frame after Start.
                yield return null;

                ResizerBase resizer = m_Part.resizer;
                float unit = m_Robot != null ? m_Robot.scale : 1f;
                // Dividing by the robot's scale turns the change into grid units. For example, a
                // scale of 0.1 and hands 0.12 further apart along x give delta.x = 1.2.
                Vector3 delta = (GetLocalSpan() - m_StartSpan) / unit;

                // lock onto the resizable axis that moved first
                if (m_Axis == -1)
                {
                    // Among the resizable axes past the threshold, the one with the largest change
                    // wins.
                    float best = k_AxisThreshold;
                    for (int i = 0; i < 3; i++)
                    {
                        if (resizer.GetResizableAxis(i) && Mathf.Abs(delta[i]) > best)
                        {
                            best = Mathf.Abs(delta[i]);
                            m_Axis = i;
                        }
                    }

                    // No axis has moved enough yet, so the routine tries again next frame.
                    if (m_Axis == -1)
                        continue;
                }

                Vector3Int size = m_StartSize;
                // Only the locked axis changes, and never below 1. For example, start 3 with delta
                // 1.2 gives 4, while delta -3.5 rounds to -4 and clamps to 1.
                size[m_Axis] = Mathf.Max(1, m_StartSize[m_Axis] + Mathf.RoundToInt(delta[m_Axis]));
                // Resize and the broadcast happen only when the size actually changes.
                if (size != resizer.size)
                {
                    resizer.Resize(size);
                    Messenger.Root.Broadcast(Message.Resized, new Message.Args(resizer, m_Axis));
                }
            }
        }
    }
}
