/*
 * Compares a live Robot with RobotData captured earlier and records what must be done to bring the
 * robot back to that data. Create runs four passes that each fill one part of the edit: parts and
 * joints are matched by runtime id rather than index, groups are copied in full, and part links
 * are compared per source and per port. When nothing differs, Create returns null. Link changes
 * are held in BeauPools PooledLists; a list left empty is disposed at once, and the others stay in
 * partLinkEdits.
 */
using System.Collections.Generic;
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The edits that turn a robot back into an earlier state: parts and joints to add, change or remove,
    /// its groups and part links as they were, and where it was. Used to undo and redo.
    /// </summary>
    public class RobotEditData
    {
        /// <summary>
        /// For Remove, index is the part's position in the robot's current list and data is unset.
        /// For Modify and Add, index is the position in the old data and data is the old state.
        /// </summary>
        public struct PartEdit
        {
            public EditType undoType;
            public IPartData data;
            public int index;
            public uint runtimeId;
        }

        public struct JointEdit
        {
            public EditType undoType;
            public JointData data;
            public int index;
            public uint runtimeId;
        }

        /// <summary>
        /// Position of the robot, relative to the build zone.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// Rotation of the robot, relative to the build zone.
        /// </summary>
        public Quaternion rotation;

        /// <summary>
        /// If applying these edits moves the robot.
        /// </summary>
        public bool moved;

        public List<PartEdit> partEdits = new List<PartEdit>();
        public List<JointEdit> jointEdits = new List<JointEdit>();

        /// <summary>
        /// Every group the robot had, by part runtime ids.
        /// </summary>
        public List<RuntimePartGroupData> groups = new List<RuntimePartGroupData>();

        /// <summary>
        /// Per source part: its links to set (port, target) or to remove (port, null). A null list removes every link of the source.
        /// </summary>
        public List<(uint, PooledList<(uint, uint?)>)> partLinkEdits = new List<(uint, PooledList<(uint, uint?)>)>();

        /// <summary>
        /// Builds the edits that bring the robot, now at the given position and rotation, back to the old data.
        /// Returns null if nothing changed.
        /// </summary>
        static public RobotEditData Create(Robot inRobot, Vector3 inPosition, Quaternion inRotation, RobotData inOldData)
        {
            if (inRobot == null || inOldData == null)
                return null;

            RobotEditData edit = new RobotEditData();
            // Stores the old position and rotation, not the current ones, because the edit returns
            // the robot there.
            edit.position = inOldData.position;
            edit.rotation = inOldData.rotation;

            // Uses Unity's Vector3 and Quaternion == operators.
            bool moved = inOldData.position != inPosition || inOldData.rotation != inRotation;
            edit.moved = moved;

            AddPartEdits(edit, inRobot, inOldData);
            AddJointEdits(edit, inRobot, inOldData);
            // Returns a flag because edit.groups is always filled, so its contents alone cannot
            // show whether anything changed.
            bool groupsChanged = AddGroups(edit, inRobot, inOldData);
            AddPartLinkEdits(edit, inRobot, inOldData);

            // On this path partLinkEdits is empty, so no pooled list is left behind.
            if (!moved && !groupsChanged && edit.partEdits.Count == 0 && edit.jointEdits.Count == 0 && edit.partLinkEdits.Count == 0)
                return null;

            return edit;
        }

        static private void AddPartEdits(RobotEditData ioEdit, Robot inRobot, RobotData inOldData)
        {
            IReadOnlyDictionary<uint, Part> current = inRobot.partMap;
            HashSet<uint> oldIds = new HashSet<uint>();
            List<PartEdit> modifies = new List<PartEdit>();
            List<PartEdit> adds = new List<PartEdit>();

            // Each old part is looked up by runtime id. If found, it gets a Modify only when its
            // data differs; if missing, it gets an Add at its old index.
            for (int i = 0; i < inOldData.parts.Count; ++i)
            {
                IPartData data = inOldData.parts[i];
                oldIds.Add(data.runtimeId);

                Part part;
                if (current.TryGetValue(data.runtimeId, out part))
                {
                    if (!((IRuntimeDataEquatable<IPartData>) part).DataEquals(data))
                        modifies.Add(new PartEdit() { undoType = EditType.Modify, data = data, index = i, runtimeId = data.runtimeId });
                }
                else
                {
                    adds.Add(new PartEdit() { undoType = EditType.Add, data = data, index = i, runtimeId = data.runtimeId });
                }
            }

            // removals first, then changes, then additions in order of index
            IList<Part> parts = inRobot.parts;
            // Current parts whose runtime id is not in the old data get a Remove at their current
            // index, in ascending order.
            for (int i = 0; i < parts.Count; ++i)
            {
                if (!oldIds.Contains(parts[i].runtimeId))
                    ioEdit.partEdits.Add(new PartEdit() { undoType = EditType.Remove, index = i, runtimeId = parts[i].runtimeId });
            }
            // Adds follow in ascending old-index order, because the loop above walks the old list
            // front to back.
            ioEdit.partEdits.AddRange(modifies);
            ioEdit.partEdits.AddRange(adds);
        }

        static private void AddJointEdits(RobotEditData ioEdit, Robot inRobot, RobotData inOldData)
        {
            IReadOnlyDictionary<uint, BuildJoint> current = inRobot.jointMap;
            HashSet<uint> oldIds = new HashSet<uint>();
            // Unlike parts, joint modifies and adds share one list in old-index order. Removes
            // still come first.
            List<JointEdit> changes = new List<JointEdit>();

            for (int i = 0; i < inOldData.joints.Count; ++i)
            {
                JointData data = inOldData.joints[i];
                oldIds.Add(data.runtimeId);

                BuildJoint joint;
                if (current.TryGetValue(data.runtimeId, out joint))
                {
                    if (!((IRuntimeDataEquatable<JointData>) joint).DataEquals(data))
                        changes.Add(new JointEdit() { undoType = EditType.Modify, data = data, index = i, runtimeId = data.runtimeId });
                }
                else
                {
                    changes.Add(new JointEdit() { undoType = EditType.Add, data = data, index = i, runtimeId = data.runtimeId });
                }
            }

            IList<BuildJoint> joints = inRobot.buildJoints;
            for (int i = 0; i < joints.Count; ++i)
            {
                if (!oldIds.Contains(joints[i].runtimeId))
                    ioEdit.jointEdits.Add(new JointEdit() { undoType = EditType.Remove, index = i, runtimeId = joints[i].runtimeId });
            }
            ioEdit.jointEdits.AddRange(changes);
        }

        /// <summary>
        /// Fills the groups as they were; returns if they differ from the robot's.
        /// </summary>
        static private bool AddGroups(RobotEditData ioEdit, Robot inRobot, RobotData inOldData)
        {
            // Old part indices become runtime ids. For example, group parts [0, 4], where those
            // old parts have runtime ids 10 and 50, become [10, 50]. Out-of-range indices are
            // skipped.
            for (int i = 0; i < inOldData.groups.Count; ++i)
            {
                PartGroupData data = inOldData.groups[i];
                RuntimePartGroupData group = new RuntimePartGroupData();
                group.runtimeId = data.runtimeId;
                for (int p = 0; p < data.parts.Count; ++p)
                {
                    int index = data.parts[p];
                    if (index >= 0 && index < inOldData.parts.Count)
                        group.parts.Add(inOldData.parts[index].runtimeId);
                }
                ioEdit.groups.Add(group);
            }

            IList<PartGroup> groups = inRobot.groups;
            // A count mismatch means a change. Otherwise each old group needs a current group with
            // the same runtime id and the same part count, whose every part's runtime id is in the
            // old group.
            if (groups.Count != ioEdit.groups.Count)
                return true;

            for (int i = 0; i < ioEdit.groups.Count; ++i)
            {
                RuntimePartGroupData old = ioEdit.groups[i];
                PartGroup match = null;
                for (int g = 0; g < groups.Count; ++g)
                {
                    if (groups[g].runtimeId == old.runtimeId)
                    {
                        match = groups[g];
                        break;
                    }
                }
                if (match == null || match.parts.Count != old.parts.Count)
                    return true;
                for (int p = 0; p < match.parts.Count; ++p)
                {
                    if (!old.parts.Contains(match.parts[p].runtimeId))
                        return true;
                }
            }
            return false;
        }

        static private void AddPartLinkEdits(RobotEditData ioEdit, Robot inRobot, RobotData inOldData)
        {
            // old links, by runtime ids
            Dictionary<uint, Dictionary<uint, uint>> oldLinks = new Dictionary<uint, Dictionary<uint, uint>>();
            // Converts old indices to runtime ids. A source out of range is skipped, and so is a
            // single link whose target is out of range.
            foreach (var source in inOldData.partLinks.partMap)
            {
                if (source.Key < 0 || source.Key >= inOldData.parts.Count)
                    continue;
                Dictionary<uint, uint> links = new Dictionary<uint, uint>();
                foreach (var link in source.Value)
                {
                    if (link.Value >= 0 && link.Value < inOldData.parts.Count)
                        links[link.Key] = inOldData.parts[link.Value].runtimeId;
                }
                oldLinks[inOldData.parts[source.Key].runtimeId] = links;
            }

            HashSet<uint> currentSources = new HashSet<uint>();
            // A current source missing from the old links gets (id, null), which removes all of
            // its links.
            foreach (var (srcId, currentLinks) in inRobot.partLinks)
            {
                currentSources.Add(srcId);

                Dictionary<uint, uint> old;
                if (!oldLinks.TryGetValue(srcId, out old))
                {
                    ioEdit.partLinkEdits.Add((srcId, null));
                    continue;
                }

                PooledList<(uint, uint?)> changes = PooledList<(uint, uint?)>.Create();
                // An old port that is now missing or points elsewhere is set back to its old
                // target, and a port that is new is removed. For example, old {1: 10, 2: 20}
                // against current {1: 10, 2: 30, 3: 40} gives [(2, 20), (3, null)].
                foreach (var link in old)
                {
                    uint currentDest;
                    if (!currentLinks.TryGetValue(link.Key, out currentDest) || currentDest != link.Value)
                        changes.Add((link.Key, link.Value));
                }
                foreach (var link in currentLinks)
                {
                    if (!old.ContainsKey(link.Key))
                        changes.Add((link.Key, null));
                }

                // An empty list is disposed here, since no edit keeps it.
                if (changes.Count > 0)
                    ioEdit.partLinkEdits.Add((srcId, changes));
                else
                    changes.Dispose();
            }

            // Sources that have links only in the old data get all of those links back as sets.
            foreach (var source in oldLinks)
            {
                if (currentSources.Contains(source.Key))
                    continue;
                PooledList<(uint, uint?)> links = PooledList<(uint, uint?)>.Create();
                foreach (var link in source.Value)
                    links.Add((link.Key, link.Value));
                ioEdit.partLinkEdits.Add((source.Key, links));
            }
        }
    }
}
