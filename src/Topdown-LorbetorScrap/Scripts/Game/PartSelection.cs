/*
 * Keeps a selection of parts in which picking any grouped part pulls in that part's whole group,
 * and turns the selection into operations on the robots that own those parts. The add and remove
 * overloads expand each grouped part to its group's parts and call the base per-item overloads
 * without broadcasting. They then send a single SelectionChanged if anything changed. Most other
 * methods first fill the shared static tempRobots list through GetRobots and then act on each
 * robot: grouping, ungrouping, moving the selection into one robot, cloning, exporting build data,
 * or trashing. Because the scratch lists are static and shared, each call that fills them
 * overwrites what an earlier caller left there.
 */
using System.Collections.Generic;
using BeauCast;
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
    public class PartSelection : SelectionBase<Part>
    {
        /// <summary>
        /// Scratch lists reused to avoid allocating on every call. Each method refills them before
        /// reading, so their contents only hold until the next method that uses them.
        /// </summary>
        static public readonly List<Robot> tempRobots = new List<Robot>();
        static public readonly List<PartGroup> tempGroups = new List<PartGroup>();
        static public readonly List<IList<Part>> tempPartLists = new List<IList<Part>>();

        #region SelectionBase<Part>

        /// <summary>
        /// A part in a group is never added alone. Its group's full parts list is added instead, so
        /// a group is always selected as a whole.
        /// </summary>
        public override bool Add(Part inPart)
        {
            if (inPart.group == null)
                return Add(inPart, true);

            return Add(inPart.group.parts, true);
        }
        public override bool Add(Robot inRobot)
        {
            return Add(inRobot.parts, true);
        }
        public override bool Add(IEnumerable<Part> inObjects)
        {
            bool result = false;
            // The loop passes false to each inner call and ORs the results, so it broadcasts once
            // for the whole batch. For example, with three parts where two are already selected
            // and one is new, result becomes true and one message is sent.
            foreach(var part in inObjects)
            {
                if (part.group == null)
                    result |= Add(part, false);
                else
                    result |= Add(part.group.parts, false);
            }

            if (result)
                Messenger.Root.Broadcast(Message.SelectionChanged, ((SelectionBase<Part>) this));

            return result;
        }

        /// <summary>
        /// Mirrors Add: removing one member of a group deselects the entire group.
        /// </summary>
        public override bool Remove(Part inPart)
        {
            if (inPart.group == null)
                return Remove(inPart, true);
            
            return Remove(inPart.group.parts, true);
        }

        public override bool Remove(Robot inRobot)
        {
            return Remove(inRobot.parts, true);
        }

        public override bool Remove(IEnumerable<Part> inObjects)
        {
            bool result = false;
            foreach(var part in inObjects)
            {
                if (part.group == null)
                    result |= Remove(part, false);
                else
                    result |= Remove(part.group.parts, false);
            }

            if (result)
                Messenger.Root.Broadcast(Message.SelectionChanged, ((SelectionBase<Part>) this));

            return result;
        }

        #endregion // SelectionBase<Part>
    
        // Checks if the selection is being held.
        public bool IsHeld()
        {
            // An empty selection is never held, and this early return leaves the shared robot list
            // untouched.
            if (m_Objects.Count == 0)
                return false;

            var robots = tempRobots;
            GetRobots(robots);
            // Returns true as soon as any robot owning a selected part is held.
            for(int i = 0; i < robots.Count; ++i)
            {
                if (robots[i].isHeld)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the center of this selection.
        /// </summary>
        public Vector3 FindCenter(Transform inTransform)
        {
            // An empty selection gives the origin rather than the bounds of nothing.
            if (m_Objects.Count == 0)
                return Vector3.zero;
            // The bounds are computed in inTransform's local space, so their center is converted
            // back to world space on the next line.
            var bounds = RobotUtil.CalculateBounds(m_Objects, inTransform);
            return inTransform.TransformPoint(bounds.center);
        }

        /// <summary>
        /// Determines if a selection can be grouped, or ungrouped.
        /// </summary>
        public void CanGroup(out bool outCanGroup, out bool outCanUngroup)
        {
            // Both outputs start false, so the early return reports that neither action is
            // available.
            outCanGroup = false;
            outCanUngroup = false;

            if (m_Objects.Count == 0)
                return;

            var robots = tempRobots;
            GetRobots(robots);

            for(int i = 0; i < robots.Count; ++i)
            {
                Robot robot = robots[i];

                // Single-part robots are skipped for both checks.
                if (robot.parts.Count > 1)
                {
                    // Once any robot allows grouping, the list-building check is skipped for the
                    // remaining robots.
                    if (!outCanGroup)
                    {
                        var partGroups = tempPartLists;
                        robot.GetSelectionLists(partGroups, Robot.SelectionListsOption.SelectionOnly);
                        // This compares the number of lists against the robot's selectionCount.
                        // For example, 4 selected parts in 2 lists gives 2 < 4, so grouping is
                        // allowed; 3 selected parts in 3 lists gives no grouping.
                        if (partGroups.Count < robot.selectionCount)
                            outCanGroup = true;
                    }
                    if (!outCanUngroup && robot.anyGroupsSelected)
                        outCanUngroup = true;
                }
            }
        }

        /// <summary>
        /// Groups the selection into one logical group.
        /// </summary>
        public void Group()
        {
            var robots = tempRobots;
            GetRobots(robots);

            for(int i = 0; i < robots.Count; ++i)
            {
                var robot = robots[i];
                if (robot.parts.Count > 1)
                    robot.GroupSelected();
            }

            // The selection is always emptied after grouping, even if no robot had more than one
            // part.
            Clear();
        }

        /// <summary>
        /// Ungroups the selection.
        /// </summary>
        public void Ungroup()
        {
            var robots = tempRobots;
            GetRobots(robots);

            // Counts the robots actually ungrouped. The selection is cleared only when at least
            // one was ungrouped, so with no groups selected it stays as it was.
            int count = 0;
            for(int i = 0; i < robots.Count; ++i)
            {
                var robot = robots[i];
                if (robot.anyGroupsSelected)
                {
                    robot.UngroupSelected(true);
                    count++;
                }
            }

            if (count > 0)
                Clear();
        }

        /// <summary>
        /// Creates a robot from the current part selection.
        /// </summary>
        public Robot BuildSelectionRobot(ref bool ioSplit)
        {
            var robots = tempRobots;
            var partLists = tempPartLists;
            GetRobots(robots);

            // Returns null when no robot owns a selected part.
            if (robots.Count == 0)
                return null;

            Robot inRobot;
            // ioSplit chooses whether contiguous split groups are gathered along with the
            // selection. This method only reads it.
            Robot.SelectionListsOption option = ioSplit ? Robot.SelectionListsOption.IncludeContiguousSplitGroups : Robot.SelectionListsOption.SelectionOnly;
            HashSet<Robot> updatedRobots = new HashSet<Robot>();
            bool createdGroups = false;

            // if the whole first robot is selected - use that
            if (robots[0].GetSelectionLists(partLists, option) == robots[0].parts.Count)
            {
                // When every part of the first robot is selected, that robot is reused in place
                // rather than split.
                inRobot = robots[0];
            }
            else
            {
                // otherwise, construct a new robot
                var dummy = robots[0];
                // The new robot takes the first robot's world pose so the split-off parts keep
                // their placement.
                inRobot = RobotManager.I.SpawnRobot();
                inRobot.cachedTransform.SetPositionAndRotation(dummy.cachedTransform.position, dummy.cachedTransform.rotation);
                // Consumes the lists that GetSelectionLists filled in the if condition, so that
                // call must come before this one.
                dummy.SplitPartsToRobot(inRobot, partLists, out createdGroups);
                updatedRobots.Add(dummy);
            }
            updatedRobots.Add(inRobot);

            // Starts at index 1 because robots[0] was handled above. Each remaining robot refills
            // the shared partLists and moves those parts into inRobot. For example, if A has all 5
            // parts selected and B has 2 of 6, A becomes inRobot and B's 2 parts move into A.
            for(int i = 1; i < robots.Count; ++i)
            {
                bool tempBool;
                var target = robots[i];
                // get the selection list from the target robot
                int selectedPartCount = target.GetSelectionLists(partLists, option);
                int totalPartCount = target.parts.Count;
                // now, split off the selected parts, with same lists
                target.SplitPartsToRobot(inRobot, partLists, out tempBool);
                createdGroups |= tempBool;

                if (selectedPartCount != totalPartCount)
                    updatedRobots.Add(target);
            }

            return inRobot;
        }

        /// <summary>
        /// Clones the current selection into a new robot.
        /// </summary>
        public Robot CloneSelectionAsync(out Part outPart)
        {
            // Copies the selection into a pooled list before the selection changes; both pooled
            // lists are returned when the using blocks end.
            using (var parts = PooledList<Part>.Create(this.objects))
            using (var joints = PooledList<BuildJoint>.Create())
            {
                var robots = tempRobots;
                GetRobots(robots);
                // Gathers the build joints of every robot that owns a selected part and passes
                // them to the clone along with the parts.
                for(int i = 0; i < robots.Count; ++i)
                    joints.AddRange(robots[i].buildJoints);

                Robot clone = RobotManager.I.SpawnRobot();
                // The clone is placed at the first robot's world pose.
                clone.transform.SetPositionAndRotation(robots[0].cachedTransform.position, robots[0].cachedTransform.rotation);
                // The callback sets the selection to the new robot's parts whenever ClonePartsInto
                // invokes it. The Clear below runs as soon as ClonePartsInto returns.
                outPart = clone.ClonePartsInto(parts, joints, (inRobot) =>
                {
                    this.Set(inRobot.parts);
                });

                this.Clear();
                return clone;
            }
        }

        /// <summary>
        /// Returns the build data of the current selection.
        /// </summary>
        public RobotData GetSelectionData()
        {
            // Returns null for an empty selection instead of empty data.
            if (m_Objects.Count == 0)
                return null;

            using(var parts = PooledList<Part>.Create(this.objects))
            using(var joints = PooledList<BuildJoint>.Create())
            {
                var robots = tempRobots;
                GetRobots(robots);
                for(int i = 0; i < robots.Count; ++i)
                    joints.AddRange(robots[i].buildJoints);

                var data = RobotUtil.GetCloneData(parts, joints);
                
                var position = robots[0].cachedTransform.position;
                var rotation = robots[0].cachedTransform.rotation;
                // When an active build zone exists, the first robot's pose is converted into that
                // zone's local space. Otherwise the stored pose stays in world space.
                Playspace.activeBuildZone?.transform?.InverseTransformPointAndRotation(ref position, ref rotation);
                data.position = position;
                data.rotation = rotation;
                return data;
            }
        }

        /// <summary>
        /// Destroys the currently-selected parts.
        /// </summary>
        public bool Trash()
        {
            if (m_Objects.Count > 0)
            {
                GetRobots(tempRobots);
                // Walks the list backward so RemoveAt does not shift robots that have not been
                // visited yet. Robots recycled by trashing their selection are dropped from the
                // list.
                for (int i = tempRobots.Count - 1; i >= 0; i--)
                {
                    var robot = tempRobots[i];
                    robot.TrashSelected();
                    if (robot.isRecycled)
                        tempRobots.RemoveAt(i);
                }

                Beaudio.AudioEngine.PostEvent(-181952935, null, default(Beaudio.AudioEventFlags));

                // The objects are cleared directly and the change is broadcast once here. The
                // method returns true whenever anything was selected.
                m_Objects.Clear();
                Messenger.Root.Broadcast(Message.SelectionChanged, (SelectionBase<Part>) this);
                return true;
            }
            return false;
        }
    }
}
