/*
 * Holds a robot's saved state and keeps its references to parts consistent. Parts live in one
 * list, and joints, groups, microcontroller indices, part links and the place part all point at
 * them by index. Validate drops parts the database lacks, and RemoveParts renumbers every one of
 * those references in a single pass. Other helpers report deprecated parts and compare two robots
 * while ignoring cosmetic parts. Serialize flattens the link dictionary into entries and replaces
 * null lists with empty ones after reading.
 */
using System;
using System.Collections.Generic;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Saved state of a robot: its parts, joints, groups and part links, where it is placed,
    /// its transmitters and paint themes. Written to a robot file and read back through BeauData.
    /// </summary>
    [Serializable]
    public class RobotData : ISerializedObject, ISerializedVersion
    {
        /// <summary>
        /// Links between a script hub's ports and parts, by part index.
        /// </summary>
        public class PartLinkData
        {
            /// <summary>
            /// Source part index -> (port id -> target part index).
            /// </summary>
            public Dictionary<int, Dictionary<uint, int>> partMap = new Dictionary<int, Dictionary<uint, int>>();
        }

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// Written as two vectors, boundsMin and boundsMax, and rebuilt through the GridBounds
        /// constructor on read.
        /// </summary>
        public GridBounds bounds;

        /// <summary>
        /// Order matters: every index stored elsewhere in this class points into this list.
        /// </summary>
        public List<IPartData> parts = new List<IPartData>();
        public List<JointData> joints = new List<JointData>();
        public List<PartGroupData> groups = new List<PartGroupData>();
        public List<int> microcontrollerIndices = new List<int>();
        /// <summary>
        /// Both the keys and the target values are part indices, so they are renumbered whenever
        /// parts are removed.
        /// </summary>
        public PartLinkData partLinks = new PartLinkData();

        /// <summary>
        /// Index of the part held when placing the robot, or -1.
        /// </summary>
        public int placePart = -1;

        /// <summary>
        /// Snap zone of the place part that is held, or -1.
        /// </summary>
        public int placeSnapZone = -1;

        /// <summary>
        /// Pivot of the place snap zone that is held.
        /// </summary>
        public Vector3 placePivot;

        public List<TransmitterData> transmitters = new List<TransmitterData>();
        public List<PaintTheme> userPaintThemes = new List<PaintTheme>();
        public PaintTheme defaultPaintTheme;

        /// <summary>
        /// If texts in the robot may be localization keys ("loc/...") to translate on load.
        /// </summary>
        public bool CouldContainLocalizedKeys;

        #region Validation

        /// <summary>
        /// Removes the parts the database does not know, and whatever refers to them.
        /// </summary>
        public void Validate(PartsDatabase inDatabase)
        {
            // With no database, nothing is checked or removed.
            if (inDatabase == null)
                return;

            // Created only when needed. The loop gathers indices in ascending order, which
            // RemoveParts requires.
            List<int> removed = null;
            for (int i = 0; i < parts.Count; ++i)
            {
                // Null entries are removed as well as parts with unknown hashes.
                if (parts[i] == null || !inDatabase.HasAsset(parts[i].hashId))
                {
                    if (removed == null)
                        removed = new List<int>();
                    removed.Add(i);
                }
            }

            if (removed != null)
                RemoveParts(removed);
        }

        /// <summary>
        /// Removes the parts at the given indices (ascending), and remaps everything that refers to parts by index.
        /// </summary>
        private void RemoveParts(List<int> inIndices)
        {
            // remap maps an old index to its new index, or to -1 if the part is removed. For
            // example, with 5 parts and inIndices [1, 3], remap is [0, -1, 1, -1, 2].
            int[] remap = new int[parts.Count];
            int next = 0;
            // r walks inIndices in step with i, so this only works when the indices are ascending.
            for (int i = 0, r = 0; i < parts.Count; ++i)
            {
                if (r < inIndices.Count && inIndices[r] == i)
                {
                    remap[i] = -1;
                    ++r;
                }
                else
                {
                    remap[i] = next++;
                }
            }

            // Removes from the back so the indices still to be removed keep pointing at the right
            // parts.
            for (int i = inIndices.Count - 1; i >= 0; --i)
                parts.RemoveAt(inIndices[i]);

            // Every loop below runs backward so that RemoveAt does not shift entries that have not
            // been visited yet.
            for (int i = joints.Count - 1; i >= 0; --i)
            {
                JointData joint = joints[i];
                int a = Remap(remap, joint.partA), b = Remap(remap, joint.partB);
                // A joint is dropped if either of its ends was removed. For example, with the
                // remap above, a joint between 2 and 4 becomes 1 and 2, and a joint touching 3 is
                // dropped.
                if (a < 0 || b < 0)
                {
                    joints.RemoveAt(i);
                    continue;
                }
                joint.partA = a;
                joint.partB = b;
                joints[i] = joint;
            }

            for (int i = groups.Count - 1; i >= 0; --i)
            {
                List<int> groupParts = groups[i].parts;
                for (int p = groupParts.Count - 1; p >= 0; --p)
                {
                    int index = Remap(remap, groupParts[p]);
                    if (index < 0)
                        groupParts.RemoveAt(p);
                    else
                        groupParts[p] = index;
                }
                // A group left with fewer than two parts is dropped. For example, a group of [1,
                // 2] after removing 1 becomes [1] and goes away.
                if (groupParts.Count < 2)
                    groups.RemoveAt(i);
            }

            for (int i = microcontrollerIndices.Count - 1; i >= 0; --i)
            {
                int index = Remap(remap, microcontrollerIndices[i]);
                if (index < 0)
                    microcontrollerIndices.RemoveAt(i);
                else
                    microcontrollerIndices[i] = index;
            }

            // Rebuilt into a new dictionary because the keys change. A removed source loses all
            // its links, while a source whose targets were all removed stays with an empty map.
            Dictionary<int, Dictionary<uint, int>> oldLinks = partLinks.partMap;
            partLinks.partMap = new Dictionary<int, Dictionary<uint, int>>();
            foreach (var source in oldLinks)
            {
                int src = Remap(remap, source.Key);
                if (src < 0)
                    continue;
                Dictionary<uint, int> links = new Dictionary<uint, int>();
                foreach (var link in source.Value)
                {
                    int dest = Remap(remap, link.Value);
                    if (dest >= 0)
                        links[link.Key] = dest;
                }
                partLinks.partMap[src] = links;
            }

            // A placePart of -1 stays -1 through Remap. The snap zone is cleared with the part,
            // but placePivot is left unchanged.
            placePart = Remap(remap, placePart);
            if (placePart < 0)
                placeSnapZone = -1;
        }

        /// <summary>
        /// Negative or out-of-range indices map to -1. This makes the -1 "none" value and stale
        /// indices both read as removed.
        /// </summary>
        static private int Remap(int[] inRemap, int inIndex)
        {
            return inIndex >= 0 && inIndex < inRemap.Length ? inRemap[inIndex] : -1;
        }

        /// <summary>
        /// If any part is missing from the database or no longer offered.
        /// </summary>
        public bool HasDeprecatedParts(PartsDatabase inDatabase)
        {
            return HasDeprecatedParts(inDatabase, null, null, null);
        }

        /// <summary>
        /// If any part is missing from the database or no longer offered; collects their names and ids.
        /// Missing parts are named with the given name.
        /// </summary>
        public bool HasDeprecatedParts(PartsDatabase inDatabase, ICollection<string> outNames, ICollection<int> outIds, string inMissingName)
        {
            // A part counts if its hash has no asset, in which case it is named inMissingName, or
            // if its database leaf is found and disabled. If no leaf is found, the part does not
            // count. Names are collected without duplicates and null names are skipped, but the
            // ids are still collected.
            bool found = false;
            for (int i = 0; i < parts.Count; ++i)
            {
                int id = parts[i].hashId;
                PartMetadata metadata = inDatabase.FindAsset(id);
                string name = null;
                if (metadata == null)
                {
                    name = inMissingName;
                }
                else
                {
                    PartMetadataNode node = inDatabase.FindLeaf(d => d.hashId == id, true);
                    if (node != null && !node.enabled)
                        name = metadata.displayName;
                    else
                        continue;
                }

                found = true;
                if (outNames != null && name != null && !outNames.Contains(name))
                    outNames.Add(name);
                if (outIds != null && !outIds.Contains(id))
                    outIds.Add(id);
            }
            return found;
        }

        /// <summary>
        /// If the other robot is built the same (cosmetic parts aside): same parts in the same places, same joints.
        /// </summary>
        public bool IsFunctionallyEquivalent(RobotData inOther, PartsDatabase inDatabase)
        {
            if (inOther == null)
                return false;

            // Functional parts are compared in list order, so the same parts in a different order
            // do not match.
            List<int> mine = FunctionalParts(inDatabase);
            List<int> theirs = inOther.FunctionalParts(inDatabase);
            if (mine.Count != theirs.Count)
                return false;

            for (int i = 0; i < mine.Count; ++i)
            {
                IPartData a = parts[mine[i]];
                IPartData b = inOther.parts[theirs[i]];
                // Hash and size must match exactly; position and rotation are checked by RobotUtil
                // with 0.01 as the tolerance.
                if (a.hashId != b.hashId || a.resizerSize != b.resizerSize
                    || !RobotUtil.CheckPositions(a.position, b.position, 0.01f)
                    || !RobotUtil.CheckRotations(a.rotation, b.rotation, 0.01f))
                    return false;
            }

            // Joints are renumbered among the functional parts, so two robots that differ only in
            // cosmetic parts still line up joint for joint.
            List<JointData> myJoints = FunctionalJoints(mine);
            List<JointData> theirJoints = inOther.FunctionalJoints(theirs);
            if (myJoints.Count != theirJoints.Count)
                return false;
            for (int i = 0; i < myJoints.Count; ++i)
            {
                if (!myJoints[i].IsFunctionallyEquivalent(theirJoints[i]))
                    return false;
            }
            return true;
        }

        private List<int> FunctionalParts(PartsDatabase inDatabase)
        {
            List<int> indices = new List<int>(parts.Count);
            for (int i = 0; i < parts.Count; ++i)
            {
                // With no database, or for a hash the database lacks, a part counts as functional.
                PartMetadata metadata = inDatabase != null ? inDatabase.FindAsset(parts[i].hashId) : null;
                if (metadata == null || !metadata.isCosmetic)
                    indices.Add(i);
            }
            return indices;
        }

        /// <summary>
        /// Joints between functional parts, with their parts renumbered among the functional parts.
        /// </summary>
        private List<JointData> FunctionalJoints(List<int> inFunctionalParts)
        {
            List<JointData> result = new List<JointData>(joints.Count);
            for (int i = 0; i < joints.Count; ++i)
            {
                JointData joint = joints[i];
                // The position in the functional list becomes the new index. For example, with
                // functional parts [0, 2, 3], a joint between 2 and 3 becomes 0-based 1 and 2, and
                // a joint touching part 1 is skipped.
                int a = inFunctionalParts.IndexOf(joint.partA);
                int b = inFunctionalParts.IndexOf(joint.partB);
                if (a < 0 || b < 0)
                    continue;
                joint.partA = a;
                joint.partB = b;
                result.Add(joint);
            }
            return result;
        }

        #endregion // Validation

        #region ISerializedObject

        /// <summary>
        /// The links of one source part in a file.
        /// </summary>
        private struct PartLinkEntry : ISerializedObject
        {
            /// <summary>
            /// One entry per source part. ports and targets are parallel lists, and the uint port
            /// ids are stored as int.
            /// </summary>
            public int source;
            public List<int> ports;
            public List<int> targets;

            public void Serialize(Serializer ioSerializer)
            {
                ioSerializer.Serialize("src", ref source);
                ioSerializer.Array("ports", ref ports);
                ioSerializer.Array("targets", ref targets);
            }
        }

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            SerializedVector3.Upgrade(ioSerializer, 1, "pos", ref position);
            SerializedQuaternion.Upgrade(ioSerializer, 1, "rot", ref rotation);

            // Copied into locals because the serializer works by ref. On write they carry the
            // current bounds; on read they are rebuilt into bounds below.
            Vector3 boundsMin = bounds.min, boundsMax = bounds.max;
            ioSerializer.Serialize("boundsMin", ref boundsMin);
            ioSerializer.Serialize("boundsMax", ref boundsMax);
            if (ioSerializer.IsReading)
                bounds = new GridBounds(boundsMin, boundsMax);

            // each part is written with its own kind of data
            ioSerializer.ObjectArray("parts", ref parts);
            // parts gets its null fallback right away; the other lists get theirs at the end.
            if (ioSerializer.IsReading && parts == null)
                parts = new List<IPartData>();

            ioSerializer.ObjectArray("joints", ref joints);
            ioSerializer.ObjectArray("groups", ref groups);
            ioSerializer.Array("microcontrollers", ref microcontrollerIndices);

            // part links
            List<PartLinkEntry> linkEntries = null;
            // Only the writer builds entries from the dictionary. The reader starts with null, and
            // ObjectArray fills the list.
            if (ioSerializer.IsWriting)
            {
                linkEntries = new List<PartLinkEntry>(partLinks.partMap.Count);
                foreach (var source in partLinks.partMap)
                {
                    PartLinkEntry entry = new PartLinkEntry() { source = source.Key, ports = new List<int>(), targets = new List<int>() };
                    foreach (var link in source.Value)
                    {
                        // Cast to int here and back to uint when reading, so a port id keeps its
                        // bits across the round trip.
                        entry.ports.Add((int) link.Key);
                        entry.targets.Add(link.Value);
                    }
                    linkEntries.Add(entry);
                }
            }
            ioSerializer.ObjectArray("links", ref linkEntries);
            if (ioSerializer.IsReading)
            {
                // Reading always replaces partLinks, which stays empty when the file has no link
                // entries.
                partLinks = new PartLinkData();
                if (linkEntries != null)
                {
                    for (int i = 0; i < linkEntries.Count; ++i)
                    {
                        PartLinkEntry entry = linkEntries[i];
                        Dictionary<uint, int> links = new Dictionary<uint, int>();
                        // Mismatched lists are cut to the shorter one. For example, ports [3, 7]
                        // with targets [5] gives only {3: 5}. If two entries share a source, the
                        // later one wins.
                        int count = Math.Min(entry.ports?.Count ?? 0, entry.targets?.Count ?? 0);
                        for (int l = 0; l < count; ++l)
                            links[(uint) entry.ports[l]] = entry.targets[l];
                        partLinks.partMap[entry.source] = links;
                    }
                }
            }

            // These values are read as stored; nothing here checks them against the part list.
            ioSerializer.Serialize("placePart", ref placePart);
            ioSerializer.Serialize("placeSnap", ref placeSnapZone);
            ioSerializer.Serialize("placePivot", ref placePivot);

            ioSerializer.ObjectArray("transmitters", ref transmitters);
            ioSerializer.ObjectArray("themes", ref userPaintThemes);

            ioSerializer.Object("defaultTheme", ref defaultPaintTheme);

            ioSerializer.Serialize("locKeys", ref CouldContainLocalizedKeys);

            // Null lists become empty ones so that callers can iterate without checks.
            // defaultPaintTheme may still be null.
            if (ioSerializer.IsReading)
            {
                joints = joints ?? new List<JointData>();
                groups = groups ?? new List<PartGroupData>();
                microcontrollerIndices = microcontrollerIndices ?? new List<int>();
                transmitters = transmitters ?? new List<TransmitterData>();
                userPaintThemes = userPaintThemes ?? new List<PaintTheme>();
            }
        }

        #endregion // ISerializedObject
    }
}
