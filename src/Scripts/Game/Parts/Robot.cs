/*
 * Manages one robot made of parts, build joints, part groups and part-to-part links, and carries
 * it through its whole life: loading or cloning from RobotData, undo/redo edits, merging and
 * splitting with other robots, trashing, and pooled recycling. Parts and joints live in ordered
 * lists plus runtime-id maps, and every structural change ends in UpdateJointsAndBounds, which
 * rebuilds the temporary joint and split groups that set joint states, joint visibility and
 * whether the robot is broken. Going live snapshots the robot into m_RestoreData, then either
 * splits it into RoBits (one per set of parts joined by Fixed joints) or keeps a single rigidbody;
 * going frozen restores from that snapshot. isNotEditable is a shared counter that loads, edits,
 * shrinking and recycling increment and later release by handle, and its change callback toggles
 * snap zones and selections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauPools;
using UnityEngine;
using BeauRoutine;
using MassProperties;
using System.Collections.ObjectModel;
using BeauUtil;
using BeauCast;
using Beaudio;
using System.Linq;
using TMPro;
using Lorbetor.RobotController;
using Filament.Debugging;
using Combinators;

namespace Lorbetor
{
    /// <summary>
    /// Robot output.
    /// </summary>
    [RequireComponent(typeof(Throwable))]
    [RequireComponent(typeof(Shrinkable))]
    [RequireComponent(typeof(RigidbodyMass))]
    public class Robot : MonoBehaviour, ITrashable, IPooledObject<Robot>, IOutOfBoundsHandler
    {
        /// <summary>
        /// Single routine slot shared by async loading, cloning and recycling; Replace stops
        /// whatever is running in it, so starting one of these cancels another, and isLoading
        /// reports whether the slot still holds a routine.
        /// </summary>
        private Routine m_LoadRoutine;
        #region Inspector

        /// <summary>
        /// Override pattern that SetGhosted hands to every part while placing with a ghosted look;
        /// passing null instead clears the override.
        /// </summary>
        [SerializeField]
        private Material m_GhostMaterial = null;
        #endregion // Inspector

        #region Events

        public delegate void DataDelegate(Robot inRobot, RobotData inData); // OnLoaded(inRobot, inData)
        public delegate void EditDataDelegate(Robot inRobot, RobotEditData inData); // OnDataEdited(inRobot, inData)
        public delegate void TrashDelegate(Robot inRobot, TrashMethod inMethod); // OnTrashed(inRobot)
        public delegate void EventDelegate(Robot inRobot); // OnEvent(inRobot)
        public delegate void PartDelegate(Robot inRobot, Part inPart); // OnPartEvent(inRobot, inPart)
        public delegate void JointDelegate(Robot inRobot, BuildJoint inJoint); // OnJointEvent(inRobot, inPart)
        public delegate void DropDelegate(Robot inRobot, InventoryMetadata inPlaceMetadata); // OnDropped(inRobot)

        /// <summary>
        /// Options for LoadDataAsync, which tests only NewRuntimeIds: when set, every spawned part,
        /// joint and group draws a fresh runtime id from its generator instead of reusing the saved
        /// one.
        /// </summary>
        [Flags]
        public enum DataOptions
        {
            NewRuntimeIds = 0x01,
            NotEditable = 0x02,
        }

        /// <summary>
        /// Values are distinct powers of two, so they can be combined bitwise as a mask of edit
        /// kinds.
        /// </summary>
        public enum EditMask
        {
            Parts = 1,
            Joints = 2,
            Groups = 4,
            Merge = 8,
            Split = 16,
            Trash = 32,
            PartLinks = 64,
            Resize = 128,
            Transform = 256,
        }

        /// <summary>
        /// GetSelectionLists compares with &gt;= SelectionOnly: SelectionOnly rebuilds groups from
        /// the current selection, while IncludeContiguousSplitGroups reuses the cached split
        /// groups.
        /// </summary>
        public enum SelectionListsOption
        {
            IncludeContiguousSplitGroups = 0,
            SelectionOnly = 1,
        }

        public enum SplitMethod
        {
            Normal = 1,
            Part = 2,
            Group = 4,
            Selected = 8,
        }

        /// <summary>
        /// Passed to onTrashed to say what was removed: the whole robot, one ungrouped part, a
        /// whole group, or the current selection.
        /// </summary>
        public enum TrashMethod
        {
            Robot = 0,
            Part = 1,
            Group = 2,
            Selected = 3,
        }
        
        public event DataDelegate onLoaded;
        public event EditDataDelegate onDataEdited;
        public event TrashDelegate onTrashed;
        /// <summary>
        /// Raised by TrashByDelete through a deferred routine call after the robot has been
        /// trashed, always with TrashMethod.Robot.
        /// </summary>
        public event TrashDelegate onPostTrashedByDelete;
        public event EventDelegate onEditableChanged;
        public event EventDelegate onFrozenChanged;
        public event EventDelegate onMerged;
        public event EventDelegate onSplit;
        public event PartDelegate onPartResized;
        public event JointDelegate onJointChanged;
        public event EventDelegate onGroupsChanged;
        public event EventDelegate onPickedUp;
        public event DropDelegate onDropped;
        public event EventDelegate onPartLinksChanged;
        #endregion // Events

        #region Properties

        /// <summary>
        /// Set by InitPlaceData to the RobotData the robot was last loaded or cloned from.
        /// </summary>
        public RobotData placeData { get; set; }
        public bool isLoading { get { return m_LoadRoutine.Exists(); } }

        #endregion // Properties

        #region Serialization

        /// <summary>
        /// While live (not frozen) this returns the snapshot that ActivateLive captured, ignoring
        /// inRelativeTransform, instead of reading part poses that physics has since moved; while
        /// frozen it builds fresh data.
        /// </summary>
        public RobotData GetData(Transform inRelativeTransform)
        {
            if (!isFrozen)
                return m_RestoreData;

            return GetDataInternal(inRelativeTransform);
        }

        /// <summary>
        /// Builds RobotData in which joints, groups, links and the place part refer to parts by
        /// their index in m_Parts, so the order of m_Parts here defines the indices that SpawnJoint
        /// and CreateGroup resolve on load. Example: parts [Hub, Microcontroller, Wheel] produce
        /// microcontrollerIndices [1].
        /// </summary>
        private RobotData GetDataInternal(Transform inRelativeTransform)
        {
            RobotData data = new RobotData();

            Vector3 position = cachedTransform.position;
            Quaternion rotation = cachedTransform.rotation;

            if (inRelativeTransform != null)
            {
                // Converts the world pose into the relative transform's space; loading applies the
                // inverse with TransformPointAndRotation, so a saved robot reappears at the same
                // place relative to that transform.
                inRelativeTransform.InverseTransformPointAndRotation(ref position, ref rotation);
            }

            data.position = position;
            data.rotation = rotation;

            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                data.parts.Add(m_Parts[i].GetData());

                if (m_Parts[i].partType == PartType.Microcontroller)
                {
                    data.microcontrollerIndices.Add(i);
                }
            }

            for (Int32 i = 0; i < m_BuildJoints.Count; i++)
            {
                data.joints.Add(m_BuildJoints[i].GetData());
            }

            for (Int32 i = 0; i < m_Groups.Count; i++)
            {
                data.groups.Add(m_Groups[i].GetData());
            }

            data.bounds = bounds;

            // Links are keyed by runtime id at runtime but saved by part index, because loading
            // may assign new runtime ids. A source not found among this robot's parts is skipped
            // with a warning, and a destination missing from partMap is skipped too, so only links
            // between this robot's own parts are written.
            foreach (var (srcId, dict) in m_PartLinks)
            {
                Int32 srcIndex = parts.IndexOf(Singleton<RobotManager>.I.FindPart(srcId, false));
                if (srcIndex == -1)
                {
                    Debug.LogWarning($"[{GetType()}] Source part ({srcId}) from link missing when serializing robot data");
                    continue;
                }
                // Example: a link from runtime id 40 (at index 2) with internal id 7 to runtime id
                // 55 (at index 0) is saved as partMap[2][7] = 0.
                data.partLinks.partMap[srcIndex] = new Dictionary<uint, Int32>();
                foreach (var (internalId, destId) in dict)
                {
                    if (!partMap.TryGetValue(destId, out Part destPart))
                    {
                        Debug.LogWarning($"[{GetType()}] Destination part ({destId}) from link missing when serializing robot data");
                        continue;
                    }
                    data.partLinks.partMap[srcIndex][internalId] = parts.IndexOf(destPart);
                }
            }
            
            // placePart is -1 when no place part is set; the snap zone and pivot are written only
            // when a zone has also been marked, otherwise placeSnapZone is -1, which InitPlaceData
            // treats as no placement.
            data.placePart = m_Parts.IndexOf(placePart);
            if (data.placePart != -1 && markedPlaceSnapZone != null)
            {
                data.placeSnapZone = markedPlaceSnapZone.snapID;
                data.placePivot = markedPlacePivot;
            }
            else
            {
                data.placeSnapZone = -1;
            }

            return data;
        }

        /// <summary>
        /// Loads as a construct.
        /// </summary>
        public void LoadAsContruct(RobotData inData, Transform inRelativeTransform, bool inNewRuntimeIds, ConstructMetadata inMetadata, bool inGhosted)
        {
            // Synchronous load used for placing a construct: every part, joint and group spawns in
            // the same call, the robot floats, and StartPlacing records the metadata that makes
            // isPlacing true, with an optional ghost look.
            inData.LocalizeIfRequired();

            // The not-editable handle is held for the whole load so snap zones stay disabled while
            // parts are added; it is released only after placement setup, just before onLoaded
            // fires.
            isNotEditable.Increment(out uint editableHandle);
            Vector3 position = inData.position;
            Quaternion rotation = inData.rotation;
            if (inRelativeTransform != null)
            {
                inRelativeTransform.TransformPointAndRotation(ref position, ref rotation);
            }

            transform.SetPositionAndRotation(position, rotation);
            throwable.isFloating = true;

            // loadedParts maps each saved part index to the part spawned for it; an index whose
            // part failed to spawn has no entry, so SpawnJoint finds no snap for it and skips that
            // joint.
            using (PooledDictionary<Int32, Part> loadedParts = PooledDictionary<Int32, Part>.Create())
            {
                for (int i = 0; i < inData.parts.Count; i++)
                {
                    Part newPart = SpawnPart(inData.parts[i], inNewRuntimeIds);
                    if (newPart != null)
                    {
                        AddPart(newPart);
                        newPart.EnforceUniqueName(manager);
                        loadedParts.Add(i, newPart);
                    }
                }

                for (int i = 0; i < inData.joints.Count; i++)
                {
                    SpawnJoint(inData.joints[i], loadedParts, inNewRuntimeIds);
                }

                for (int i = 0; i < inData.groups.Count; i++)
                {
                    CreateGroup(inData.groups[i], loadedParts, inNewRuntimeIds);
                }
            }

            // Placement is resolved after groups exist, because InitPlaceData adopts the marked
            // snap zone only when a single group covers every part.
            InitPlaceData(inData);
            UpdateJointsAndBounds();
            StartPlacing(inMetadata, inGhosted);
            isNotEditable.Decrement(editableHandle);
            NotifyLoaded(inData);
        }

        /// <summary>
        /// Loads as an asynchronous operation.
        /// </summary>
        public Future<Boolean> LoadDataAsync(MonoBehaviour inHost, RobotData inData, Transform inRelativeTransform, DataOptions inOptions = DataOptions.NewRuntimeIds)
        {
            // Returns a future that completes with true when LoadDataAsyncImpl finishes and
            // reports progress along the way. Replace cancels any load, clone or recycle already
            // running in m_LoadRoutine, and LinkTo links the future to that routine.
            Future<bool> future = Future.Create<bool>();
            m_LoadRoutine.Replace(inHost, LoadDataAsyncImpl(future, inData, inRelativeTransform, inOptions));
            future.LinkTo(m_LoadRoutine);
            return future;
        }

        /// <summary>
        /// Spreads spawning over frames with Async.ForEach in a fixed order: parts, then joints
        /// (which need loadedParts to resolve their snaps), then groups, then part links.
        /// Collisions are off and the robot floats for the whole load, and both are set back only
        /// at the end.
        /// </summary>
        private IEnumerator LoadDataAsyncImpl(Future<bool> inFuture, RobotData inData, Transform inRelativeTransform, DataOptions inOptions)
        {
            using (IDisposable profilerWatch = Profile.Time("[Robot] Set Data Async"))
            {
                isNotEditable.Increment(out uint editHandle);

                Vector3 position = inData.position;
                Quaternion rotation = inData.rotation;
                if (inRelativeTransform != null)
                {
                    inRelativeTransform.TransformPointAndRotation(ref position, ref rotation);
                }
                transform.SetPositionAndRotation(position, rotation);

                // Paint themes carried by the data are merged into the manager's theme set before
                // any part spawns.
                manager.paintThemeManager.MergeAssociatedData(inData);

                rigidbody.detectCollisions = false;
                Boolean newRuntimeIds = (inOptions & DataOptions.NewRuntimeIds) != 0;

                throwable.isFloating = true;

                Single count = 0;
                // Progress counts parts, joints and groups together. Example: 6 parts, 3 joints
                // and 1 group give a total of 10, so after the fourth part the future reports 0.4;
                // parts that fail to spawn still advance the count.
                Single total = inData.parts.Count + inData.joints.Count + inData.groups.Count;

                using (PooledDictionary<Int32, Part> loadedParts = PooledDictionary<Int32, Part>.Create())
                {
                    yield return Async.ForEach(inData.parts, (i, partData) =>
                    {
                        Part newPart = SpawnPart(partData, newRuntimeIds);
                        if (newPart != null)
                        {
                            AddPart(newPart);
                            loadedParts.Add(i, newPart);
                        }
                        inFuture.SetProgress(++count / total);
                    });

                    if (inData.joints.Count > 0)
                    {
                        yield return Async.ForEach(inData.joints, (jointData) =>
                        {
                            SpawnJoint(jointData, loadedParts, newRuntimeIds);
                            inFuture.SetProgress(++count / total);
                        });
                    }

                    if (inData.groups.Count > 0)
                    {
                        yield return Async.ForEach(inData.groups, (groupData) =>
                        {
                            CreateGroup(groupData, loadedParts, newRuntimeIds);
                            inFuture.SetProgress(++count / total);
                        });
                    }

                    // Rebuilds runtime links from saved indices: each source index maps to the
                    // part spawned for it, and destination indices that did not spawn are skipped,
                    // so only links between loaded parts are kept.
                    yield return Async.ForEach(inData.partLinks.partMap, (pair) =>
                    {
                        (int srcIdx, Dictionary<uint, int> links) = pair;
                        Part part = loadedParts[srcIdx];
                        m_PartLinks[part.runtimeId] = new Dictionary<uint, uint>();
                        foreach (var (internalId, linkIdx) in links)
                        {
                            if (loadedParts.TryGetValue(linkIdx, out Part targetPart))
                                m_PartLinks[part.runtimeId][internalId] = targetPart.runtimeId;
                        }
                    });
                }
                InitPlaceData(inData);
                // Editability is released before UpdateActiveJoints because the active-joint check
                // requires the robot to be editable; the future completes before onLoaded is
                // raised.
                isNotEditable.Decrement(editHandle);
                rigidbody.detectCollisions = true;

                UpdateActiveJoints();
                UpdateJointsAndBounds();
                inFuture.Complete(true);
                NotifyLoaded(inData);
            }
        }

        /// <summary>
        /// Edits data as an async operation.
        /// </summary>
        public IEnumerator EditDataAsync(RobotEditData inData)
        {
            // Applies an undo/redo edit: the local pose is set, then part edits, joint edits, a
            // full group rebuild and part-link edits run, each spread over frames. Part edits come
            // first because joint edits look parts up by runtime id, and the edit's own runtime
            // ids are kept so later edits can find the same objects.
            using (IDisposable profilerWatch = Profile.Time("[Robot] Edit Data Async"))
            {
                rigidbody.detectCollisions = false;
                throwable.isFloating = true;

                cachedTransform.localPosition = inData.position;
                cachedTransform.localRotation = inData.rotation;

                isNotEditable.Increment(out uint editHandle);

                if (inData.partEdits.Count > 0)
                {
                    yield return Async.ForEach(inData.partEdits, (partEdit) =>
                    {
                        switch (partEdit.undoType)
                        {
                            // Add inserts at the recorded index so that m_Parts, and with it every
                            // saved part index, matches the state being restored.
                            case EditType.Add:
                                {
                                    Part newPart = SpawnPart(partEdit.data, false);
                                    if (newPart != null)
                                    {
                                        InsertPart(partEdit.index, newPart);
                                    }
                                    break;
                                }

                            case EditType.Modify:
                                {
                                    Part part = FindPart(partEdit.runtimeId);
                                    part.SetData(partEdit.data);
                                    break;
                                }

                            case EditType.Remove:
                                {
                                    Part part = FindPart(partEdit.runtimeId);
                                    RemovePart(part);
                                    // The part is taken out of this robot's lists and mass
                                    // properties before the manager takes it back.
                                    manager.RecyclePart(part);
                                    break;
                                }
                        }
                    });
                }

                if (inData.jointEdits.Count > 0)
                {
                    yield return Async.ForEach(inData.jointEdits, (jointEdit) =>
                    {
                        switch (jointEdit.undoType)
                        {
                            // Add and Modify share one path: a joint found by runtime id is
                            // reconfigured in place, otherwise a new joint is spawned and
                            // registered after configuration.
                            case EditType.Add:
                            case EditType.Modify:
                                {
                                    JointData data = jointEdit.data;

                                    BuildJoint existingJoint = FindJoint(jointEdit.runtimeId);
                                    bool isNewJoint = false;
                                    if (existingJoint == null)
                                    {
                                        existingJoint = manager.SpawnBuildJoint(cachedTransform);
                                        isNewJoint = true;
                                    }
                                    else
                                    {
                                        // Only clear parts on an existing joint.
                                        // On creation, we expect the parts to already be connected.
                                        existingJoint.ClearParts();
                                    }

                                    Part partA = FindPart(data.partARuntime);
                                    // The null-conditional lookups give a null snap for a missing
                                    // part, and that null is passed on into the joint
                                    // configuration.
                                    SnapZoneBase snapA = partA?.GetSnap(data.snapA);
                                    Part partB = FindPart(data.partBRuntime);
                                    SnapZoneBase snapB = partB?.GetSnap(data.snapB);

                                    // ConfigureJoint runs before AddBuildJoint so the joint
                                    // already carries its relationship when AddBuildJoint decides
                                    // its visibility from the joint mask.
                                    ConfigureJoint(existingJoint, snapA, snapB, data, jointEdit.runtimeId);
                                    if (isNewJoint)
                                    { 
                                        AddBuildJoint(existingJoint);
                                    }
                                    break;
                                }
                            case EditType.Remove:
                                {
                                    BuildJoint toRemove = FindJoint(jointEdit.runtimeId);
                                    int index = m_BuildJoints.IndexOf(toRemove);
                                    if (index != -1)
                                    {
                                        // The joint type is cached before the joint is cleared so
                                        // that a later merge across the same parts and snaps can
                                        // restore it through RetrieveJointType.
                                        manager.jointCache.TryCacheJointType(toRemove);
                                        toRemove.ClearParts();
                                        RemoveBuildJointAt(index);
                                        manager.RecycleBuildJoint(toRemove);
                                    }
                                    break;
                                }
                        }
                    });
                }
                
                // Groups are not compared one by one: all are disposed and rebuilt from the edit's
                // runtime group data, and any member whose part no longer exists is left out.
                ClearGroups();
                if (inData.groups.Count > 0)
                {
                    yield return Async.ForEach(inData.groups, (groupData) =>
                    {
                        CreateGroup(groupData);
                    });
                }
                
                if (inData.partLinkEdits.Count > 0)
                {
                    // Each entry maps a source runtime id to a list of (internal id, destination)
                    // changes: a null list deletes the whole source entry, a null destination
                    // deletes that single link, and a value sets or overwrites it.
                    yield return Async.ForEach(inData.partLinkEdits, (kv) =>
                    {
                        (uint srcId, PooledList<(uint, uint?)> links) = kv;
                        if (links == null)
                        {
                            if (!m_PartLinks.Remove(srcId))
                            {
                                Debug.LogError($"[{GetType()}] Attempted to remove part link src that wasn't present.");
                            }
                            return;
                        }

                        if (m_PartLinks.TryGetValue(srcId, out var dict))
                        {
                            foreach ((uint internalId, uint? destId) in links)
                            {
                                if (destId.TryGet(out uint found))
                                {
                                    dict[internalId] = found;
                                }
                                else if (!dict.Remove(internalId))
                                {
                                    Debug.LogError($"[{GetType()}] Attempted to remove part link dest that wasn't present.");
                                }
                            }
                        }
                        else
                        {
                            // A source with no entry yet can only receive additions; a removal
                            // aimed at it is logged as an error and ignored, while the new,
                            // possibly empty, entry is still created.
                            m_PartLinks[srcId] = new Dictionary<uint, uint>();
                            foreach ((uint internalId, uint? destId) in links)
                            {
                                uint found;
                                if (destId.TryGet(out found))
                                {
                                    m_PartLinks[srcId][internalId] = found;
                                }
                                else
                                {
                                    Debug.LogError($"[{GetType()}] Attempted to remove part link dest on src which wasn't present.");
                                }
                            }
                        }
                    });
                }

                rigidbody.detectCollisions = true;
                isNotEditable.Decrement(editHandle);

                UpdateJointsAndBounds();
                NotifyDataEdited(inData);
            }
        }

        /// <summary>
        /// Spawns a pooled part under this robot's transform with a new or the saved runtime id and
        /// applies the saved data, but does not register it; callers follow with AddPart or
        /// InsertPart. When the manager returns null nothing else happens and null is returned.
        /// </summary>
        private Part SpawnPart(IPartData inData, Boolean inNewRuntimeId)
        {
            uint runtimeId = inNewRuntimeId ? Part.runtimeIdGenerator.NextId() : inData.runtimeId;
            Part newPart = manager.SpawnPart(inData.hashId, runtimeId, cachedTransform);
            if (newPart != null)
            {
                newPart.SetData(inData);
                
                // Dynamic-resize parts initialise their resize properties only after SetData has
                // applied the saved values.
                if (newPart.dynamicResizePropsComp != null)
                {
                    newPart.dynamicResizePropsComp.Init();
                }
            }
            return newPart;
        }

        /// <summary>
        /// Index-based spawn used by loading: partA and partB are saved part indices looked up in
        /// inParts. If either part is absent or its snap cannot be found, the joint is skipped with
        /// a log message and nothing is registered.
        /// </summary>
        private void SpawnJoint(JointData inData, IDictionary<int, Part> inParts, Boolean inNewRuntimeId)
        {
            uint runtimeId = inNewRuntimeId ? BuildJoint.runtimeIdGenerator.NextId() : inData.runtimeId;
            inParts.TryGetValue(inData.partA, out Part partAInRobot);
            SnapZoneBase snapA = partAInRobot?.GetSnap(inData.snapA);
            inParts.TryGetValue(inData.partB, out Part partBInRobot);
            SnapZoneBase snapB = partBInRobot?.GetSnap(inData.snapB);

            if (!snapA || !snapB)
            {
                Debug.Log("Both snaps could not be found for joint! No joint will be created");
                return;
            }
            BuildJoint loadedJoint = manager.SpawnBuildJoint(cachedTransform);
            ConfigureJoint(loadedJoint, snapA, snapB, inData, runtimeId);
            AddBuildJoint(loadedJoint);
        }
        /// <summary>
        /// Clone variant where saved indices address m_Parts directly; every index must have a part
        /// in this robot, since the list is indexed without a check.
        /// </summary>
        private void SpawnJoint(JointData inData, Boolean inNewRuntimeId)
        {
            uint runtimeId = inNewRuntimeId ? BuildJoint.runtimeIdGenerator.NextId() : inData.runtimeId;
            var snapA = m_Parts[inData.partA].GetSnap(inData.snapA);
            var snapB = m_Parts[inData.partB].GetSnap(inData.snapB);

            if (!snapA || !snapB)
            {
                Debug.Log("Both snaps could not be found for joint! No joint will be created");
                return;
            }

            BuildJoint loadedJoint = manager.SpawnBuildJoint(cachedTransform);
            ConfigureJoint(loadedJoint, snapA, snapB, inData, runtimeId);
            AddBuildJoint(loadedJoint);
        }

        /// <summary>
        /// For AutoConfigured joints the saved type is replaced: the relationship becomes
        /// Autoconfigured and the type comes from a SnapVolume's overrideJointType, taken from snap
        /// A when A's part is DynamicResize and from snap B otherwise. If a snap is missing or not
        /// a SnapVolume, the type is None. Example: a DynamicResize part's volume overriding to
        /// Fixed yields a Fixed joint.
        /// </summary>
        private void ConfigureJoint(BuildJoint inJoint, SnapZoneBase inSnapA, SnapZoneBase inSnapB, JointData inData, uint inRuntimeId)
        {
            JointType type = inData.jointType;
            JointRelationship relationship = inData.relationship;

            if (inData.jointType == JointType.AutoConfigured)
            {
                relationship = JointRelationship.Autoconfigured;
                if (inSnapA != null && inSnapB != null && inSnapA is SnapVolume && inSnapB is SnapVolume)
                {
                    type = inSnapA.part.partType == PartType.DynamicResize
                        ? ((SnapVolume)inSnapA).overrideJointType
                        : ((SnapVolume)inSnapB).overrideJointType;
                }
                else
                {
                    type = JointType.None;
                }
            }

            BuildJoint.Config config = new BuildJoint.Config(inSnapA, inData.boundsA, inSnapB, inData.boundsB, type, relationship);
            inJoint.Init(inRuntimeId, config, inData.isAutoConfigured);
            // The saved pose is local to the robot transform that SpawnBuildJoint was given,
            // matching what GetDataInternal stored from each joint.
            inJoint.transform.localPosition = inData.position;
            inJoint.transform.localRotation = inData.rotation;
        }

        /// <summary>
        /// Members are saved part indices resolved through the loaded-part map; the pooled list
        /// holding them goes back to its pool when the using block ends, after the group has been
        /// created and stored in m_Groups.
        /// </summary>
        private void CreateGroup(PartGroupData inData, IReadOnlyDictionary<Int32, Part> inParts, Boolean inNewRuntimeId)
        {
            uint runtimeId = inNewRuntimeId ? PartGroup.runtimeIdGenerator.NextId() : inData.runtimeId;
            using (PooledList<Part> parts = PooledList<Part>.Create())
            {
                for (Int32 i = 0; i < inData.parts.Count; i++)
                {
                    parts.Add(inParts[inData.parts[i]]);
                }
                PartGroup group = PartGroup.Create(this, parts, runtimeId);

                m_Groups.Add(group);
            }
        }

        private void CreateGroup(PartGroupData inData, Boolean inNewRuntimeId)
        {
            uint runtimeId = inNewRuntimeId ? PartGroup.runtimeIdGenerator.NextId() : inData.runtimeId;
            using (PooledList<Part> parts = PooledList<Part>.Create())
            {
                for (Int32 i = 0, c = inData.parts.Count; i < c; i++)
                {
                    parts.Add(m_Parts[inData.parts[i]]);
                }
                PartGroup group = PartGroup.Create(this, parts, runtimeId);

                m_Groups.Add(group);
            }
        }

        /// <summary>
        /// Edit variant: members are runtime ids, and ids with no matching part are skipped rather
        /// than failing, so a group can end up smaller than recorded.
        /// </summary>
        private void CreateGroup(RuntimePartGroupData inRuntimeData)
        {
            using (PooledList<Part> parts = PooledList<Part>.Create())
            {
                for (Int32 i = 0, c = inRuntimeData.parts.Count; i < c; i++)
                {
                    Part p = FindPart(inRuntimeData.parts[i]);
                    if (p != null)
                    {
                        parts.Add(p);
                    }
                }
                PartGroup group = PartGroup.Create(this, parts, inRuntimeData.runtimeId);

                m_Groups.Add(group);
            }
        }

        /// <summary>
        /// Disposes every group from the last to the first, then empties m_Groups in one step
        /// instead of removing items one at a time.
        /// </summary>
        private void ClearGroups()
        {
            for (int i = m_Groups.Count - 1; i >= 0; i--)
            {
                m_Groups[i].Dispose();
            }
            m_Groups.Clear();
        }

        /// <summary>
        /// Restores the part and snap zone the robot is placed by. The saved part index must be set
        /// and in range and the snap id set; if the snap id does not resolve to a SnapZone,
        /// placePart is cleared. The marked zone and pivot are adopted only when exactly one group
        /// contains every part.
        /// </summary>
        private void InitPlaceData(RobotData inData)
        {
            placeData = inData;
            if (inData.placePart != -1 && inData.placeSnapZone != -1 && inData.placePart < m_Parts.Count)
            {
                placePart = m_Parts[inData.placePart];
                if (placePart.GetSnap(inData.placeSnapZone) is SnapZone snap)
                {
                    if (m_Groups.Count == 1 && m_Groups[0].parts.Count == m_Parts.Count)
                    {
                        markedPlaceSnapZone = snap;
                        markedPlacePivot = inData.placePivot;
                    }

                    // placeIndex is the position of markedPlacePivot in the snap's pivot list, or
                    // -1 when that pivot is not among them.
                    snap.placeIndex = snap.pivots.IndexOf(markedPlacePivot);
                    placePart.placeSnapZone = snap;
                    // When the part also has a snap volume that already has a chosen index, the
                    // index is re-picked as the volume pivot closest to the saved pivot converted
                    // to world space.
                    if (placePart.placeSnapVolume != null && placePart.placeSnapVolume.placeIndex != -1)
                    {
                        Vector3 pivot = snap.cachedTransform.TransformPoint(inData.placePivot);
                        placePart.placeSnapVolume.placeIndex = placePart.placeSnapVolume.FindClosestPivotIndex(pivot);
                    }   
                }
                else
                {
                    placePart = null;
                }
            }
        }
        
        #endregion // Serialization

        #region Cloning

        /// <summary>
        /// Copies the group that contains inPart into a new robot placed at this robot's pose. This
        /// robot must be editable and floating and own the group, otherwise outPart is null and
        /// null is returned.
        /// </summary>
        public Robot CloneGroupAsync(Part inPart, out Part outPart)
        {
            if (!isEditable || !throwable.isFloating || inPart.group == null || inPart.group.robot != this)
            {
                outPart = null;
                return null;
            }

            PartGroup group = inPart.group;
            // Moving inPart to the front makes it index 0 in the clone data, so the part that
            // ClonePartsInto spawns at once, returned in outPart, is inPart's copy.
            group.MovePartToFront(inPart);
            Robot newRobot = manager.SpawnRobot();
            newRobot.transform.SetPositionAndRotation(cachedTransform.position, cachedTransform.rotation);
            newRobot.throwable.isFloating = throwable.isFloating;
            outPart = newRobot.ClonePartsInto(group.parts, group.joints);
            return newRobot;
        }

        /// <summary>
        /// Like CloneGroupAsync, but copies inPart's split group (parts connected without None
        /// joints), or every part when the robot has only one. inPart is moved to the front of the
        /// chosen list so that outPart is its copy.
        /// </summary>
        public Robot CloneSplitPartsAsync(Part inPart, out Part outPart)
        {
            if (!isEditable || !throwable.isFloating || !m_Parts.Contains(inPart) || inPart.robot != this)
            {
                outPart = null;
                return null;
            }

            IList<Part> parts = null;
            if (m_Parts.Count == 1)
            {
                parts = m_Parts;
            }
            else
            {
                parts = FindSplitGroup(inPart);
                if (parts != null)
                {
                    parts.Remove(inPart);
                    parts.Insert(0, inPart);
                }
            }
            if (parts == null)
            {
                outPart = null;
                return null;
            }

            Robot newRobot = manager.SpawnRobot();
            newRobot.transform.SetPositionAndRotation(cachedTransform.position, cachedTransform.rotation);
            newRobot.throwable.isFloating = throwable.isFloating;
            outPart = newRobot.ClonePartsInto(parts, m_BuildJoints);
            return newRobot;
        }

        /// <summary>
        /// Spawns the first part at once so the caller receives it straight away, then schedules
        /// the rest in ClonePartsRoutine, which releases the editable handle taken here. Returns
        /// m_Parts[0], which is that first copy when this robot was empty beforehand.
        /// </summary>
        public Part ClonePartsInto(IList<Part> inParts, ICollection<BuildJoint> inJoints, Action<Robot> onComplete = null)
        {
            isNotEditable.Increment(out uint editableHandle);

            RobotData data = RobotUtil.GetCloneData(inParts, inJoints);
            Part firstPart = SpawnPart(data.parts[0], true);
            if (firstPart != null)
            {
                firstPart.EnforceUniqueName(manager);
                AddPart(firstPart);
            }

            m_LoadRoutine.Replace(this, ClonePartsRoutine(data, editableHandle, onComplete));
            return m_Parts[0];
        }

        /// <summary>
        /// Finishes a clone over several frames: index 0 is skipped because ClonePartsInto already
        /// spawned it, joints resolve through direct m_Parts indices, and every part, joint and
        /// group gets a fresh id. onComplete runs last, after onLoaded.
        /// </summary>
        private IEnumerator ClonePartsRoutine(RobotData inData, uint editableHandle, Action<Robot> onComplete = null)
        {
            yield return Async.ForEach(inData.parts, (i, partData) =>
            {
                if (i > 0)
                {
                    Part newPart = SpawnPart(partData, true);
                    if (newPart != null)
                    {
                        AddPart(newPart);
                        newPart.EnforceUniqueName(manager);
                    }
                }
            });

            yield return Async.ForEach(inData.joints, (jointData) =>
            {
                SpawnJoint(jointData, true);
            });

            for (int i = 0; i < inData.groups.Count; i++)
            {
                CreateGroup(inData.groups[i], true);
            }

            InitPlaceData(inData);
            isNotEditable.Decrement(editableHandle);
            UpdateJointsAndBounds();
            NotifyLoaded(inData);

            if (onComplete != null)
            {
                onComplete(this);
            }
        }

        #endregion // Cloning

        #region Notify

        /// <summary>
        /// Each Notify method raises its event only when at least one handler is attached.
        /// </summary>
        private void NotifyLoaded(RobotData inData)
        {
            if (onLoaded != null)
                onLoaded(this, inData);
        }
        private void NotifyDataEdited(RobotEditData inData)
        {
            if (onDataEdited != null)
                onDataEdited(this, inData);
        }
        private void NotifyTrashed(TrashMethod inMethod)
        {
            if (onTrashed != null)
                onTrashed(this, inMethod);
        }
        private void NotifyEditableChanged()
        {
            if (onEditableChanged != null)
                onEditableChanged(this);
        }
        private void NotifyFrozenChanged()
        {
            if (onFrozenChanged != null)
                onFrozenChanged(this);
        }
        private void NotifyMerged()
        {
            if (onMerged != null)
                onMerged(this);
        }
        private void NotifySplit()
        {
            if (onSplit != null)
                onSplit(this);
        }
        private void NotifyPartResized(Part inPart)
        {
            if (onPartResized != null)
                onPartResized(this, inPart);
        }
        private void NotifyJointChanged(BuildJoint inJoint)
        {
            if (onJointChanged != null)
                onJointChanged(this, inJoint);
        }
        private void NotifyGroupsChanged()
        {
            if (onGroupsChanged != null)
                onGroupsChanged(this);
        }
        private void NotifyPickedUp()
        {
            if (onPickedUp != null)
                onPickedUp(this);
        }
        private void NotifyDropped(InventoryMetadata inPlacedMetadata)
        {
            if (onDropped != null)
                onDropped(this, inPlacedMetadata);
        }
        private void NotifyPartLinksChanged()
        {
            onPartLinksChanged?.Invoke(this);
        }

        #endregion // Notify

        #region Joints

        /// <summary>
        /// Constant-time lookup in m_JointMap, which AddBuildJoint and RemoveBuildJointAt keep in
        /// step with m_BuildJoints; an unknown id gives null.
        /// </summary>
        public BuildJoint FindJoint(uint inRuntimeId)
        {
            if (m_JointMap.TryGetValue(inRuntimeId, out BuildJoint result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Finds the joint specified by the given predicate.
        /// </summary>
        public BuildJoint FindJoint(Predicate<BuildJoint> inPredicate)
        {
            for (int i = 0; i < m_BuildJoints.Count; i++)
            {
                if (inPredicate(m_BuildJoints[i]))
                {
                    return m_BuildJoints[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a joint in m_BuildJoints, m_JointMap and m_AllJoints, lets it grab through the
        /// robot's throwable, and subscribes to its type changes and attach events. Every
        /// registration here is undone by RemoveBuildJointAt.
        /// </summary>
        private void AddBuildJoint(BuildJoint inJoint)
        {
            m_BuildJoints.Add(inJoint);
            // Dictionary.Add throws on a duplicate key, so runtime ids must be unique among this
            // robot's joints.
            m_JointMap.Add(inJoint.runtimeId, inJoint);

            m_AllJoints.Add(inJoint);

            // Shown only when ungrouped, build joints are active, and the joint mask has the
            // relationship's bit: relationship value n tests bit 1 << n, so value 2 tests 4.
            inJoint.gameObject.SetActive(inJoint.group == null && m_ActiveBuildJoints && ((int)m_JointMask & (1 << (int)inJoint.relationship)) != 0);

            inJoint.attachThrowable.grabbable = throwable;

            inJoint.onTypeChanged += OnBuildJointTypeChanged;
            inJoint.attachThrowable.onAttach += OnAttachFrom;
            inJoint.robot = this;
        }

        /// <summary>
        /// Reverses AddBuildJoint's registration but leaves the joint's parts and GameObject alone;
        /// callers clear parts and recycle the joint themselves.
        /// </summary>
        private void RemoveBuildJointAt(Int32 inIdx)
        {
            BuildJoint joint = m_BuildJoints[inIdx];
            RemoveBuildJointListeners(joint);
            joint.robot = null;

            m_JointMap.Remove(joint.runtimeId);
            m_AllJoints.Remove(joint);

            m_BuildJoints.RemoveAt(inIdx);
        }

        private void RemoveBuildJoint(BuildJoint inJoint)
        {
            int index = m_BuildJoints.IndexOf(inJoint);
            if (index != -1)
            {
                RemoveBuildJointAt(index);
            }
        }

        private void RemoveBuildJointListeners(BuildJoint inJoint)
        {
            inJoint.onTypeChanged -= OnBuildJointTypeChanged;
            inJoint.attachThrowable.onAttach -= OnAttachFrom;
        }

        /// <summary>
        /// A type change can join or separate parts' groups, so every joint state is recomputed
        /// before listeners are told.
        /// </summary>
        private void OnBuildJointTypeChanged(BuildJoint inJoint, JointType inOldType)
        {
            UpdateJointStates();
            NotifyJointChanged(inJoint);
        }

        /// <summary>
        /// Two passes over temporary part groups. First, parts joined by Fixed joints (subparts
        /// included) are grouped, and a joint with a type above Fixed whose two parts share such a
        /// group becomes Impeded. Second, groups are rebuilt with only None joints separating them,
        /// producing m_SplitGroups; a None joint across two split groups is Splitting, and inside
        /// one group it is Normal when Static, else Impeded.
        /// </summary>
        private void UpdateJointStates()
        {
            // temporarily assign parts to groups based on permanent connections (any fixed joints enabled)
            ClearPartTmpGroups();
            UpdateJointGroups();

            // iterate over the joints and decide which joints to make piston heads
            for (int i = 0; i < m_AllJoints.Count; i++)
            {
                // Example: parts A and B joined by a Fixed joint and also by a second joint whose
                // type is above Fixed share a tmpGroup, so that second joint is marked Impeded.
                if (m_AllJoints[i].jointType > JointType.Fixed)
                {
                    Part p1 = m_AllJoints[i].GetPartA(true);
                    Part p2 = m_AllJoints[i].GetPartB(true);
                    m_AllJoints[i].state = p1 && p2 && p1.tmpGroup == p2.tmpGroup ? BuildJoint.State.Impeded : BuildJoint.State.Normal;
                }
            }

            // clear and re-add parts to groups based on split prediction
            ClearPartTmpGroups();
            UpdateSplitGroups();

            // iterate over the joints and update visuals
            for (int i = 0; i < m_BuildJoints.Count; i++)
            {
                var j = m_BuildJoints[i];
                if (j.jointType == JointType.Fixed)
                {
                    j.state = BuildJoint.State.Normal;
                    // Fixed joints are always Normal and are hidden whenever build joints are
                    // inactive.
                    if (!m_ActiveBuildJoints && j.gameObject.activeSelf)
                    {
                        j.gameObject.SetActive(false);
                    }
                    continue;
                }

                if (j.jointType == JointType.None)
                {
                    if (j.partA.tmpGroup == j.partB.tmpGroup)
                    {
                        j.state = j.relationship == JointRelationship.Static ? BuildJoint.State.Normal : BuildJoint.State.Impeded;
                    }
                    else
                    {
                        j.state = BuildJoint.State.Splitting;
                    }
                }

                // With build joints inactive, only joints in the Splitting state stay active.
                if (!m_ActiveBuildJoints)
                {
                    j.gameObject.SetActive(j.state == BuildJoint.State.Splitting);
                }
            }
        }
        
        /// <summary>
        /// A joint is shown when build joints are active, it is ungrouped and its relationship bit
        /// is set in m_JointMask, or whenever it is Impeded regardless of those conditions.
        /// </summary>
        private void UpdateVisibleJoints()
        {
            for (int i = 0; i < m_BuildJoints.Count; i++)
            {
                var j = m_BuildJoints[i];
                j.gameObject.SetActive((m_ActiveBuildJoints && j.group == null && ((int)m_JointMask & (1 << (int)j.relationship)) != 0) || j.state == BuildJoint.State.Impeded);
            }
        }

        /// <summary>
        /// Build joints are active only when the robot is editable, frozen, and the highlight mask
        /// includes Joints; visibility is refreshed only when that value changes.
        /// </summary>
        private void UpdateActiveJoints()
        {
            Boolean newActive = isEditable && isFrozen && (m_HighlightMask & HighlightMask.Joints) == HighlightMask.Joints;
            if (newActive != m_ActiveBuildJoints)
            {
                m_ActiveBuildJoints = newActive;
                UpdateVisibleJoints();
            }
        }
        #endregion // Joints

        #region RoBits

        /// <summary>
        /// Switches the robot to simulation: snap cases are dismissed, the robot is lifted so its
        /// lowest collider is not below the relative transform's height (0 when none), the frozen
        /// state is saved for Restore, and floating is turned off. When joint groups yield more
        /// than one body it splits into RoBits, otherwise it keeps one rigidbody and refreshes its
        /// mass properties.
        /// </summary>
        private void ActivateLive(Hand inHand, Transform inRelativeTransform)
        {
            Singleton<SnapArbiter>.I.DismissCases(this, false);

            // Offset floating robots to above the relative transform
            Bounds bounds = RobotUtil.CalculateWorldColliderBounds(m_Parts);
            float boundsMin = bounds.min.y;
            float relTransformY = inRelativeTransform != null ? inRelativeTransform.position.y : 0;

            if (boundsMin < relTransformY)
            {
                // Example: a collider bounds minimum at y -0.3 with the relative height at 0 gives
                // upOffset 0.3. A lift above 0.5 while held detaches the hands and drops inHand,
                // so no part is re-attached afterwards.
                float upOffset = relTransformY - boundsMin;
                if (isHeld && upOffset > 0.5f)
                {
                    m_Throwable.DetachFromHands();
                    inHand = null;
                }
                cachedTransform.Translate(0, upOffset, 0, Space.World);
            }

            // The snapshot is taken after the lift, so restoring returns the robot to the lifted
            // pose.
            m_RestoreData = GetDataInternal(inRelativeTransform);
            m_Throwable.isFloating = false;

            if (createsRoBits)
            {
                SpawnRoBits(inHand);
            }
            else
            {
                ResetMassProperties();
            }
        }

        /// <summary>
        /// Mass and inertia applied to held bodies, multiplied by the number of holding hands in
        /// OnPickUp.
        /// </summary>
        public const float LiveHeldMass = 1000f;
        public readonly Vector3 LiveHeldInertiaTensor = new Vector3(1e35f, 1e35f, 1e35f);

        /// <summary>
        /// Builds one RoBit per non-empty joint group, placed at that group's first part. Each
        /// joint that creates a physics joint is added to the RoBit of its part A, and RoBits with
        /// neither joints nor colliders are deactivated. Solver iterations, the RoBit adjacency
        /// graph and volume-sorted connected groups follow, and the robot's own GameObject is then
        /// disabled.
        /// </summary>
        private void SpawnRoBits(Hand inHand)
        {
            Hand holdingHand = null;
            Part heldPart = null;

            if (inHand)
            {
                // The hand that actually holds the robot is inHand or, for a VR hand, its other
                // hand; a held MultiPart is not re-attached later.
                holdingHand = IsHolding(inHand) ? inHand : (inHand as VRHandBase)?.otherHand;
                heldPart = GetHeldPart(holdingHand);
                if (heldPart is MultiPart)
                    heldPart = null;

                if (heldPart)
                {
                    // Shifts the robot so the hand's anchor point on it meets the hand's hover
                    // sphere before the RoBits are created from part positions.
                    Vector3 anchor = cachedTransform.TransformPoint(m_Throwable.GetHandAnchor(holdingHand));
                    cachedTransform.position += (holdingHand.hoverSphereTransform.position - anchor);
                }
            }

            robotEntity = manager.SpawnRobotEntity();
            robotEntity.GetComponent<Scripting.RSRobot>().Robot = this;
            // Hands are released from the robot's throwable because its GameObject is disabled
            // below; the held part is force-attached to the holding hand again at the end.
            m_Throwable.DetachFromHands();

            // Spawn robit from all joint groups at the position of the first part in the group
            for (int i = 0; i < m_JointGroups.Count; i++)
            {
                if (m_JointGroups[i].Count == 0) continue;

                RoBit robit = manager.SpawnRoBit();
                robit.Init(this, m_JointGroups[i], m_JointGroups[i][0].transform.position, m_JointGroups[i][0].transform.rotation);

                robit.throwable.onPickUp += OnPickUp;
                robit.throwable.onDrop += OnDrop;

                m_RoBits.Add(robit);
            }

            // Do physics stuff (not dependent on the connection type)
            foreach (var joint in m_AllJoints)
            {
                // Only joints that create a physics joint are wired, always onto part A's RoBit;
                // GetPartA(true) resolves to the subpart for MultiParts.
                if (joint.createsJoint)
                {
                    Part part = joint.GetPartA(true);
                    RoBit rbA = part.roBit;
                    rbA.AddJoint(joint);
                }
            }

            for (int i = 0; i < m_RoBits.Count; i++)
            {   
                var r = m_RoBits[i];
                bool active = r.jointCount > 0 || r.colliderCount > 0;
                r.gameObject.SetActive(active);
                if (!active)
                {
                    Debug.LogWarning("RoBit has no joints and no colliders. It will be deactivated.");
                }
            }

            AssignIterationCount(m_RoBits);
            PopulateRoBitEdges(m_RoBits, roBitEdges);
            FindContiguousRoBitGroups(roBitGroups, m_RoBits, roBitEdges);
            SortRoBitGroupsByVolume();

            gameObject.SetActive(false);

            if (heldPart)
            {
                heldPart.attachThrowable.ForceAttach(holdingHand);
            }
        }

        /// <summary>
        /// Connected components of the RoBit graph, kept sorted by bounds size, largest first;
        /// these pooled sets and the edge lists are disposed in FreeRoBitRelationshipContainers.
        /// </summary>
        public List<PooledSet<RoBit>> roBitGroups { get; private set; } = new List<PooledSet<RoBit>>();
        public Dictionary<RoBit, PooledList<RoBit>> roBitEdges { get; private set; } = new Dictionary<RoBit, PooledList<RoBit>>();
        /// <summary>
        /// Parts grouped across every build joint except None ones; more than one group means the
        /// robot is broken.
        /// </summary>
        List<PooledList<Part>> m_SplitGroups = new List<PooledList<Part>>();
        /// <summary>
        /// Parts grouped across Fixed joints only, subparts included; each non-empty group becomes
        /// one RoBit when going live.
        /// </summary>
        List<PooledList<Part>> m_JointGroups = new List<PooledList<Part>>();

        /// <summary>
        /// Adjacency lists: for each joint held by a RoBit, both ends get an edge to the other.
        /// Every RoBit gets an entry even without joints, so an isolated RoBit forms its own group.
        /// Edges are not deduplicated, so two joints between one pair add that pair twice.
        /// </summary>
        private void PopulateRoBitEdges(List<RoBit> robits, Dictionary<RoBit, PooledList<RoBit>> edges)
        {
            foreach (var robit in robits)
            {
                if (!edges.ContainsKey(robit))
                    edges[robit] = PooledList<RoBit>.Create();

                foreach (var joint in robit.joints)
                {
                    var a = joint.GetPartA(true).roBit;
                    var b = joint.GetPartB(true).roBit;

                    if (!edges.TryGetValue(a, out var aEdges))
                    {
                        aEdges = PooledList<RoBit>.Create();
                        edges[a] = aEdges;
                    }
                    aEdges.Add(b);

                    if (!edges.TryGetValue(b, out var bEdges))
                    {
                        bEdges = PooledList<RoBit>.Create();
                        edges[b] = bEdges;
                    }
                    bEdges.Add(a);
                }
            }
        }

        /// <summary>
        /// Returns the pooled edge lists and group sets to their pools before the containers are
        /// emptied; Restore calls this when going back to frozen.
        /// </summary>
        private void FreeRoBitRelationshipContainers()
        {
            foreach (var val in roBitEdges.Values)
                val.Dispose();
            foreach(var val in roBitGroups)
                val.Dispose();
            roBitGroups.Clear();
            roBitEdges.Clear();
        }

        /// <summary>
        /// Lowers solver iterations for RoBits joined to many heavier RoBits. Neighbours come from
        /// joints that have a liveJoint. For each RoBit, factor runs from the minimum to the
        /// maximum problematic mass ratio, multiplied by thresholdRatio each step; whenever more
        /// than 3 neighbours outweigh mass times factor, maxIterations drops by that count times
        /// lossMultiplier, floored at Physics.defaultSolverIterations.
        /// </summary>
        private void AssignIterationCount(List<RoBit> inRobits)
        {
            using (var neighbors = PooledDictionary<RoBit, PooledList<RoBit>>.Create())
            {
                foreach (var pair in inRobits)
                {
                    if (!neighbors.TryGetValue(pair, out PooledList<RoBit> l))
                    {
                        l = PooledList<RoBit>.Create();
                        neighbors[pair] = l;
                    }
                    foreach (var joint in pair.joints.Where(a => a.liveJoint != null))
                    {
                        var jj = joint.liveJoint;
                        RoBit a = joint.GetPartA(true).roBit;
                        RoBit b = joint.GetPartB(true).roBit;

                        if (!neighbors.TryGetValue(a, out l))
                        {
                            l = PooledList<RoBit>.Create();
                            neighbors[a] = l;
                        }
                        l.Add(b);
                        if (!neighbors.TryGetValue(b, out l))
                        {
                            l = PooledList<RoBit>.Create();
                            neighbors[b] = l;
                        }
                        l.Add(a);
                    }
                }
                
                using (var newCounts = PooledDictionary<RoBit, Int32>.Create())
                {
                    foreach (var (bit, collisions) in neighbors)
                    {
                        var settings = m_PhsyicsSettings.solverSettings;
                        float mass = bit.rigidbody.mass;
                        float maxSolverIterations = settings.maxIterations;
                        int defaultSolverIterations = Physics.defaultSolverIterations;
                        // The factor loop only advances when thresholdRatio exceeds 1, so the pass
                        // stops here otherwise.
                        if (settings.thresholdRatio <= 1f)
                            break;

                        // Example: ratios 2 to 8 with thresholdRatio 2 test factors 2, 4 and 8. A
                        // RoBit of mass 1 with four neighbours of mass 5 and lossMultiplier 1
                        // loses 4 at factor 2, 4 at factor 4 and nothing at 8, so 8 iterations in
                        // total.
                        for (float factor = settings.minProblematicMassRatio; factor <= settings.maxProblematicMassRatio; factor *= settings.thresholdRatio)
                        {
                            float threshold = mass * factor;
                            int problematicCollisions = collisions.Count(a => a.rigidbody.mass > threshold);
                            if (problematicCollisions > 3)
                                maxSolverIterations -= problematicCollisions * settings.lossMultiplier;
                        }

                        newCounts[bit] = Mathf.Max((int) maxSolverIterations, defaultSolverIterations);
                    }

                    foreach (var b in neighbors.Keys)
                    {
                        // Each RoBit takes the smallest count among itself and its neighbours;
                        // Append adds the RoBit itself. Example: its own 20 and neighbours 12 and
                        // 15 give 12.
                        b.rigidbody.solverIterations = neighbors[b].Append(b).Min(a => newCounts[a]);
                    }
                }
                foreach (var list in neighbors.Values)
                {
                    list.Dispose();
                }
                neighbors.Clear();
            }
        }

        /// <summary>
        /// Returns a live robot to its frozen snapshot. With RoBits, parts are restored by index,
        /// RoBits and the script entity are recycled and the robot GameObject comes back. A held
        /// robot is re-posed around the held part, or the heaviest RoBit's first part if no hand
        /// was on it, instead of jumping to the saved pose; otherwise the saved pose is applied
        /// relative to inRelativeTransform. Does nothing without a snapshot.
        /// </summary>
        private void Restore(Hand inHand, Transform inRelativeTransform)
        {
            if (m_RestoreData == null)
                return;

            Boolean restoreFromData = !isHeld;

            if (usingRoBits)
            {
                Hand holdingHand = null;
                Part heldPart = null;
                Boolean alreadyHeld = false;
                Vector3 partPosition = Vector3.zero;
                Quaternion partRotation = Quaternion.identity;

                FreeRoBitRelationshipContainers();
                if (isHeld)
                {
                    Hand inputHand = (inHand as VRHandBase)?.otherHand;

                    Boolean inputHandHoldingRobot = IsHolding(inHand);
                    Boolean otherHandHoldingRobot = IsHolding(inputHand);

                    // the robot might be held by the other hand as well, so account for that
                    alreadyHeld = inputHandHoldingRobot || otherHandHoldingRobot;

                    // inHand is used unless only the other hand holds the robot.
                    holdingHand = inputHandHoldingRobot || !otherHandHoldingRobot ? inHand : inputHand;

                    if (alreadyHeld)
                    {
                        heldPart = GetHeldPart(holdingHand);
                    }
                    else
                    {
                        heldPart = FindHeaviestRoBit().parts[0];
                    }

                    if (heldPart != null)
                    {
                        partPosition = heldPart.cachedTransform.position;

                        if (alreadyHeld)
                        {
                            Vector3 oldAnchor = heldPart.robot.cachedTransform.position;
                            Vector3 newAnchor = heldPart.roBit.cachedTransform.TransformPoint(heldPart.roBit.throwable.GetHandAnchor(holdingHand));
                            // Places the part so the hand's anchor on its RoBit lands on the hover
                            // sphere: the hover position, plus the offset from the anchor to the
                            // robot origin, plus the part's offset from that origin.
                            partPosition = holdingHand.hoverSphereTransform.position + (oldAnchor - newAnchor) + (partPosition - oldAnchor);
                        }


                        partRotation = heldPart.cachedTransform.rotation;
                    }
                }

                for (int i = 0; i < m_Parts.Count; i++)
                {
                    // Requires m_Parts to have the same order and count as when the snapshot was
                    // taken, since parts are matched by index.
                    m_Parts[i].Restore(m_RestoreData.parts[i]);
                }

                for (int i = 0; i < m_RoBits.Count; i++)
                {
                    RoBit robit = m_RoBits[i];
                    robit.gameObject.SetActive(true);
                    robit.throwable.DetachFromHands();
                    // Pick-up and drop handlers are removed before recycling so the pooled RoBit
                    // no longer calls back into this robot.
                    robit.throwable.onPickUp -= OnPickUp;
                    robit.throwable.onDrop -= OnDrop;
                    robit.massProperties.Clear(false);
                    if (!robit.isRecycled)
                        manager.RecycleRoBit(robit);
                }
                m_RoBits.Clear();

                // Destroy existing RSEntity
                if (robotEntity != null)
                {
                    manager.RecycleRobotEntity(robotEntity);
                    robotEntity = null;
                }

                m_Throwable.isFloating = true;
                gameObject.SetActive(true);

                if (heldPart != null)
                {
                    restoreFromData = false;
                    OrientByPart(heldPart, partPosition, partRotation);
                    if (alreadyHeld)
                    {
                        heldPart.attachThrowable.ForceAttach(holdingHand);
                    }
                }
            }
            else
            {
                m_Throwable.isFloating = true;
            }

            if (restoreFromData)
            {
                Vector3 position = m_RestoreData.position;
                Quaternion rotation = m_RestoreData.rotation;
                if (inRelativeTransform != null)
                {
                    inRelativeTransform.TransformPointAndRotation(ref position, ref rotation);
                }
                cachedTransform.SetPositionAndRotation(position, rotation);
            }

            m_RestoreData = null;
        }

        /// <summary>
        /// Connected components by depth-first search: visitedSet starts with every RoBit and holds
        /// those not yet reached; each pass seeds from any remaining RoBit and removes everything
        /// reachable from it. Example: A–B–C and a lone D give {A, B, C} and {D}. The caller owns
        /// the created sets.
        /// </summary>
        private void FindContiguousRoBitGroups(List<PooledSet<RoBit>> RoBitGroups, List<RoBit> robits, Dictionary<RoBit, PooledList<RoBit>> edges)
        {
            using (var visitedSet = PooledSet<RoBit>.Create(robits))
            {
                while (visitedSet.Count > 0)
                {
                    var subGraph = PooledSet<RoBit>.Create();
                    FindContiguousRoBitGroupsHelper(visitedSet, edges, visitedSet.First(), subGraph);
                    RoBitGroups.Add(subGraph);
                }
            }
        }

        /// <summary>
        /// Recursive, so stack depth grows with the longest chain of connected RoBits.
        /// </summary>
        private void FindContiguousRoBitGroupsHelper(PooledSet<RoBit> workSet, Dictionary<RoBit, PooledList<RoBit>> edges, RoBit root, PooledSet<RoBit> currentGroup)
        {
            workSet.Remove(root);
            currentGroup.Add(root);
            if(edges.TryGetValue(root, out PooledList<RoBit> edgeList))
            {
                foreach (var vertex in edgeList)
                {
                    if (workSet.Contains(vertex))
                        FindContiguousRoBitGroupsHelper(workSet, edges, vertex, currentGroup);
                }
            }
        }

        /// <summary>
        /// Returns the RoBit with the most mass
        /// </summary>
        public Rigidbody FindHeaviestRigibody()
        {
            // A single-body robot returns its own rigidbody; with RoBits the result is null when
            // no RoBit has positive mass.
            if (!usingRoBits)
                return throwable.rigidbody;
            else
                return FindHeaviestRoBit()?.rigidbody;
        }
        /// <summary>
        /// Strictly greater-than starting from 0, so ties keep the earlier RoBit and an empty list
        /// gives null.
        /// </summary>
        private RoBit FindHeaviestRoBit()
        {
            RoBit heaviest = null;
            float maxWeight = 0;
            for (int i = 0; i < m_RoBits.Count; i++)
            {
                if (m_RoBits[i].rigidbody.mass > maxWeight)
                {
                    maxWeight = m_RoBits[i].rigidbody.mass;
                    heaviest = m_RoBits[i];
                }
            }
            return heaviest;
        }

        /// <summary>
        /// Returns the Rigidbody with the most volume
        /// </summary>
        public Rigidbody FindBiggestRigidbody()
        {
            if (!usingRoBits)
                return throwable.rigidbody;
            else
                return FindBiggestRoBit()?.rigidbody;
        }
        /// <summary>
        /// Starts at -1 so a RoBit with zero volume can still be chosen; null only when there are
        /// no RoBits.
        /// </summary>
        private RoBit FindBiggestRoBit()
        {
            RoBit biggest = null;
            float maxWeight = -1;
            for (int i = 0; i < m_RoBits.Count; i++)
            {
                float volume = m_RoBits[i].volume;
                if (volume > maxWeight)
                {
                    maxWeight = volume;
                    biggest = m_RoBits[i];
                }
            }
            return biggest;
        }

        /// <summary>
        /// Insertion sort of roBitGroups by bounds diagonal, largest first, measured in the robot
        /// transform. Bounds are recomputed on every comparison, so cost grows with the square of
        /// the group count times the parts per group. Skipped when there are fewer than two RoBits.
        /// </summary>
        private void SortRoBitGroupsByVolume()
        {
            if(this.roBits.Count <= 1)
                return;

            for (int i = 1; i < roBitGroups.Count; i++)
            {
                PooledSet<RoBit> group = roBitGroups[i];
                float param = CalculateRobitGroupBounds(transform, roBitGroups[i]).size.magnitude;
                int j = i - 1;
                // Larger groups move ahead of smaller ones; sizes [3, 5, 1] become [5, 3, 1].
                while (j >= 0 && CalculateRobitGroupBounds(transform, roBitGroups[j]).size.magnitude < param)
                {
                    roBitGroups[j + 1] = roBitGroups[j];
                    j--;
                }
                roBitGroups[j + 1] = group;
            }
        }

        /// <summary>
        /// Returns the RoBit group with the largest volume.
        /// </summary>
        public PooledSet<RoBit> FindBiggestRoBitGroup(out Bounds largestBounds)
        {
            // Returns the first group with the largest bounds diagonal together with its bounds,
            // or null and default bounds when there are no groups.
            PooledSet<RoBit> biggest = null;
            largestBounds = default;
            Bounds bounds;
            foreach (var group in roBitGroups)
            {
                bounds = CalculateRobitGroupBounds(transform, group);
                if (biggest == null)
                {
                    biggest = group;
                    largestBounds = bounds;
                }
                else if (bounds.size.magnitude > largestBounds.size.magnitude)
                {
                    biggest = group;
                    largestBounds = bounds;
                }
            }
            return biggest;
        }

        /// <summary>
        /// Moves and rotates the robot so inPart lands at the world pose (inPos, inRot) without
        /// changing its pose within the robot. The part's rotation relative to the robot is R, the
        /// robot rotation becomes inRot times R inverse, and the position is inPos minus the part's
        /// local offset rotated and multiplied by localScale.x, because InverseTransformPoint
        /// removes scale; the scale setter keeps scale uniform.
        /// </summary>
        public void OrientByPart(Part inPart, Vector3 inPos, Quaternion inRot)
        {
            Quaternion localPartRot = Quaternion.Inverse(cachedTransform.rotation) * inPart.cachedTransform.rotation;
            localPartRot = inRot * Quaternion.Inverse(localPartRot);
            Vector3 localPartPos = inPos - (localPartRot * (cachedTransform.localScale.x * cachedTransform.InverseTransformPoint(inPart.cachedTransform.position)));
            cachedTransform.SetPositionAndRotation(localPartPos, localPartRot);
        }

        /// <summary>
        /// Held RoBits take LiveHeldMass without a hand-count factor, unlike OnPickUp; every other
        /// RoBit has its mass reset.
        /// </summary>
        private void UpdateLiveHeldMasses()
        {
            float heldValue = LiveHeldMass;
            for (int i = 0, c = m_RoBits.Count; i < c; i++)
            {
                if (m_RoBits[i].throwable.isAttached)
                {
                    m_RoBits[i].rigidbody.mass = heldValue;
                }
                else
                {
                    m_RoBits[i].ResetMass();
                }
            }
        }

        /// <summary>
        /// Passes part of the held body's velocity change to each unheld RoBit in proportion to
        /// mass: a RoBit of mass 10 beside a held body of mass 1000 receives one hundredth of
        /// velocityDelta.
        /// </summary>
        private void OnHeldRoBitUpdate(Throwable inThrowable, Vector3 velocityDelta)
        {
            for (int i = 0, c = m_RoBits.Count; i < c; i++)
            {
                RoBit bit = m_RoBits[i];
                if (bit.throwable.attachedHandCount == 0)
                {
                    bit.rigidbody.velocity += (velocityDelta * (1 / (inThrowable.rigidbody.mass / bit.rigidbody.mass)));
                }
            }
        }

        /// <summary>
        /// Collects distinct valid transmitter ids from every actuator's signals; List.Contains
        /// makes this quadratic in the number of ids. With inClearList false the results are
        /// appended and ids already present are not repeated.
        /// </summary>
        public void GetTransmitterIDs(List<TransmitterID> outIDs, Boolean inClearList = true)
        {
            if (inClearList)
                outIDs.Clear();

            for (int i = 0, c = m_Actuators.Count; i < c; i++)
            {
                var list = m_Actuators[i].data.signals;
                for (int j = 0, l = list.Count; j < l; j++)
                {
                    var signalData = list[j];
                    TransmitterID id = signalData.transmitterID;
                    if (id != TransmitterID.Invalid && !outIDs.Contains(id))
                        outIDs.Add(id);
                }
            }
        }

        /// <summary>
        /// When settings require microcontrollers and the robot has none, nothing happens at all:
        /// actuators are not switched, batteries are not recharged and no routine starts or stops.
        /// </summary>
        private void SetPowered(bool inPowered)
        {
            if (GameSettings.properties.requireMicrocontrollers.Value && m_ScriptHubs.Count == 0)
            {
                return;
            }

            // Toggle on/off of robot's actuators (wheel movement, arm movement, etc)
            for (int i = 0; i < m_Actuators.Count; i++)
            {
                m_Actuators[i].SetPowered(inPowered);
            }

            // Recharge batteries so that controllables reset to full power
            for (int i = 0; i < m_Batteries.Count; i++)
            {
                m_Batteries[i].Recharge();
            }

            if (inPowered)
            {
                // With RoBits the routine runs on the first RoBit, because SpawnRoBits disables
                // the robot's own GameObject; otherwise the robot hosts it, in the Update phase.
                m_ActuatorRoutine.Replace(usingRoBits ? m_RoBits[0] : this as MonoBehaviour, ActuatorRoutine()).SetPhase(RoutinePhase.Update);
            }
            else
            {
                m_ActuatorRoutine.Stop();
            }
        }

        private Routine m_ActuatorRoutine;
        private const float k_ChargeRamp = 10f;
        /// <summary>
        /// Runs once per frame until the robot is frozen again. With batteries required, the total
        /// charge of non-empty batteries sets an actuator power multiplier, and the power the
        /// actuators report drawing is discharged evenly from those batteries. Without that
        /// setting, actuators always get full power and nothing discharges.
        /// </summary>
        private IEnumerator ActuatorRoutine()
        {
            bool requireBatteries = GameSettings.properties.requireBatteries.Value;

            while (!isFrozen)
            {
                // The first part of the system that must be updated is the power relay system.
                // calculate how much power flows out of the battery
                float controllablePowerMultiplier = 1;

                int activeBatteries = 0;
                if (requireBatteries)
                {
                    float batteryPower = 0;
                    for (int i = 0; i < m_Batteries.Count; i++)
                    {
                        if (m_Batteries[i].charge > 0)
                        {
                            batteryPower += m_Batteries[i].charge;
                            activeBatteries++;
                        }
                    }
                    // Linear ramp below k_ChargeRamp: total charge 4 gives 0.4, 10 or more gives
                    // 1, and no charged battery gives 0.
                    controllablePowerMultiplier = batteryPower > k_ChargeRamp ? 1 : batteryPower / k_ChargeRamp;
                }

                // second calculate the power the controllables required
                float powerDrawn = 0;
                for (int i = 0; i < m_Actuators.Count; i++)
                {
                    powerDrawn += m_Actuators[i].Power(controllablePowerMultiplier);
                }

                // third add the power back into the storage device.
                if (requireBatteries && activeBatteries > 0)
                {
                    // Example: 6 units drawn with 3 charged batteries discharges 2 from each;
                    // empty batteries are left alone.
                    powerDrawn /= activeBatteries;
                    for (int i = 0; i < m_Batteries.Count; i++)
                    {
                        if(m_Batteries[i].charge > 0)
                            m_Batteries[i].Discharge(powerDrawn);
                    }
                }

                yield return null;
            }
        }

        #endregion // RoBits

        #region Parts

        /// <summary>
        /// Constant-time lookup in m_PartMap, which InsertPart and RemovePart keep in step with
        /// m_Parts; an unknown id gives null.
        /// </summary>
        public Part FindPart(uint inRuntimeId)
        {
            if (m_PartMap.TryGetValue(inRuntimeId, out Part result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Finds the part specified by the given predicate.
        /// </summary>
        public Part FindPart(Predicate<Part> inPredicate)
        {
            for (int i = 0; i < m_Parts.Count; i++)
            {
                if (inPredicate(m_Parts[i]))
                {
                    return m_Parts[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds parts that are instances of T, which may be a class or an interface; the cast goes
        /// through object because T is unconstrained. clearList empties outParts first, otherwise
        /// results are appended.
        /// </summary>
        public void FindParts<T>(ICollection<T> outParts, Boolean clearList = false)
        {
            if (clearList)
                outParts.Clear();

            for (int i = 0; i < m_Parts.Count; i++)
            {
                if (m_Parts[i] is T)
                    outParts.Add((T)(object)m_Parts[i]);
            }
        }

        public void FindParts(PartType inType, ICollection<Part> outParts, Boolean clearList = false)
        {
            if (clearList)
                outParts.Clear();

            for (int i = 0; i < m_Parts.Count; i++)
            {
                if (m_Parts[i].partType == inType)
                    outParts.Add(m_Parts[i]);
            }
        }

        public void FindParts(Predicate<Part> inPredicate, ICollection<Part> outParts, Boolean clearList = false)
        {
            if (clearList)
                outParts.Clear();

            for (int i = 0; i < m_Parts.Count; i++)
            {
                if (inPredicate(m_Parts[i]))
                    outParts.Add(m_Parts[i]);
            }
        }

        /// <summary>
        /// Linear search, since groups have no id map.
        /// </summary>
        public PartGroup FindGroup(uint inRuntimeId)
        {
            for (int i = 0; i < m_Groups.Count; i++)
            {
                if (m_Groups[i].runtimeId == inRuntimeId)
                {
                    return m_Groups[i];
                }
            }
            return null;
        }

        #endregion // Parts
        
        #region Links

        /// <summary>
        /// Links form a two-level map: source part runtime id, then internal id, then destination
        /// part runtime id. Setting an existing internal id overwrites its destination, and the
        /// event fires on every call.
        /// </summary>
        public void SetPartLink(uint inSrcId, uint inInteralId, uint inDestId)
        {
            if (!m_PartLinks.TryGetValue(inSrcId, out Dictionary<uint, uint> dict))
            {
                dict = new Dictionary<uint, uint>();
                m_PartLinks[inSrcId] = dict;
            }
            dict[inInteralId] = inDestId;
            NotifyPartLinksChanged();
        }

        public void RemovePartLink(uint inSrcId, uint inInteralId)
        {
            // A missing source or internal id logs an error and raises no event.
            if (!m_PartLinks.TryGetValue(inSrcId, out Dictionary<uint, uint> dict) || !dict.Remove(inInteralId))
            {
                Debug.LogError($"[{GetType()}] Tried to remove part link that didn't exists.");
                return;
            }
            NotifyPartLinksChanged();
        }

        /// <summary>
        /// Empties a source's links and, with removeIndex, drops its entry as well; the event fires
        /// only if links were actually removed. Example: a source with 2 links notifies, while one
        /// with an empty dictionary does not, even when its entry is dropped.
        /// </summary>
        public void ClearAllLinksFromPart(uint inSrcId, Boolean removeIndex = false)
        {
            bool notify = false;
            if (m_PartLinks.TryGetValue(inSrcId, out Dictionary<uint, uint> dict))
            {
                notify = dict.Count > 0;
                dict.Clear();
            }
            if (removeIndex)
            {
                m_PartLinks.Remove(inSrcId);
            }
            if (notify)
            {
                NotifyPartLinksChanged();
            }
        }

        #endregion // Links

        #region Merging/Splitting

        /// <summary>
        /// Merges this robot with another one.
        /// </summary>
        public void Merge(Robot other, List<BuildJoint.Config> inJoints)
        {
            // Absorbs another robot and creates the given new joints. Parts, build joints, groups
            // and links move here, the other robot is recycled, and each config becomes a
            // BuildJoint whose type comes from the joint cache, else None when cluster prediction
            // marks it, else the config's own type. Both GameObjects stay inactive during the
            // transfer. Does nothing unless this robot is editable.
            if (!isEditable)
            {
                return;
            }

            gameObject.SetActive(false);
            other.gameObject.SetActive(false);

            // The other robot's parts are copied first because its list empties during the move,
            // and the snap sound chooses its event from what was added.
            PooledList<Part> otherRobotParts = PooledList<Part>.Create();
            otherRobotParts.AddRange(other.parts);

            m_Throwable.isFloating = true;
            // Iterating from the end appends the other robot's parts here in reverse order.
            for (int i = other.m_Parts.Count - 1; i >= 0; i--)
            {
                Part p = other.m_Parts[i];
                other.RemovePart(p);
                AddPart(p);
            }

            for (int i = other.m_BuildJoints.Count - 1; i >= 0; i--)
            {
                BuildJoint j = other.m_BuildJoints[i];
                other.RemoveBuildJointAt(i);
                j.transform.parent = transform;
                AddBuildJoint(j);
            }

            for (int i = 0, c = other.m_Groups.Count; i < c; ++i)
            {
                // Groups keep their identity and only change owner.
                other.m_Groups[i].robot = this;
            }
            m_Groups.AddRange(other.m_Groups);
            other.m_Groups.Clear();

            foreach (var (srcId, dict) in other.m_PartLinks)
            {
                // Each source's links are copied into a new dictionary; a source id already
                // present here is replaced, not merged.
                m_PartLinks[srcId] = new Dictionary<uint, uint>();
                foreach (var (internalId, destId) in dict)
                {
                    m_PartLinks[srcId][internalId] = destId;
                }
            }

            manager.RecycleRobot(other);

            Vector3 soundPos = Vector3.zero;
            s_TmpJointsToMakeNone.Clear();

            // Cluster prediction: for each non-Static config, the Hub end is the source and the
            // other end the destination, whose set collects the non-hub parts of every joint
            // already on that hub. A Static config joining two parts where one is in the other's
            // set is queued as None. Example: hub H joins P and Q, a new config links H to R, so
            // R's set is {P, Q}, and a Static R–P config becomes None.
            using (var possibleJointClusters = PooledDictionary<uint, PooledSet<uint>>.Create())
            {
                foreach (BuildJoint.Config config in inJoints)
                {
                    // not interested in static/none joints for cluster prediction
                    if (config.relationship == JointRelationship.Static)
                        continue;

                    // don't care about other part
                    Part srcPart = config.snapA.part.partType == PartType.Hub ? config.snapA.part : config.snapB.part;
                    Part dstPart = config.snapA.part.partType != PartType.Hub ? config.snapA.part : config.snapB.part;

                    if (!possibleJointClusters.TryGetValue(dstPart.runtimeId, out PooledSet<uint> set))
                    {
                        set = PooledSet<uint>.Create();
                        possibleJointClusters[dstPart.runtimeId] = set;
                    }

                    foreach (var joint in srcPart.buildJoints)
                    {
                        var jointPart = joint.snapA.part.partType == PartType.Hub ? joint.snapB.part : joint.snapA.part;
                        set.Add(jointPart.runtimeId);
                    }
                }

                foreach (var config in inJoints)
                {
                    if (config.relationship != JointRelationship.Static)
                        continue;

                    if (possibleJointClusters.TryGetValue(config.snapA.part.runtimeId, out PooledSet<uint> dstHubParts))
                    {
                        if (dstHubParts.Contains(config.snapB.part.runtimeId))
                        {
                            s_TmpJointsToMakeNone.Add(config);
                        }
                    }   
                    if (possibleJointClusters.TryGetValue(config.snapB.part.runtimeId, out var srcHubParts))
                    {
                        if (srcHubParts.Contains(config.snapA.part.runtimeId))
                        {
                            s_TmpJointsToMakeNone.Add(config);
                        }
                    }
                }

                // The pooled sets go back to their pool before the dictionary itself is disposed.
                foreach (var set in possibleJointClusters.Values)
                    set.Dispose();
            }

            for (int i = 0; i < inJoints.Count; i++)
            {
                BuildJoint.Config c = inJoints[i];
                bool predictState = true;
                // A type cached from an earlier split between the same parts and snap ids wins and
                // turns off state prediction in Init.
                if (manager.jointCache.RetrieveJointType(c.snapA.part.runtimeId, c.snapA.snapID, c.snapB.part.runtimeId, c.snapB.snapID, out JointType jointType))
                {
                    c.jointType = jointType;
                    predictState = false;
                }
                else if (s_TmpJointsToMakeNone.Contains(c))
                {
                    c.jointType = JointType.None;
                }

                BuildJoint newJoint = manager.SpawnBuildJoint(cachedTransform);
                newJoint.Init(BuildJoint.runtimeIdGenerator.NextId(), c, predictState);
                AddBuildJoint(newJoint);
                // soundPos sums new joint positions; it is averaged below so the snap sound plays
                // at the mean joint position.
                soundPos += newJoint.cachedTransform.position;
            }

            UpdateJointsAndBounds();

            // With no joints the average is skipped, which avoids dividing by zero, and no snap
            // sound plays.
            if (inJoints.Count == 0)
            {
                Debug.Log("NO JOINTS ON ROBOT MERGE!");
            }
            else
            {
                soundPos /= inJoints.Count;
                PlayRobotSnapSound(otherRobotParts, inJoints, soundPos);
            }
            otherRobotParts.Dispose();

            gameObject.SetActive(true);
            NotifyMerged();
        }

        /// <summary>
        /// Plays a sound for snapping a robot together.
        /// </summary>
        private void PlayRobotSnapSound(IList<Part> inRobotParts, List<BuildJoint.Config> inJoints, Vector3 soundPos)
        {
            // Picks one audio event: an actuator, wheel or arm joint among the new joints takes
            // priority; else a single added part picks by being a microcontroller or by its
            // initial mass variant; else 2 to 64 added parts share a mass-variant event only when
            // all have the same variant. Anything else keeps the default event.
            const int defaultSnapSound = -831971329;
            int foundPostEventId = defaultSnapSound;

            // 1. Joint is weak, medium, or strong joint
            int numActuatorJoints = 0;
            // Counts at most one match and breaks, so this acts as an any-check.
            foreach (BuildJoint.Config joint in inJoints.Where(x => x.relationship == JointRelationship.Actuator || x.relationship == JointRelationship.Wheel || x.relationship == JointRelationship.Arm))
            {
                ++numActuatorJoints;
                break;
            }

            if (numActuatorJoints > 0)
            {
                foundPostEventId = 1949578746;
            }
            else if (inRobotParts.Count == 1)
            {
                // 2. Part being added is microcontroller
                // 3-5. Part being added is small, medium, or large part based on part.metaData
                Part part = inRobotParts[0];
                if (part.partType == PartType.Microcontroller)
                {
                    foundPostEventId = -72776344;
                }
                else if (part.metadata != null)
                {
                    switch (part.metadata.InitialMassVariant)
                    {
                        case MassVariantTag.Small:
                            foundPostEventId = -74959053;
                            break;
                        case MassVariantTag.Medium:
                            foundPostEventId = -1717487299;
                            break;
                        case MassVariantTag.Large:
                            foundPostEventId = -358411877;
                            break;
                    }
                }
            }
            else if (inRobotParts.Count > 1 && inRobotParts.Count < 65 && inRobotParts[0].metadata != null && inRobotParts[0].metadata.InitialMassVariant != MassVariantTag.Num)
            {
                // 6-8. All parts are of the same mass level
                // from MassVariant
                bool allSimilar = true;
                // Each part is compared with the one before it, so a single part without metadata
                // or with a different variant ends the check.
                for (int i = 1; allSimilar && i < inRobotParts.Count; i++)
                {
                    if (inRobotParts[i].metadata == null || inRobotParts[i].metadata.InitialMassVariant != inRobotParts[i - 1].metadata.InitialMassVariant)
                    {
                        allSimilar = false;
                        break;
                    }
                }
                if (allSimilar)
                {
                    switch (inRobotParts[0].metadata.InitialMassVariant)
                    {
                        case MassVariantTag.Small:
                            foundPostEventId = -74959053;
                            break;
                        case MassVariantTag.Medium:
                            foundPostEventId = -1717487299;
                            break;
                        case MassVariantTag.Large:
                            foundPostEventId = -358411877;
                            break;
                    }
                }
            }

            AudioEngine.PostEvent(foundPostEventId, audioObject, AudioEventFlags.None)
                .OverridePosition(soundPos);
        }

        /// <summary>
        /// Creates a new robot from one of the parts on this robot.
        /// 
        /// If this is the only part (or the only hub) on the robot, nothing happens.
        /// </summary>
        public Robot SplitPart(Part inPart)
        {
            // Detaches one part into a new floating robot at that part's pose. Every joint
            // touching it is removed, with its type cached first so a later merge can restore it,
            // and brokeFixedJoints is set for any removed joint whatever its type. Needs an
            // editable, floating robot with at least two parts.
            if (!isEditable || !throwable.isFloating || m_Parts.Count < 2)
                return null;

            if (inPart.robot == this && m_Parts.Contains(inPart))
            {
                // The snap preview describes the old set of parts, so it is freed before anything
                // moves.
                InvalidatePreview();
                Robot newRobot = manager.SpawnRobot();
                newRobot.transform.SetPositionAndRotation(inPart.transform.position, inPart.transform.rotation);
                newRobot.throwable.isFloating = true;

                RemovePart(inPart);
                newRobot.AddPart(inPart);

                Boolean brokeFixedJoints = false;
                for (int i = m_BuildJoints.Count - 1; i >= 0; i--)
                {
                    BuildJoint j = m_BuildJoints[i];
                    if (j.IsPartConnected(inPart))
                    {
                        manager.jointCache.TryCacheJointType(j);
                        brokeFixedJoints = true;
                        j.RemovePart(inPart);
                        RemoveBuildJointAt(i);
                        manager.RecycleBuildJoint(j);
                        j.jointType = JointType.None;
                    }
                }

                UpdateJointsAndBounds();
                NotifySplit();

                if (brokeFixedJoints)
                {
                    var handle = AudioEngine.PostEvent(1097633991, newRobot.audioObject, AudioEventFlags.None);
                    handle.OverridePosition(newRobot.transform.TransformPoint(newRobot.bounds.center));
                }

                return newRobot;
            }
            else
            {
                Debug.Log("Robot cannot break part that it does not have.");
                return null;
            }
        }

        /// <summary>
        /// Creates a new robot based on the given SplitGroup (all connected parts or all parts in split group)
        /// </summary>
        public Robot SplitConnectedParts(Part inPart)
        {
            // Only acts when the robot is broken (more than one split group): inPart's whole split
            // group moves into a new robot. Returns null when inPart is in no split group.
            if (!isEditable || !throwable.isFloating || !isBroken || inPart.robot != this || !m_Parts.Contains(inPart))
                return null;

            for (int i = 0; i < m_SplitGroups.Count; i++)
            {
                PooledList<Part> pl = m_SplitGroups[i];
                if (pl.Contains(inPart))
                {
                    InvalidatePreview();
                    // SpawnRobotFromParts places the new robot at the first listed part's pose and
                    // reports whether any joint to a part left behind was broken.
                    Robot newRobot = SpawnRobotFromParts(pl, false, out bool brokeJoints);

                    UpdateJointsAndBounds();
                    NotifySplit();

                    if (brokeJoints)
                    {
                        var handle = AudioEngine.PostEvent(1097633991, newRobot.audioObject, AudioEventFlags.None);
                        handle.OverridePosition(newRobot.transform.TransformPoint(newRobot.bounds.center));
                    }

                    return newRobot;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new robot based on the given group.
        /// </summary>
        public Robot SplitGroup(PartGroup group)
        {
            // Moves every part of the group into a new robot; inside MovePartsToRobot the group
            // itself follows its parts there.
            if (!isEditable || !throwable.isFloating || group.robot != this)
            {
                return null;
            }

            InvalidatePreview();
            Robot newRobot = SpawnRobotFromParts(group.parts, false, out Boolean brokeJoints);

            UpdateJointsAndBounds();
            NotifySplit();

            if (brokeJoints)
            {
                var handle = AudioEngine.PostEvent(1097633991, newRobot.audioObject, AudioEventFlags.None);
                handle.OverridePosition(newRobot.transform.TransformPoint(newRobot.bounds.center));
            }

            return newRobot;
        }

        /// <summary>
        /// Splits parts from this robot into the given robot.
        /// </summary>
        public void SplitPartsToRobot(Robot inRobot, IList<Part> inParts, Boolean inAttachToHand = false)
        {
            // When every part has left, this robot is recycled instead of refreshed; the receiving
            // robot always refreshes its joints and bounds.
            MovePartsToRobot(inRobot, inParts, inAttachToHand, out Boolean brokeJoints);

            if (m_Parts.Count == 0)
            {
                manager.RecycleRobot(this);
            }
            else
            {
                UpdateJointsAndBounds();
                NotifySplit();
            }

            inRobot.UpdateJointsAndBounds();
        }

        /// <summary>
        /// Splits parts from this robot into the given robot.
        /// </summary>
        public void SplitPartsToRobot(Robot inRobot, List<IList<Part>> inGroups, out Boolean outBrokeJoints)
        {
            // Moves several part lists in turn and reports whether any of them broke a joint.
            outBrokeJoints = false;
            for (int i = 0, c = inGroups.Count; i < c; ++i)
            {
                MovePartsToRobot(inRobot, inGroups[i], false, out Boolean brokeGroupJoints);
                outBrokeJoints |= brokeGroupJoints;
            }

            if (m_Parts.Count == 0)
            {
                manager.RecycleRobot(this);
            }
            else
            {
                UpdateJointsAndBounds();
                NotifySplit();
            }

            inRobot.UpdateJointsAndBounds();
        }

        /// <summary>
        /// Gets the selection list.
        /// </summary>
        public Int32 GetSelectionLists(List<IList<Part>> outLists, SelectionListsOption inOption)
        {
            // Fills outLists with the selected connected groups and returns their total part
            // count. The whole robot is one list when it has one part, or is unbroken and either
            // the split-group option is used or every part is selected. A group counts when any of
            // its parts is selected.
            outLists.Clear();
            if (m_Parts.Count > 1 && (isBroken || (inOption >= SelectionListsOption.SelectionOnly && !allPartsSelected)))
            {
                Int32 total = 0;
                IList<PooledList<Part>> groups;
                if (inOption >= SelectionListsOption.SelectionOnly)
                {
                    // With SelectionOnly, groups are rebuilt so a joint separates when it is None
                    // or when only one of its parts is selected; they live in the static
                    // s_TmpSelectionGroups and stay valid only until the next rebuild.
                    ClearPartTmpGroups();
                    ClearSplitGroups(s_TmpSelectionGroups);
                    for (Int32 i = 0; i < m_BuildJoints.Count; i++)
                    {
                        AddJointPartsToDisposableGroups(m_BuildJoints[i], s_TmpSelectionGroups, IsSelectionGroupSeparator, false);
                    }
                    // Stray parts include MultiParts here, as they do for split groups.
                    AddStrayPartsToGroups(s_TmpSelectionGroups, true);
                    groups = s_TmpSelectionGroups;
                }
                else
                {
                    groups = m_SplitGroups;
                }

                for (Int32 i = 0, c = groups.Count; i < c; ++i)
                {
                    PooledList<Part> gr = groups[i];
                    if (ArePartsSelected(gr))
                    {
                        outLists.Add(gr);
                        total += gr.Count;
                    }
                }
                return total;
            }

            // Example: an unbroken 5-part robot with every part selected yields the single full
            // list and returns 5.
            outLists.Add(parts);
            return m_Parts.Count;
        }

        /// <summary>
        /// True when any part in the group is selected, not only when all are.
        /// </summary>
        private Boolean ArePartsSelected(List<Part> inGroup)
        {
            for (Int32 i = 0, c = inGroup.Count; i < c; ++i)
            {
                if (inGroup[i].isSelected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Spawns a robot out of the given parts.
        /// </summary>
        private Robot SpawnRobotFromParts(IList<Part> inParts, Boolean inAttachToHand, out Boolean outBrokeJoints)
        {
            // The new robot takes the pose of the first listed part as its origin; parts keep
            // their world pose when reparented.
            Robot newRobot = manager.SpawnRobot();
            newRobot.transform.SetPositionAndRotation(inParts[0].transform.position, inParts[0].transform.rotation);

            MovePartsToRobot(newRobot, inParts, inAttachToHand, out outBrokeJoints);

            newRobot.UpdateJointsAndBounds();
            return newRobot;
        }

        /// <summary>
        /// Transfers parts last to first. A part's group moves with it the first time one of its
        /// parts comes through. For each joint still owned here: if the other end is also moving,
        /// the joint moves too; otherwise its type is cached, the moved part detached, its type set
        /// to None and it is recycled, marking a broken joint. With inAttachToHand, a hand holding
        /// a moved part is moved onto that part.
        /// </summary>
        private void MovePartsToRobot(Robot inRobot, IList<Part> inParts, Boolean inAttachToHand, out Boolean outBrokeJoints)
        {
            inRobot.gameObject.SetActive(false);
            gameObject.SetActive(false);

            outBrokeJoints = false;
            for (Int32 i = inParts.Count - 1; i >= 0; i--)
            {
                Part part = inParts[i];
                RemovePart(part);
                inRobot.AddPart(part);

                // The ownership check makes a group move only once, even though several of its
                // parts pass through here.
                if (part.group != null && part.group.robot == this)
                {
                    part.group.robot = inRobot;
                    inRobot.m_Groups.Add(part.group);
                    m_Groups.Remove(part.group);
                }

                // Iterating backwards keeps indices valid if the part's joint list shrinks as
                // joints are removed or recycled.
                for (Int32 j = part.buildJoints.Count - 1; j >= 0; j--)
                {
                    BuildJoint joint = part.buildJoints[j];
                    if (joint.robot == this)
                    {
                        if (inParts.Contains(joint.GetOtherPart(part)))
                        {
                            RemoveBuildJoint(joint);
                            joint.transform.parent = inRobot.transform;
                            inRobot.AddBuildJoint(joint);
                        }
                        else
                        {
                            outBrokeJoints = true;
                            manager.jointCache.TryCacheJointType(joint);
                            joint.RemovePart(part);
                            joint.jointType = JointType.None;
                            RemoveBuildJoint(joint);
                            manager.RecycleBuildJoint(joint);
                        }
                    }
                }

                if (inAttachToHand && m_HeldParts.Count != 0)
                {
                    Hand heldHand = null;
                    for (int j = 0, c = m_HeldParts.Count; j < c; j++)
                    {
                        if (m_HeldParts[j].part == part)
                        {
                            heldHand = m_HeldParts[j].hand;
                            break;
                        }
                    }

                    if (heldHand)
                    {
                        RemoveHeldPart(heldHand);
                        heldHand.DetachObject(gameObject, false);
                        part.attachThrowable.ForceAttach(heldHand);
                    }
                }
            }

            inRobot.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }

        #endregion // Merging/Splitting

        #region Modify

        /// <summary>
        /// Spawns a fresh part by hash id at the robot origin with a new runtime id. Paintable
        /// parts have their overrides cleared, then take the active spawn theme if the manager asks
        /// for it, else the default theme if the part inherits paint, else no theme and the prefab
        /// colours; changes are synced once at the end.
        /// </summary>
        public Part SpawnPart(Int32 inHashId)
        {
            uint runtimeId = Part.runtimeIdGenerator.NextId();
            Part newPart = manager.SpawnPart(inHashId, runtimeId, cachedTransform);

            newPart.EnforceUniqueName(manager);

            newPart.transform.localPosition = Vector3.zero;
            newPart.transform.localRotation = Quaternion.identity;
            // Theming is skipped entirely when the manager has no paint theme manager.
            if (manager.paintThemeManager != null && PaintThemeManager.IsPartPaintable(newPart))
            {
                newPart.material.ClearAllColorOverrides();
                if (manager.paintThemeManager.ShouldPartInheritSpawnTheme(newPart.metadata))
                {
                    PaintThemeManager.AssignTheme(newPart, manager.paintThemeManager.ActiveSpawnPartTheme);
                }
                else if (PaintThemeManager.IsPartPaintInherit(newPart))
                {
                    PaintThemeManager.AssignTheme(newPart, manager.paintThemeManager.defaultPaintTheme);
                }
                else
                {
                    newPart.paintThemeId = string.Empty;
                    PaintThemeManager.ClearThemeToPrefab(newPart);
                }
                newPart.material.SyncChanges();
            }
            AddPart(newPart);
            UpdateJointsAndBounds();
            return newPart;
        }

        /// <summary>
        /// Like the hash-id overload but applies saved data and skips theming; the pose is reset to
        /// the robot origin after SetData, so any saved part position is replaced.
        /// </summary>
        public Part SpawnPart(IPartData inData)
        {
            uint runtimeId = Part.runtimeIdGenerator.NextId();
            Part newPart = manager.SpawnPart(inData.hashId, runtimeId, cachedTransform);
            newPart.SetData(inData);

            newPart.EnforceUniqueName(manager);

            newPart.transform.localPosition = Vector3.zero;
            newPart.transform.localRotation = Quaternion.identity;
            AddPart(newPart);
            UpdateJointsAndBounds();
            return newPart;
        }

        /// <summary>
        /// Appends by inserting at the end, so the new part takes the next index.
        /// </summary>
        private void AddPart(Part inPart)
        {
            InsertPart(m_Parts.Count, inPart);
        }

        /// <summary>
        /// Registers a part at an index: it inherits interactivity, editability, density scale,
        /// frozen collisions and shallow snap zones from the robot, is reparented keeping its world
        /// pose, and is tracked in m_Parts, m_PartMap and the microcontroller, actuator and battery
        /// lists by type. Its densities, or each subpart's, feed m_MassProperties without an
        /// immediate update.
        /// </summary>
        private void InsertPart(Int32 inIndex, Part inPart)
        {
            // Resize events are followed only while the robot has exactly one part, so adding a
            // second part unsubscribes the first.
            if (m_Parts.Count == 1 && m_Parts[0].resizer != null)
            {
                m_Parts[0].resizer.onResize -= OnPartResize;
            }

            inPart.interactable.enabled = m_InteractableParts && throwable.interactable.enabled;
            inPart.SetSnapZoneEnabled(isEditable);
            inPart.robot = this;
            inPart.DistributeMass(densityScale);
            inPart.SetFrozenCollisions(m_Throwable.isFloating);

            inPart.cachedTransform.SetParent(cachedTransform, true);

            inPart.SetShallowSnapZones(m_ShallowSnapZones);

            m_Parts.Insert(inIndex, inPart);
            // Dictionary.Add throws if the runtime id is already present, for example when saved
            // ids are reused for a part already in this robot.
            m_PartMap.Add(inPart.runtimeId, inPart);

            inPart.attachThrowable.grabbable = throwable;
            inPart.highlightable.isFrozen = throwable.isFloating;
            inPart.attachThrowable.onAttach += OnAttachFrom;

            // A part that is now the only one gains the resize listener.
            if (m_Parts.Count == 1 && inPart.resizer != null)
            {
                inPart.resizer.onResize += OnPartResize;
            }

            if (inPart.partType == PartType.Microcontroller)
            {
                m_ScriptHubs.Add(inPart);
            }

            if (inPart.controllable != null)
            {
                m_Actuators.Add(inPart.controllable);
            }

            if (inPart.partType == PartType.Battery)
            {
                m_Batteries.Add((Battery)inPart);
            }

            if (inPart is MultiPart mp)
            {
                // A MultiPart's internal joints join m_AllJoints as one contiguous block, which
                // RemovePart relies on when it removes them as a range.
                m_AllJoints.AddRange(mp.joints);
                foreach (Part subpart in mp.subparts)
                {
                    subpart.attachThrowable.onAttach += OnAttachFrom;
                    for (int i = 0; i < subpart.densities.Length; i++)
                    {
                        m_MassProperties.AddDensity(subpart.densities[i], false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < inPart.densities.Length; i++)
                {
                    m_MassProperties.AddDensity(inPart.densities[i], false);
                }
            }

            // The shape has changed, so any snap preview built for the old parts is freed.
            InvalidatePreview();
        }

        /// <summary>
        /// Undoes InsertPart without recycling the part. The resize listener is moved so it sits on
        /// the sole remaining part, if there is one, and removing the place part clears the
        /// placement as well.
        /// </summary>
        private void RemovePart(Part inPart)
        {
            inPart.attachThrowable.onAttach -= OnAttachFrom;

            if (m_Parts.Count == 1 && m_Parts[0].resizer != null)
            {
                m_Parts[0].resizer.onResize -= OnPartResize;
            }

            inPart.robot = null;
            inPart.attachThrowable.grabbable = null;

            m_Parts.Remove(inPart);
            m_PartMap.Remove(inPart.runtimeId);

            // After removal, a single remaining part is subscribed so resizing it still updates
            // bounds.
            if (m_Parts.Count == 1 && m_Parts[0].resizer != null)
            {
                m_Parts[0].resizer.onResize += OnPartResize;
            }

            if (inPart.partType == PartType.Microcontroller)
            {
                m_ScriptHubs.Remove(inPart);
            }

            if (inPart.controllable != null)
            {
                m_Actuators.Remove(inPart.controllable);
            }

            if (inPart.partType == PartType.Battery)
            {
                m_Batteries.Remove((Battery)inPart);
            }

            if (inPart is MultiPart mp)
            {
                foreach (Part subpart in mp.subparts)
                {
                    subpart.attachThrowable.onAttach -= OnAttachFrom;
                    for (int i = 0; i < subpart.densities.Length; i++)
                    {
                        m_MassProperties.RemoveDensity(subpart.densities[i], false);
                    }
                }
                var j = mp.joints;
                // The MultiPart's joints are removed as the block starting at the index of its
                // first joint.
                m_AllJoints.RemoveRange(m_AllJoints.IndexOf(j[0]), j.Length);
            }
            else
            {
                for (int i = 0; i < inPart.densities.Length; i++)
                {
                    m_MassProperties.RemoveDensity(inPart.densities[i], false);
                }
            }

            if (inPart == placePart)
            {
                placePart = null;
                markedPlaceSnapZone = null;
            }

            InvalidatePreview();
        }

        /// <summary>
        /// Used by recycling, where parts leave without RemovePart; it drops every handler this
        /// robot added to the part and to its subparts.
        /// </summary>
        private void RemovePartListeners(Part inPart)
        {
            inPart.attachThrowable.onAttach -= OnAttachFrom;

            if (inPart.resizer != null)
            {
                inPart.resizer.onResize -= OnPartResize;
            }

            MultiPart mp = inPart as MultiPart;
            if (mp != null)
            {
                foreach (Part p in mp.subparts)
                {
                    p.attachThrowable.onAttach -= OnAttachFrom;
                }
            }
        }

        /// <summary>
        /// A grouped part always takes its whole group with it.
        /// </summary>
        public void Trash(Part inPart)
        {
            // if we're trashing the last part in the robot or the last group in the robot (basically the whole thing)
            // then trash the whole robot instead
            if (m_Parts.Count == 1 || (inPart.group != null && inPart.group.parts.Count == m_Parts.Count))
            {
                Trash();
            }
            else if (inPart.group != null)
            {
                TrashGroup(inPart.group);
            }
            else // no group? just the say part. you're it.
            {
                TrashPart(inPart);
            }
        }

        /// <summary>
        /// The part leaves the selection first, then the robot's lists and joints, then goes back
        /// to the pool.
        /// </summary>
        private void TrashPart(Part inPart)
        {
            InvalidatePreview();
            manager.partSelection.Remove(inPart);

            TrashPartInternal(inPart, out var brokeFixedJoints);
            UpdateJointsAndBounds();

            NotifyTrashed(TrashMethod.Part);
        }

        /// <summary>
        /// Parts are trashed from the end of the group's read-only view while the group still
        /// exists; the group is disposed only after all its parts are gone.
        /// </summary>
        private void TrashGroup(PartGroup inGroup)
        {
            InvalidatePreview();
            Boolean brokeFixedJoints = false;

            ReadOnlyCollection<Part> parts = inGroup.parts;
            manager.partSelection.Remove(parts);
            
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                TrashPartInternal(parts[i], out var outBrokeJoints);
                brokeFixedJoints |= outBrokeJoints;
            }

            m_Groups.Remove(inGroup);
            inGroup.Dispose();

            UpdateJointsAndBounds();
            NotifyTrashed(TrashMethod.Group);
        }

        /// <summary>
        /// Trashes the selected parts (or the whole robot).
        /// </summary>
        public void TrashSelected()
        {
            if (allPartsSelected)
            {
                Trash();
                return;
            }

            // Selected groups are dissolved first without refreshing joint visuals, since
            // UpdateJointsAndBounds runs at the end.
            UngroupSelected(false);
            for (int i = m_Parts.Count - 1; i >= 0; i--)
            {
                Part part = m_Parts[i];
                if (part.isSelected)
                {
                    TrashPartInternal(part, out var brokeFixedJoints);
                }
            }
            UpdateJointsAndBounds();
            NotifyTrashed(TrashMethod.Selected);
        }

        /// <summary>
        /// Deletes the given part from the scene.
        /// </summary>
        public void TrashPartInternal(Part inPart, out Boolean outBrokeJoints)
        {
            // Removes a part and fixes its joints: a joint left without one of its parts is
            // removed and recycled, while one that still reports both parts becomes type None.
            // outBrokeJoints is true if any joint touched the part. Callers refresh joints and
            // bounds afterwards.
            RemovePart(inPart);
            outBrokeJoints = false;

            for (int i = m_BuildJoints.Count - 1; i >= 0; i--)
            {
                BuildJoint b = m_BuildJoints[i];
                if (b.IsPartConnected(inPart))
                {
                    outBrokeJoints = true;
                    b.RemovePart(inPart);

                    if (!b.partA || !b.partB)
                    {
                        RemoveBuildJointAt(i);
                        manager.RecycleBuildJoint(b);
                    }
                    else
                    {
                        b.jointType = JointType.None;
                    }
                }
            }

            manager.RecyclePart(inPart);
        }

        /// <summary>
        /// Joins selected parts.
        /// </summary>
        public void GroupSelected()
        {
            // For each selected connected list of more than one part, an existing group is reused
            // only when every part already belongs to that same group. If any part is ungrouped or
            // in another group, the groups involved are disposed and one new group is made from
            // the list. Example: A and B in group G plus ungrouped C give a new group of A, B and
            // C.
            var selection = PartSelection.tempPartLists;
            GetSelectionLists(selection, SelectionListsOption.SelectionOnly);
            for (int s = 0; s < selection.Count; s++)
            {
                var list = selection[s];
                if (list.Count == 1)
                    continue;

                PartGroup group = null;
                Boolean regen = false;
                for (int i = 0; i < list.Count; i++)
                {
                    PartGroup existingGroup = list[i].group;

                    if (group == null && existingGroup != null)
                    {
                        group = existingGroup;
                    }
                    else if (existingGroup != null && group != existingGroup)
                    {
                        // A second, different group is disposed at once; the first one found is
                        // disposed after the loop when regen is set.
                        regen = true;
                        m_Groups.Remove(existingGroup);
                        existingGroup.Dispose();
                    }
                    else if (existingGroup == null)
                    {
                        regen = true;
                    }
                }

                if (group != null && regen)
                {
                    group.Dispose();
                    m_Groups.Remove(group);
                    group = null;
                }

                if (group == null)
                {
                    group = PartGroup.Create(this, list, PartGroup.runtimeIdGenerator.NextId());
                    m_Groups.Add(group);
                }
            }

            UpdateVisibleJoints();
            NotifyGroupsChanged();
        }

        public void UngroupSelected(Boolean updateBuildJoints = true)
        {
            // A group counts as selected when its first part is selected; iterating backwards
            // keeps indices valid during RemoveAt.
            for (int i = m_Groups.Count - 1; i >= 0; i--)
            {
                var group = m_Groups[i];
                if (group.parts[0].isSelected)
                {
                    m_Groups.RemoveAt(i);
                    group.Dispose();
                }
            }

            if (updateBuildJoints)
            {
                UpdateVisibleJoints();
            }

            NotifyGroupsChanged();
        }

        /// <summary>
        /// The event fires even when the group belongs to another robot and nothing changed.
        /// </summary>
        public void Ungroup(PartGroup group, Boolean updateBuildJoints = true)
        {
            if (group.robot == this)
            {
                m_Groups.Remove(group);
                group.Dispose();
                if (updateBuildJoints)
                {
                    UpdateVisibleJoints();
                }
            }
            NotifyGroupsChanged();
        }

        #endregion // Modify

        #region Held

        /// <summary>
        /// m_HeldParts keeps at most one entry per hand, since AddHeldPart replaces an existing
        /// entry rather than adding another.
        /// </summary>
        public Boolean IsHolding(Hand inHand)
        {
            for (int i = 0, c = m_HeldParts.Count; i < c; i++)
            {
                if (m_HeldParts[i].hand == inHand)
                    return true;
            }
            return false;
        }

        public Part GetHeldPart(Hand inHand)
        {
            for (int i = 0, c = m_HeldParts.Count; i < c; i++)
            {
                if (m_HeldParts[i].hand == inHand)
                    return m_HeldParts[i].part;
            }
            return null;
        }

        /// <summary>
        /// Index in m_Parts of the part that hand holds, or -1 when the hand holds nothing here.
        /// </summary>
        public Int32 GetHeldPartIndex(Hand inHand)
        {
            for (int i = 0, c = m_HeldParts.Count; i < c; i++)
            {
                if (m_HeldParts[i].hand == inHand)
                    return m_Parts.IndexOf(m_HeldParts[i].part);
            }
            return -1;
        }

        public struct HeldPart
        {
            public Hand hand;
            public Part part;
        }

        /// <summary>
        /// A hand that already holds a part just has its part replaced; only the first hand to grab
        /// raises onPickedUp.
        /// </summary>
        private void AddHeldPart(Hand inHand, Part inPart)
        {
            for (int i = 0, c = m_HeldParts.Count; i < c; i++)
            {
                if (m_HeldParts[i].hand == inHand)
                {
                    m_HeldParts[i] = new HeldPart() { hand = inHand, part = inPart };
                    return;
                }
            }
            m_HeldParts.Add(new HeldPart() { hand = inHand, part = inPart });
            if (m_HeldParts.Count == 1)
            {
                // While frozen, collisions are switched off around DismissCases and switched back
                // on right after.
                if (isFrozen)
                {
                    rigidbody.detectCollisions = false;
                    Singleton<SnapArbiter>.I.DismissCases(this, false);
                    rigidbody.detectCollisions = true;
                }
                NotifyPickedUp();
            }
        }

        /// <summary>
        /// When the last hand lets go, placement ends and onDropped receives the placing metadata.
        /// </summary>
        private void RemoveHeldPart(Hand inHand)
        {
            for (int i = 0, c = m_HeldParts.Count; i < c; i++)
            {
                if (m_HeldParts[i].hand == inHand)
                {
                    m_HeldParts.RemoveAt(i);
                    if (m_HeldParts.Count == 0)
                    {
                        // The metadata is read before EndPlacing sets m_PlacingMetadata to null.
                        var metadata = m_PlacingMetadata;
                        EndPlacing();
                        
                        NotifyDropped(metadata);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Attach events come from parts, subparts or build joints; for a joint, the part closest
        /// to the hand is recorded as held, and nothing is recorded when neither gives a part.
        /// </summary>
        private void OnAttachFrom(AttachGrabbable inAttach, Hand inHand)
        {
            Part part = inAttach.GetComponent<Part>();
            if (!part)
            {
                part = inAttach.GetComponent<BuildJoint>().FindClosestPart(inHand);
            }
            if (part)
            {
                AddHeldPart(inHand, part);
            }
        }

        /// <summary>
        /// Only acts while live. The held part's RoBit gets LiveHeldMass and inertia multiplied by
        /// that RoBit's hand count, unless two hands hold parts of different RoBits, in which case
        /// it falls to the single-body branch, which applies only without RoBits. Example: a single
        /// body held with two hands gets mass 2000.
        /// </summary>
        private void OnPickUp(Hand inHand)
        {
            Part held = GetHeldPart(inHand);
            if (!isFrozen && held)
            {                
                if (held.roBit)
                {
                    // only register pickups if other part isn't held by the other hand
                    if (m_HeldParts.Count == 1 || m_HeldParts[0].part.roBit == m_HeldParts[1].part.roBit)
                    {
                        Rigidbody rb = held.roBit.rigidbody;
                        int handCount = held.roBit.throwable.attachedHandCount;
                        rb.mass = (LiveHeldMass * handCount);
                        rb.inertiaTensor = LiveHeldInertiaTensor * handCount;
                        return;
                    }
                }

                if (!usingRoBits)
                {
                    int handCount = m_Throwable.attachedHandCount;
                    rigidbody.mass = (LiveHeldMass * handCount);
                    rigidbody.inertiaTensor = LiveHeldInertiaTensor * handCount;
                }
            }
        }

        /// <summary>
        /// Runs after the hand has been removed from m_HeldParts. With RoBits, a remaining hand on
        /// another RoBit re-snaps that RoBit to its anchor with single-hand held mass, and the
        /// released RoBit resets its mass once no hand holds it. Without RoBits, remaining hands
        /// keep the held mass scaled by count; with none left, the values saved by
        /// ResetMassProperties come back.
        /// </summary>
        private void OnDrop(Hand inHand)
        {
            Part held = GetHeldPart(inHand);
            RemoveHeldPart(inHand);

            if (!isFrozen && held)
            {
                if (usingRoBits)
                {
                    if (m_HeldParts.Count == 1 && m_HeldParts[0].part.roBit != held.roBit)
                    {
                        var t = m_HeldParts[0].part.roBit.throwable;
                        t.UpdateRotationalAnchors(t.cachedTransform.rotation);
                        t.SnapToAnchor();
                        t.rigidbody.mass = LiveHeldMass;
                        t.rigidbody.inertiaTensor = LiveHeldInertiaTensor;
                    }

                    if (!held.roBit.throwable.isAttached)
                    {
                        held.roBit.ResetMass();
                    }
                }
                else if (m_HeldParts.Count > 0)
                {
                    int handCount = m_Throwable.attachedHandCount;
                    rigidbody.mass = (LiveHeldMass * handCount);
                    rigidbody.inertiaTensor = LiveHeldInertiaTensor * handCount;
                }
                else
                {
                    rigidbody.mass = m_Mass;
                    rigidbody.centerOfMass = m_CenterOfMass;
                    rigidbody.inertiaTensor = m_InertiaTensor;
                    rigidbody.inertiaTensorRotation = m_InertiaTensorRotation;
                }
            }
        }
        #endregion // Held

        #region Callbacks

        /// <summary>
        /// Subscribed only for a robot's sole part, so bounds are taken from m_Parts[0] converted
        /// into robot space.
        /// </summary>
        private void OnPartResize(Vector3Int inOldSize, Vector3Int inNewSize)
        {
            InvalidatePreview();
            bounds = cachedTransform.TransformBoundsFrom(m_Parts[0].bounds, m_Parts[0].cachedTransform);
            NotifyPartResized(m_Parts[0]);
        }

        /// <summary>
        /// Parts are interactable only when the highlight mask includes Parts; all parts are
        /// updated only when that value changes.
        /// </summary>
        private void UpdateInteractableParts()
        {
            Boolean newInteractable = (m_HighlightMask & HighlightMask.Parts) == HighlightMask.Parts;
            if (m_InteractableParts != newInteractable)
            {
                m_InteractableParts = newInteractable;
                for (int i = 0, c = m_Parts.Count; i < c; i++)
                {
                    m_Parts[i].interactable.enabled = newInteractable;
                }
            }
        }

        #endregion // Callbacks

        #region SplitGroups

        private static Boolean IsSplitGroupSeparator(IBuildJoint joint)
        {
            // for determining split areas, snap volumes and static joints do not separate areas.
            return joint.jointType == JointType.None;
        }

        /// <summary>
        /// Joint groups break at every joint that is not Fixed, so each group is a rigidly
        /// connected set of parts and becomes one RoBit when going live.
        /// </summary>
        private static Boolean IsJointGroupSeparator(IBuildJoint joint)
        {
            return !(joint.jointType == JointType.Fixed);
        }

        /// <summary>
        /// For selection grouping a joint also separates when exactly one of its parts is selected;
        /// whole parts are used, not subparts.
        /// </summary>
        private static Boolean IsSelectionGroupSeparator(IBuildJoint joint)
        {
            Part p1 = joint.GetPartA(false);
            Part p2 = joint.GetPartB(false);
            return joint.jointType == JointType.None || p1.isSelected != p2.isSelected;
        }

        /// <summary>
        /// Depends on every tmpGroup being cleared first, which UpdateJointStates does before
        /// calling this.
        /// </summary>
        private void UpdateJointGroups()
        {
            // by default have everything be its own group
            ClearSplitGroups(m_JointGroups);

            // iterate over the joints and put parts together in cluster(s)
            for (Int32 i = 0; i < m_AllJoints.Count; i++)
            {
                // Uses m_AllJoints, which includes MultiPart internal joints, with subpart ends,
                // so subparts of one MultiPart can land in different joint groups.
                AddJointPartsToDisposableGroups(m_AllJoints[i], m_JointGroups, IsJointGroupSeparator, true);
            }

            // iterate over the parts that have not been added to a group and assign them their own group
            AddStrayPartsToGroups(m_JointGroups, false);
        }

        private void UpdateSplitGroups()
        {
            // by default have everything be its own group
            ClearSplitGroups(m_SplitGroups);

            // iterate over the joints and put parts together in cluster(s)
            for (Int32 i = 0, c = m_BuildJoints.Count; i < c; i++)
            {
                // Uses build joints and whole parts only, so a MultiPart is one unit in split
                // groups.
                AddJointPartsToDisposableGroups(m_BuildJoints[i], m_SplitGroups, IsSplitGroupSeparator, false);
            }

            // iterate over the parts that have not been added to a group and assign them their own group
            AddStrayPartsToGroups(m_SplitGroups, true);
        }

        /// <summary>
        /// Parts that no joint touched get single-part groups; their tmpGroup is not set. With
        /// includeMultiParts false, a MultiPart without a group is skipped.
        /// </summary>
        private void AddStrayPartsToGroups(IList<PooledList<Part>> outGroups, Boolean includeMultiParts)
        {
            for (Int32 i = 0, c = m_Parts.Count; i < c; i++)
            {
                Part p = m_Parts[i];
                if (p.tmpGroup != null)
                    continue;

                if (!includeMultiParts && p is MultiPart)
                    continue;

                PooledList<Part> temp = PooledList<Part>.Create();
                temp.Add(p);
                outGroups.Add(temp);
            }
        }

        /// <summary>
        /// Incremental union of parts into pooled lists tracked through each part's tmpGroup. A
        /// separator joint or a missing end only makes sure each present part has a list. A
        /// connecting joint puts both ends in one list: a new one, whichever side already has one,
        /// or the first side's after absorbing the second's. Example: joints A–B, C–D, then B–C
        /// give {A, B}, {C, D}, then {A, B, C, D}.
        /// </summary>
        private void AddJointPartsToDisposableGroups(IBuildJoint joint, IList<PooledList<Part>> outGroups, Func<IBuildJoint, Boolean> inSeparatorFunc, Boolean useSubparts)
        {
            Part p1 = joint.GetPartA(useSubparts);
            Part p2 = joint.GetPartB(useSubparts);

            if (!p1 || !p2 || inSeparatorFunc(joint))
            {
                // if both parts are not connected or this is a separator, make sure they are in the list and have their own lists.
                if (p1 && p1.tmpGroup == null)
                {
                    PooledList<Part> tempSet1 = PooledList<Part>.Create();
                    p1.tmpGroup = tempSet1;
                    tempSet1.Add(p1);
                    outGroups.Add(tempSet1);
                }
                if (p2 && p2.tmpGroup == null)
                {
                    PooledList<Part> tempSet2 = PooledList<Part>.Create();
                    p2.tmpGroup = tempSet2;
                    tempSet2.Add(p2);
                    outGroups.Add(tempSet2);
                }
                return;
            }

            PooledList<Part> s1 = p1.tmpGroup;
            PooledList<Part> s2 = p2.tmpGroup;

            if (s1 == null && s2 == null)
            {
                // none of the parts are in a temporary group, so assign them both to a new temporary group
                PooledList<Part> tempSet = PooledList<Part>.Create();
                p1.tmpGroup = tempSet;
                tempSet.Add(p1);
                p2.tmpGroup = tempSet;
                tempSet.Add(p2);
                outGroups.Add(tempSet);
            }
            else if (s1 != null && s2 == null)
            {
                // first temporary group already exists, add the second part to it
                p2.tmpGroup = s1;
                s1.Add(p2);
            }
            else if (s2 != null && s1 == null)
            {
                // second temporary group already exists, assign the first part to it
                p1.tmpGroup = s2;
                s2.Add(p1);
            }
            else if (s1 != s2)
            {
                // both temporary groups already exist, so merge one into the other
                for (Int32 i = 0; i < s2.Count; i++)
                {
                    // Every member of the absorbed list is pointed at the surviving list before
                    // the absorbed one is removed from outGroups and disposed.
                    s2[i].tmpGroup = s1;
                }
                s1.AddRange(s2);
                outGroups.Remove(s2);
                s2.Dispose();
            }
        }

        /// <summary>
        /// Clears tmpGroup on parts and subparts; the pooled lists themselves are disposed by
        /// ClearSplitGroups.
        /// </summary>
        private void ClearPartTmpGroups()
        {
            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].tmpGroup = null;
                MultiPart mp = m_Parts[i] as MultiPart;
                if (mp)
                {
                    foreach (Part p in mp.subparts)
                    {
                        p.tmpGroup = null;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the split group for the given part, or the entire set of parts if nothing was found to split.
        /// </summary>
        public IList<Part> FindSplitGroup(Part inPart)
        {
            // Returns the pooled split-group list itself, so callers that reorder it reorder
            // m_SplitGroups; when no group holds the part, the read-only parts view is returned.
            for (int i = 0; i < m_SplitGroups.Count; i++)
            {
                var list = m_SplitGroups[i];
                if (list.Contains(inPart))
                    return list;
            }
            return parts;
        }

        /// <summary>
        /// Disposes each pooled list, then empties the container.
        /// </summary>
        private void ClearSplitGroups(IList<PooledList<Part>> inGroups)
        {
            foreach (PooledList<Part> ps in inGroups)
            {
                ps.Dispose();
            }
            inGroups.Clear();
        }

        #endregion // SplitGroups

        #region Properties

        /// <summary>
        /// Transform and rigidbody come from the Throwable, so these rely on the reference cached
        /// by OnValidate.
        /// </summary>
        public Transform cachedTransform { get { return m_Throwable.cachedTransform; } }
        public Rigidbody rigidbody { get { return m_Throwable.rigidbody; } }
        public Throwable throwable { get { return m_Throwable; } }
        public Interactable interactable { get { return m_Interactable; } }
        public AudioObject audioObject { get; private set; }
        public Shrinkable shrinkable { get { return m_Shrinkable; } }
        public RigidbodyMass massProperties { get { return m_MassProperties; } }
        /// <summary>
        /// Robot-space bounds of all parts, set by ResetBounds and OnPartResize; they also serve as
        /// the trash anchor and the shrink bounds.
        /// </summary>
        public Bounds bounds { get; private set; }
        [SerializeField, ReadOnly] private Throwable m_Throwable;
        [SerializeField, ReadOnly] public Interactable m_Interactable;
        [SerializeField, ReadOnly] private Shrinkable m_Shrinkable;
        [SerializeField, ReadOnly] private RigidbodyMass m_MassProperties;


        /// <summary>
        /// Supplies the solver settings read by AssignIterationCount.
        /// </summary>
        [SerializeField]
        private RobotPhysicsSettingsObject m_PhsyicsSettings = null;

        private SnapPreview m_Preview;
        private InventoryMetadata m_PlacingMetadata;
        /// <summary>
        /// Mass values captured by ResetMassProperties and put back in OnDrop when the last hand
        /// releases a live single-body robot.
        /// </summary>
        private float m_Mass;
        private bool m_ShallowSnapZones;
        /// <summary>
        /// Set by ActivateLive and cleared at the end of Restore; GetData returns it while live.
        /// </summary>
        private RobotData m_RestoreData;
        private Vector3 m_CenterOfMass;
        private Vector3 m_InertiaTensor;
        private Quaternion m_InertiaTensorRotation;
        private Messenger m_Messenger;
        /// <summary>
        /// Both masks start fully relevant: parts interactable and build joints eligible, with
        /// every relationship except those left out of the default joint mask shown.
        /// </summary>
        private HighlightMask m_HighlightMask = HighlightMask.Parts | HighlightMask.Joints;
        private JointMask m_JointMask = JointMask.Static | JointMask.Actuator | JointMask.Autoconfigured | JointMask.Arm;
        
        /// <summary>
        /// Read-only views are created lazily over the live lists, so they follow later changes
        /// without copying.
        /// </summary>
        public ReadOnlyCollection<Part> parts { get { return m_PartsRO ?? (m_PartsRO = new ReadOnlyCollection<Part>(m_Parts)); } }
        private ReadOnlyCollection<Part> m_PartsRO;
        /// <summary>
        /// The order of m_Parts is the index space used by serialization, cloning and Restore;
        /// m_PartMap gives lookup by runtime id.
        /// </summary>
        private IList<Part> m_Parts = new QuickIndexList<Part>();
        private Dictionary<uint, Part> m_PartMap = new Dictionary<uint, Part>();

        public IReadOnlyDictionary<uint, Part> partMap { get { return m_PartMap; } }

        public IList<Part> scriptHubs { get { return m_ScriptHubsRO ?? (m_ScriptHubsRO = new ReadOnlyCollection<Part>(m_ScriptHubs)); } }
        private ReadOnlyCollection<Part> m_ScriptHubsRO;
        private List<Part> m_ScriptHubs = new List<Part>();

        public IList<ControllableBase> actuators { get { return m_ActuatorsRO ?? (m_ActuatorsRO = new ReadOnlyCollection<ControllableBase>(m_Actuators)); } }
        private ReadOnlyCollection<ControllableBase> m_ActuatorsRO;
        private List<ControllableBase> m_Actuators = new List<ControllableBase>();

        public IList<Battery> batteries { get { return m_BatteriesRO ?? (m_BatteriesRO = new ReadOnlyCollection<Battery>(m_Batteries)); } }
        private ReadOnlyCollection<Battery> m_BatteriesRO;
        private List<Battery> m_Batteries = new List<Battery>();
        
        public IList<BuildJoint> buildJoints { get { return m_BuildJointsRO ?? (m_BuildJointsRO = new ReadOnlyCollection<BuildJoint>(m_BuildJoints)); } }
        private ReadOnlyCollection<BuildJoint> m_BuildJointsRO;
        private QuickIndexList<BuildJoint> m_BuildJoints = new QuickIndexList<BuildJoint>();
        private Dictionary<uint, BuildJoint> m_JointMap = new Dictionary<uint, BuildJoint>();
        /// <summary>
        /// Build joints plus MultiPart internal joints; used for joint groups, RoBit physics and
        /// joint states.
        /// </summary>
        private List<IBuildJoint> m_AllJoints = new List<IBuildJoint>();

        public IReadOnlyDictionary<uint, BuildJoint> jointMap { get { return m_JointMap; } }

        public IList<PartGroup> groups { get { return m_GroupsRO ?? (m_GroupsRO = new ReadOnlyCollection<PartGroup>(m_Groups)); } }
        private ReadOnlyCollection<PartGroup> m_GroupsRO;
        /// <summary>
        /// Hands out the inner dictionary through a read-only interface, so the view changes with
        /// later link edits.
        /// </summary>
        public bool TryGetPartLink(uint srcRuntimeId, out IReadOnlyDictionary<uint, uint> outLinks)
        {
            bool success = m_PartLinks.TryGetValue(srcRuntimeId, out Dictionary<uint, uint> dict);
            outLinks = dict;
            return success;
        }

        private List<PartGroup> m_Groups = new List<PartGroup>();
        private Dictionary<uint, Dictionary<uint, uint>> m_PartLinks = new Dictionary<uint, Dictionary<uint, uint>>();

        /// <summary>
        /// Projects each source's links lazily; enumerating while links change throws, as with any
        /// Dictionary.
        /// </summary>
        public IEnumerable<(uint, IReadOnlyDictionary<uint, uint>)> partLinks => m_PartLinks.Select(kv => (kv.Key, (IReadOnlyDictionary<uint, uint>) kv.Value));

        public IList<RoBit> roBits { get { return m_RoBitsRO ?? (m_RoBitsRO = new ReadOnlyCollection<RoBit>(m_RoBits)); } }
        private ReadOnlyCollection<RoBit> m_RoBitsRO;
        private List<RoBit> m_RoBits = new List<RoBit>();

        public Scripting.RSEntity robotEntity { get; private set; }

        /// <summary>
        /// The robot is live as RoBits exactly while m_RoBits is non-empty.
        /// </summary>
        public Boolean usingRoBits { get { return m_RoBits.Count > 0; } }

        public Part placePart { get; private set; }
        private SnapZone markedPlaceSnapZone { get; set; }
        private Vector3 markedPlacePivot { get; set; }

        /// <summary>
        /// True from pool construction until OnAlloc, and again from Recycle onward.
        /// </summary>
        public Boolean isRecycled { get; private set; }

        public bool activeBuildJoints { get { return m_ActiveBuildJoints; } }
        private bool m_ActiveBuildJoints = true;

        public bool interactableParts { get { return m_InteractableParts; } }
        private bool m_InteractableParts = true;

        public bool isHeld { get { return m_HeldParts.Count != 0; } }
        private List<HeldPart> m_HeldParts = new List<HeldPart>();

        /// <summary>
        /// Shared counter flag: the robot is editable only when no holder has incremented it. Each
        /// Increment must be matched by a Decrement with its handle, and its state change drives
        /// OnEditableChangeInternal.
        /// </summary>
        public SharedFlag isNotEditable = new SharedFlag();

        public RobotManager manager { get; private set; }

        public bool previewExists { get { return m_Preview != null; } }

        public bool previewActive { get { return m_Preview != null && m_Preview.gameObject.activeSelf; } }

        public Boolean isPlacing { get { return m_PlacingMetadata != null; } }

        /// <summary>
        /// True after UpdateSplitGroups finds parts that are not all connected by non-None joints.
        /// </summary>
        public Boolean isBroken { get { return m_SplitGroups.Count > 1; } }

        /// <summary>
        /// True when Fixed joints alone do not join every part, so going live would create more
        /// than one RoBit.
        /// </summary>
        public Boolean createsRoBits { get { return m_JointGroups.Count > 1; } }

        public Boolean allPartsSelected
        {
            get
            {
                for (Int32 i = 0; i < m_Parts.Count; i++)
                {
                    if (!m_Parts[i].isSelected)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Boolean anyPartsSelected
        {
            get
            {
                for (Int32 i = 0; i < m_Parts.Count; i++)
                {
                    if (m_Parts[i].isSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public Int32 selectedPartCount
        {
            get
            {
                Int32 count = 0;
                for (Int32 i = 0; i < m_Parts.Count; i++)
                {
                    if (m_Parts[i].isSelected)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        public Int32 ungroupedSelectedPartCount
        {
            get
            {
                Int32 count = 0;
                for (Int32 i = 0; i < m_Parts.Count; i++)
                {
                    if (m_Parts[i].isSelected && m_Parts[i].group == null)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        public Boolean anyJointSelected
        {
            get
            {
                for (Int32 i = 0; i < m_BuildJoints.Count; i++)
                {
                    if (m_BuildJoints[i].isSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A group counts as selected when its first part is selected.
        /// </summary>
        public Boolean anyGroupsSelected
        {
            get
            {
                for (Int32 i = 0; i < m_Groups.Count; i++)
                {
                    if (m_Groups[i].parts[0].isSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public Int32 selectedGroupCount
        {
            get
            {
                Int32 count = 0;
                for (Int32 i = 0; i < m_Groups.Count; i++)
                {
                    if (m_Groups[i].parts[0].isSelected)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        public Int32 selectionCount { get { return ungroupedSelectedPartCount + selectedGroupCount; } }

        /// <summary>
        /// True when the robot is broken and at least one split group has no selected part, so
        /// acting on the selection leaves some parts behind.
        /// </summary>
        public Boolean selectionShouldSplit
        {
            get
            {
                if (m_SplitGroups.Count < 2)
                    return false;

                for (Int32 i = 0; i < m_SplitGroups.Count; i++)
                {
                    PooledList<Part> parts = m_SplitGroups[i];
                    Boolean sel = false;
                    for (Int32 j = 0; j < parts.Count; j++)
                    {
                        if (parts[j].isSelected)
                        {
                            sel = true;
                        }
                    }
                    if (!sel)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public Single mass { get { return m_Mass; } }

        public float cost
        {
            get
            {
                float total = 0;
                for (int i = 0; i < m_Parts.Count; i++)
                {
                    total += m_Parts[i].cost;
                }
                return total;
            }
        }

        public float batteryCapacity
        {
            get
            {
                float total = 0;
                for (int i = 0; i < m_Batteries.Count; i++)
                {
                    total += m_Batteries[i].capacity;
                }
                return total;
            }
        }

        public float batteryCharge
        {
            get
            {
                float total = 0;
                for (int i = 0; i < m_Batteries.Count; i++)
                {
                    total += m_Batteries[i].charge;
                }
                return total;
            }
        }

        public Boolean isEditable { get { return !isNotEditable.value; } }

        /// <summary>
        /// Runs when the shared flag flips. Snap zones follow editability, and becoming
        /// non-editable also dismisses snap cases and removes the robot from part and joint
        /// selection. The event is not raised while recycled.
        /// </summary>
        private void OnEditableChangeInternal(Boolean notEditable)
        {
            Boolean editable = !notEditable;
            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].SetSnapZoneEnabled(editable);
            }

            UpdateActiveJoints();
            if (!editable)
            {
                Singleton<SnapArbiter>.I.DismissCases(this, false);
                manager.partSelection.Remove(this);
                manager.jointSelection.Remove(this);
            }

            if (!isRecycled)
                NotifyEditableChanged();
        }

        /// <summary>
        /// Frozen means not simulating: a robot whose joint groups would form several RoBits is
        /// frozen until they exist, and a single-body robot is frozen while floating. Example:
        /// three joint groups with no RoBits spawned count as frozen even if not floating.
        /// </summary>
        public Boolean isFrozen { get { return (createsRoBits && !usingRoBits) || (!createsRoBits && throwable.isFloating); } }

        public Boolean isEmpty { get { return m_Parts.Count == 0 && m_BuildJoints.Count == 0; } }

        public Boolean shallowSnapZones
        {
            get { return m_ShallowSnapZones; }
            set
            {
                if (m_ShallowSnapZones != value)
                {
                    m_ShallowSnapZones = value;
                    for (Int32 i = 0; i < m_Parts.Count; i++)
                    {
                        m_Parts[i].SetShallowSnapZones(m_ShallowSnapZones);
                    }
                }
            }
        }

        public HighlightMask highlightMask
        {
            get { return m_HighlightMask; }
            set
            {
                if (m_HighlightMask != value)
                {
                    m_HighlightMask = value;
                    UpdateActiveJoints();
                    UpdateInteractableParts();
                }
            }
        }

        public JointMask jointMask
        {
            get { return m_JointMask; }
            set
            {
                if (m_JointMask != value)
                {
                    m_JointMask = value;
                    if (m_ActiveBuildJoints)
                    {
                        UpdateVisibleJoints();
                    }
                }
            }
        }

        /// <summary>
        /// Uniform scale; it also sets the shrinkable's base scale.
        /// </summary>
        public float scale
        {
            get { return cachedTransform.localScale.x; }
            set
            {
                cachedTransform.localScale = new Vector3(value, value, value);
                m_Shrinkable.baseScale = value;
            }
        }

        /// <summary>
        /// Cube of the scale, so mass follows volume: at scale 2 each part's densities are scaled
        /// by 8.
        /// </summary>
        public float densityScale
        {
            get
            {
                float s = cachedTransform.localScale.x;
                return s * s * s;
            }
        }

        /// <summary>
        /// Static scratch containers shared by every robot; their contents are valid only until the
        /// next call that fills them.
        /// </summary>
        private static List<PooledList<Part>> s_TmpSelectionGroups = new List<PooledList<Part>>();
        private static HashSet<BuildJoint.Config> s_TmpJointsToMakeNone = new HashSet<BuildJoint.Config>();
        /// <summary>
        /// Caches the required components in the editor; these serialized references are what the
        /// runtime code reads.
        /// </summary>
        private void OnValidate()
        {
            m_Throwable = GetComponent<Throwable>();
            m_Shrinkable = GetComponent<Shrinkable>();
            m_MassProperties = GetComponent<RigidbodyMass>();
            m_Interactable = GetComponent<Interactable>();
        }

        /// <summary>
        /// Gives the single body ten solver iterations and wires throwable, shrink and editability
        /// events once for the pooled object's lifetime.
        /// </summary>
        private void Awake()
        {
            rigidbody.solverIterations = 10;
            m_Throwable.onFloatingChanged += OnThrowableFloatingChanged;
            m_Throwable.onDrop += OnDrop;
            m_Throwable.onPickUp += OnPickUp;
            m_Shrinkable.onShrink += OnShrink;
            m_Shrinkable.onGrow += OnGrow;
            m_Shrinkable.boundsDelegate = GetShrinkBounds;

            isNotEditable.OnStateChange += OnEditableChangeInternal;
            m_Messenger = Messenger.Require(this);
            audioObject = AudioObject.Require(this);
        }

        private void OnDestroy()
        {
            if (m_Preview && m_Preview.gameObject)
            {
                GameObject.Destroy(m_Preview.gameObject);
            }
        }

        #endregion // Properties

        #region Setup

        /// <summary>
        /// Called when the manager hands out the robot; property setters run their change logic
        /// only when the new value differs from the current one.
        /// </summary>
        public void Init(RobotManager inManager, float inScale, Boolean inShallowSnapZones, HighlightMask inHighlightMask, JointMask inJointMask)
        {
            manager = inManager;
            scale = inScale;
            shallowSnapZones = inShallowSnapZones;
            highlightMask = inHighlightMask;
            jointMask = inJointMask;
            
            SetGhosted(false);

            gameObject.SetActive(true);
        }

        private void ResetBounds()
        {
            bounds = RobotUtil.CalculateBounds(m_Parts, cachedTransform);
        }

        /// <summary>
        /// With RoBits, returns the centre of the box around RoBit bounds centres in world space;
        /// RoBit 0 always seeds the box, others join only when active.
        /// </summary>
        public Vector3 FindVisualCenter()
        {
            if (usingRoBits)
            {
                Vector3 center = m_RoBits[0].cachedTransform.TransformPoint(m_RoBits[0].bounds.center);
                GridBounds ob = new GridBounds(center, center);
                for (int i = 1; i < m_RoBits.Count; i++)
                {
                    if (m_RoBits[i].gameObject.activeSelf)
                    {
                        center = m_RoBits[i].cachedTransform.TransformPoint(m_RoBits[i].bounds.center);
                        GridBounds.Extend(ref ob, ref center);
                    }
                }
                return ob.center;
            }
            else
            {
                return cachedTransform.TransformPoint(bounds.center);
            }
        }

        /// <summary>
        /// Same for a subset: the first RoBit enumerated seeds the box even if inactive, and an
        /// empty set returns the centre of a default GridBounds.
        /// </summary>
        public Vector3 FindVisualCenter(IEnumerable<RoBit> RoBitGroup)
        {
            if (usingRoBits)
            {
                int counter = 0;
                Vector3 center = default;
                GridBounds ob = default;
                foreach (var roBit in RoBitGroup)
                {
                    if (counter == 0)
                    {
                        center = roBit.cachedTransform.TransformPoint(roBit.bounds.center);
                        ob = new GridBounds(center, center);
                    }
                    else if (roBit.gameObject.activeSelf)
                    {
                        center = roBit.cachedTransform.TransformPoint(roBit.bounds.center);
                        GridBounds.Extend(ref ob, ref center);
                    }
                    counter++;
                }
                return ob.center;
            }
            else
            {
                return cachedTransform.TransformPoint(bounds.center);
            }
        }

        /// <summary>
        /// With RoBits, only parts of active RoBits are measured.
        /// </summary>
        public Bounds CalculateBounds(Transform inTransform)
        {
            if (usingRoBits)
            {
                using (PooledList<Part> roBitParts = PooledList<Part>.Create())
                {
                    for (int i = 0; i < m_RoBits.Count; i++)
                    {
                        if (m_RoBits[i].gameObject.activeSelf)
                        {
                            roBitParts.AddRange(m_RoBits[i].parts);
                        }
                    }
                    return RobotUtil.CalculateBounds(roBitParts, inTransform);
                }
            }
            else
            {
                return RobotUtil.CalculateBounds(m_Parts, inTransform);
            }
        }

        public Bounds CalculateRobitGroupBounds(Transform inTransform, IEnumerable<RoBit> bits)
        {
            if (usingRoBits)
            {
                using (PooledList<Part> parts = PooledList<Part>.Create())
                {
                    foreach (RoBit bit in bits)
                    {
                        if (bit.gameObject.activeSelf)
                        {
                            parts.AddRange(bit.parts);
                        }
                    }
                    Bounds b =  RobotUtil.CalculateBounds(parts, inTransform);
                    return b;
                }
            }
            else
            {
                return RobotUtil.CalculateBounds(m_Parts, inTransform);
            }
        }

        /// <summary>
        /// Order matters: joint states rebuild the split and joint groups, bounds follow the parts,
        /// and visibility reads the states just computed.
        /// </summary>
        private void UpdateJointsAndBounds()
        {
            UpdateJointStates();
            ResetBounds();
            UpdateVisibleJoints();
        }

        #endregion // Setup

        #region Validation

        /// <summary>
        /// Checks the whole robot, or each split group on its own when broken, against inBounds;
        /// every group is checked without stopping early so all parts get their invalid highlight
        /// updated.
        /// </summary>
        public Boolean ValidateBounds(Transform inTransform, Bounds inBounds, Boolean inIgnorePlacing = false)
        {
            if (m_SplitGroups.Count < 2)
            {
                return ValidatePartBounds(m_Parts, inTransform, inBounds, inIgnorePlacing);
            }

            bool bounds = true;
            for (Int32 i = 0; i < m_SplitGroups.Count; ++i)
            {
                bounds &= ValidatePartBounds(m_SplitGroups[i], inTransform, inBounds, inIgnorePlacing);
            }
            return bounds;
        }

        /// <summary>
        /// A non-editable robot always passes, and one being placed passes unless inIgnorePlacing
        /// is set; otherwise both corners of the collider bounds must lie inside inBounds. The
        /// result becomes every listed part's invalid highlight.
        /// </summary>
        private Boolean ValidatePartBounds(IList<Part> inParts, Transform inTransform, Bounds inBounds, Boolean inIgnorePlacing = false)
        {
            Boolean inBound = !isEditable || isPlacing;

            if (inIgnorePlacing)
            {
                inBound = !isEditable;
            }

            if (!inBound)
            {
                Bounds colliderBounds = RobotUtil.CalculateColliderBounds(inParts, inTransform);
                inBound |= inBounds.Contains(colliderBounds.min) && inBounds.Contains(colliderBounds.max);
            }

            Boolean invalidBounds = !inBound;

            for (Int32 i = 0; i < inParts.Count; ++i)
            {
                inParts[i].highlightable.isInvalid = invalidBounds;
            }
            return inBound;
        }

        /// <summary>
        /// Whether any parts are invalidly highlighted.
        /// </summary>
        public Boolean AnyInvalidHighlights()
        {
            for (Int32 i = 0; i < m_Parts.Count; ++i)
            {
                if (m_Parts[i].highlightable.isInvalid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clears invalid highlights.
        /// </summary>
        public void ClearInvalidHighlights()
        {
            for (Int32 i = 0; i < m_Parts.Count; ++i)
            {
                m_Parts[i].highlightable.isInvalid = false;
            }
        }

        #endregion // Validation

        #region Frozen/Placing

        /// <summary>
        /// Recomputes mass properties from the registered densities, clamps the inertia tensor
        /// ratios, and caches the results for OnDrop; an empty robot only has its centre of mass
        /// zeroed.
        /// </summary>
        private void ResetMassProperties()
        {
            if (m_Parts.Count == 0)
            {
                rigidbody.centerOfMass = Vector3.zero;
            }
            else
            {
                m_MassProperties.UpdateMassProperties();
                rigidbody.inertiaTensor = RobotUtil.ClampInertiaTensorRatios(rigidbody.inertiaTensor);
                m_Mass = rigidbody.mass;
                m_CenterOfMass = rigidbody.centerOfMass;
                m_InertiaTensor = rigidbody.inertiaTensor;
                m_InertiaTensorRotation = rigidbody.inertiaTensorRotation;
            }
        }

        /// <summary>
        /// Parts' frozen highlight follows floating, and their snap zones additionally require the
        /// robot to be editable.
        /// </summary>
        private void OnThrowableFloatingChanged(Throwable inThrowable)
        {
            Boolean frozen = inThrowable.isFloating;
            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].highlightable.isFrozen = frozen;
                m_Parts[i].SetSnapZoneEnabled(frozen && isEditable);
            }
            UpdateActiveJoints();
        }

        /// <summary>
        /// Restore or ActivateLive runs first because SetPowered chooses its routine host from
        /// whether RoBits exist; collisions and the event follow.
        /// </summary>
        public void SetFrozen(Boolean inFrozen, Transform inRelativeTransform = null, Hand inHand = null)
        {
            if (inFrozen)
                Restore(inHand, inRelativeTransform);
            else
                ActivateLive(inHand, inRelativeTransform);

            SetPowered(!inFrozen);
            SetFrozenCollisions(inFrozen);
            NotifyFrozenChanged();
        }

        /// <summary>
        /// With RoBits, each RoBit's throwable and its parts are toggled and build joints are not;
        /// without, the robot throwable, parts and build joints are. Parts also need
        /// m_InteractableParts. Disabling drops the hands unless inDoNotDrop is set.
        /// </summary>
        public void SetGrabbable(Boolean inGrabbable, Boolean inDoNotDrop = false)
        {
            if (usingRoBits)
            {
                for (Int32 i = 0; i < m_RoBits.Count; i++)
                {
                    var r = m_RoBits[i];
                    r.throwable.interactable.enabled = inGrabbable;
                    var parts = r.parts;
                    for (Int32 j = 0; j < parts.Count; j++)
                    {
                        parts[j].interactable.enabled = m_InteractableParts && inGrabbable;
                    }
                    if (!inGrabbable && !inDoNotDrop) r.throwable.DetachFromHands();
                }
                return;
            }

            m_Throwable.interactable.enabled = inGrabbable;
            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].interactable.enabled = m_InteractableParts && inGrabbable;
            }
            for (Int32 i = 0; i < m_BuildJoints.Count; i++)
            {
                m_BuildJoints[i].interactable.enabled = inGrabbable;
            }

            if (!inGrabbable && !inDoNotDrop) m_Throwable.DetachFromHands();
        }

        private void SetFrozenCollisions(Boolean inFrozen)
        {
            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].SetFrozenCollisions(inFrozen);
            }
        }
        #endregion // Frozen/Placing

        #region Placing

        /// <summary>
        /// Picks a place part if none is set, stores the metadata that makes isPlacing true, and
        /// applies or clears the ghost look.
        /// </summary>
        public void StartPlacing(InventoryMetadata inMetadata, Boolean inGhosted)
        {
            InitPlacePart();

            m_PlacingMetadata = inMetadata;

            SetGhosted(inGhosted);
        }

        private void EndPlacing()
        {
            m_PlacingMetadata = null;
            SetGhosted(false);
        }

        private void SetGhosted(Boolean inGhosted)
        {
            Material ghostOverride = inGhosted ? m_GhostMaterial : null;

            for (Int32 i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].SetOverridePattern(ghostOverride);
            }
        }

        public void MarkPlaceSnapZone(Part inPart, SnapZone inSnap, Vector3 inPivot)
        {
            placePart = inPart;
            markedPlaceSnapZone = inSnap;
            markedPlacePivot = inPivot;
        }

        /// <summary>
        /// The first part whose snap zone or snap volume has a chosen place index becomes the place
        /// part.
        /// </summary>
        private void InitPlacePart()
        {
            if (placePart == null)
            {
                for (Int32 i = 0; i < parts.Count; i++)
                {
                    if ((parts[i].placeSnapZone != null && parts[i].placeSnapZone.placeIndex != -1) || (parts[i].placeSnapVolume != null && parts[i].placeSnapVolume.placeIndex != -1))
                    {
                        placePart = parts[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rotates inPart's robot so the part's forward and up vectors snap to world axes, then
        /// shifts the robot so its bounds centre stays at the same world point. Held robots update
        /// their rotational anchors to the new rotation.
        /// </summary>
        public void AlignToWorldAxes(Part inPart)
        {
            Vector3 localCenter = inPart.robot.bounds.center;
            Vector3 preCenter = inPart.robot.cachedTransform.TransformPoint(localCenter);

            Quaternion rotation = inPart.cachedTransform.rotation;
            Vector3 forward = rotation * Vector3.forward;
            SnapAlignment.SnapVector(ref forward);
            Vector3 up = rotation * Vector3.up;
            SnapAlignment.SnapVector(ref up);
            // Multiplying by the inverse of the part's local rotation turns the part's target
            // rotation into the robot rotation that produces it.
            Quaternion targetRotation = Quaternion.LookRotation(forward, up) * Quaternion.Inverse(inPart.cachedTransform.localRotation);
            inPart.robot.cachedTransform.rotation = targetRotation;
            Vector3 postCenter = inPart.robot.cachedTransform.TransformPoint(localCenter);

            inPart.robot.cachedTransform.position += (preCenter - postCenter);
            if (inPart.robot.isHeld)
                inPart.robot.throwable.UpdateRotationalAnchors(targetRotation);
        }

        #endregion // Placing

        #region ITrashable

        /// <summary>
        /// A recycled robot cannot be trashed, and a robot live as RoBits only when it has a single
        /// part.
        /// </summary>
        Boolean ITrashable.isTrashable
        {
            get
            {
                return !isRecycled && (!usingRoBits || m_Parts.Count == 1);
            }
        }

        /// <summary>
        /// Clears selections, stops any load, disables shrinking and takes a not-editable handle
        /// before raising onTrashed; that handle is not decremented here, and OnAlloc resets the
        /// flag when the robot is reused.
        /// </summary>
        void ITrashable.OnWillTrash()
        {
            manager.partSelection.Remove(m_Parts);
            manager.jointSelection.Remove(m_BuildJoints);

            m_LoadRoutine.Stop();
            m_Shrinkable.enabled = false;
            isNotEditable.Increment(out uint editableHandle);

            for (int i = 0; i < m_Parts.Count; i++)
            {
                m_Parts[i].SetSnapZoneEnabled(false);
                m_Parts[i].highlightable.isFrozen = false;
            }
            NotifyTrashed(TrashMethod.Robot);
        }

        Vector3 ITrashable.trashAnchor { get { return bounds.center; } }

        void ITrashable.Trash()
        {
            m_Throwable.DetachFromHands();
            manager.RecycleRobot(this);
        }

        #endregion // ITrashable

        #region Actions

        /// <summary>
        /// In live mode, leaving the bounds ends live mode for the playspace and nothing more;
        /// otherwise an unheld robot is frozen.
        /// </summary>
        public void OnOutOfBounds()
        {
            Debug.Log("robot out of bounds");
            if (Playspace.liveMode)
            {
                Playspace.SetLiveMode(false);
                return;
            }

            if (!isHeld)
                SetFrozen(true);
        }

        /// <summary>
        /// The preview is allocated lazily from the arbiter's pool and kept until InvalidatePreview
        /// returns it.
        /// </summary>
        public SnapPreview GetPreview()
        {
            if (m_Preview == null)
            {
                SnapPreviewPool pool = Singleton<SnapArbiter>.I.previewPool;
                m_Preview = pool.AllocPreviewObject();
                m_Preview.Init(pool, this);
            }
            return m_Preview;
        }

        public void InvalidatePreview()
        {
            if (m_Preview != null)
            {
                Singleton<SnapArbiter>.I.previewPool.FreePreviewObject(m_Preview);
                m_Preview = null;
            }
        }

        /// <summary>
        /// Trashes the robot.
        /// </summary>
        public void Trash()
        {
            // Runs the two trash steps in order: prepare, which raises onTrashed with
            // TrashMethod.Robot, then detach hands and recycle.
            Robot robot = this as Robot;
            (robot as ITrashable).OnWillTrash();
            (robot as ITrashable).Trash();
        }

        /// <summary>
        /// Trashes the robot, specifying the method as deletion.
        /// </summary>
        public void TrashByDelete()
        {
            // The handlers are captured before trashing and invoked through a deferred routine
            // call after Trash has run.
            TrashDelegate onDelete = onPostTrashedByDelete;
            Trash();

            Routine.StartCall(() =>
            {
                onDelete?.Invoke(this, TrashMethod.Robot);
            });
        }
        #endregion // Actions

        #region Recycling

        /// <summary>
        /// Marks the robot recycled, moves it and its RoBits under the pool root, locks editing,
        /// and tears down over frames in m_LoadRoutine, replacing any pending load and continuing
        /// while disabled.
        /// </summary>
        public Routine Recycle(Transform inPoolRoot)
        {
            isRecycled = true;
            cachedTransform.SetParent(inPoolRoot, true);
            for (Int32 i = m_RoBits.Count - 1; i >= 0; --i)
            {
                m_RoBits[i].cachedTransform.SetParent(inPoolRoot, true);

            }
            isNotEditable.Increment(out uint editableHandle);

            return m_LoadRoutine.Replace(this, RecycleRoutine()).ExecuteWhileDisabled();
        }

        /// <summary>
        /// Teardown order: containers and groups, RoBits, the script entity, parts with their
        /// listeners and links, then build joints; manager is cleared last, so the robot is
        /// unusable until Init runs again.
        /// </summary>
        private IEnumerator RecycleRoutine()
        {
            using (Profile.Time("Recycling robot"))
            {
                InvalidatePreview();

                #region Containered Data

                ClearSplitGroups(m_SplitGroups);
                ClearSplitGroups(m_JointGroups);
                m_Shrinkable.Clear();

                m_HeldParts.Clear();
                ClearGroups();

                #endregion // Containered Data

                if (m_RoBits.Count > 0)
                {
                    yield return Async.ForEach(m_RoBits, (bit) =>
                    {
                        if (!bit.isRecycled)
                            manager.RecycleRoBit(bit);
                    });
                    m_RoBits.Clear();
                }

                // Destroy existing RSEntity
                if (robotEntity != null)
                {
                    manager.RecycleRobotEntity(robotEntity);
                    robotEntity = null;
                }

                Int32 partCount = m_Parts.Count;
                if (partCount > 0)
                {
                    m_PartLinks.Clear();

                    yield return Async.For(0, partCount, (i) =>
                    {
                        // Walks from the end: with 4 parts, i from 0 to 3 gives targets 3, 2, 1,
                        // 0.
                        Int32 target = partCount - (i + 1);
                        Part p = m_Parts[target];
                        RemovePartListeners(p);
                        manager.RecyclePart(p);
                    });

                    m_PartMap.Clear();
                    m_Parts.Clear();

                    m_ScriptHubs.Clear();
                    m_Batteries.Clear();
                    m_Actuators.Clear();

                    m_MassProperties.Clear(false);
                }

                Int32 jointCount = m_BuildJoints.Count;
                if (jointCount > 0)
                {
                    yield return Async.For(0, jointCount, (i) =>
                    {
                        Int32 target = jointCount - (i + 1);
                        BuildJoint j = m_BuildJoints[target];
                        j.robot = null;
                        manager.RecycleBuildJoint(j);
                    });

                    m_JointMap.Clear();
                    m_BuildJoints.Clear();
                }
                m_AllJoints.Clear();
                placePart = null;
                markedPlaceSnapZone = null;
                manager = null;
            }
        }

        void IPooledObject<Robot>.OnConstruct(IPool<Robot> inPool)
        {
            isRecycled = true;
        }

        void IPooledObject<Robot>.OnDestruct() { }

        /// <summary>
        /// Restores physics, interaction and shrinking for reuse; isNotEditable.Reset drops any
        /// handles left from the previous use.
        /// </summary>
        void IPooledObject<Robot>.OnAlloc()
        {
            rigidbody.detectCollisions = true;
            rigidbody.useGravity = true;
            m_Throwable.isFloating = true;
            rigidbody.useGravity = true;

            m_Throwable.enabled = true;
            m_Throwable.stayAttached = false;
            m_Throwable.interactable.enabled = true;

            m_Shrinkable.enabled = true;

            isNotEditable.Reset();
            isRecycled = false;
            gameObject.SetActive(true);
        }

        void IPooledObject<Robot>.OnFree() { }

        /// <summary>
        /// Handle held while shrunk; null when the robot is not shrunk.
        /// </summary>
        private uint? m_ShrinkingEditableHandle;
        /// <summary>
        /// A second shrink is ignored with a warning so that only one handle is ever held.
        /// </summary>
        private void OnShrink()
        {
            if (m_ShrinkingEditableHandle.TryGet(out uint handle))
            {
                Debug.LogWarning($"[{GetType()}] Shrunken robot is being shruken again.");
                return;
            }
            isNotEditable.Increment(out uint editableHandle);
            m_ShrinkingEditableHandle = editableHandle;
        }

        /// <summary>
        /// Growing releases the shrink handle and clears it; growing without one only logs a
        /// message.
        /// </summary>
        private void OnGrow()
        {
            if (m_ShrinkingEditableHandle.TryGet(out uint editableHandle))
            {
                isNotEditable.Decrement(editableHandle);
                m_ShrinkingEditableHandle = default;
            }
            else
            {
                Debug.Log($"[{GetType()}] Robot growing when it wasn't ever shrunken");
            }
        }

        private Bounds GetShrinkBounds()
        {
            return bounds;
        }
        
        /// <summary>
        /// Going live, a robot inside an active shrink zone is hidden instead of simulated. Going
        /// frozen, a live robot is restored and an already frozen one reactivated, and either way
        /// it becomes grabbable again.
        /// </summary>
        public void SetLive(bool inLive, Transform inRelativeTransform)
        {
            if (inLive)
            {
                if (shrinkable.activeZone != null)
                {
                    this.gameObject.SetActive(false);
                    return;
                }
                SetFrozen(false, inRelativeTransform);
                return;
            }

            if (!isFrozen)
            {
                SetFrozen(true, inRelativeTransform);
            }
            else
            {
                gameObject.SetActive(true);
            }
            SetGrabbable(true);
        }
        #endregion
    }
}
