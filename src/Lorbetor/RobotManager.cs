/*
 * Keeps track of every robot in the scene and of the one being built. It pools robots, entities,
 * arms, joints and link renderers, and caches parts by id hash for reuse. Each edit to the build
 * robot is wrapped in an undo group: a snapshot of robot data and selection is taken when the edit
 * starts, and on commit it becomes one of three undo actions (reload the snapshot, apply an edit
 * diff, or trash the robot). EditState holds the process flags for load, autosave, merge, undo,
 * redo and paste, which gate saving, undo and redo. Load and save move robot data, metadata,
 * previews and scripts between disk and scene. The nested ScriptManager starts and stops the build
 * robot's scripts as live mode toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BeauPools;
using BeauUtil;
using BeauData;
using UnityEngine;
using Crosstales.FB;
using BeauRoutine;
using Steamworks;
using Cooking;
using BeauCast;

using I2.Loc;
using RuntimeUndo;
using BeauRoutine.Extensions;
using Combinators;
using Lorbetor;
using UnityEngine.SceneManagement;
using Lorbetor.Scripting;
using Filament.Debugging;
using robocode;
using Lorbetor.Settings;
using Algebraic;
using Lorbetor.Preview;
using BeauUtil.Debugger;
using Python.Runtime;
using RuleScript;

namespace Lorbetor
{
    /*!
        Manager for robots.  
    */
    public partial class RobotManager : Singleton<RobotManager>
    {
        /// <summary>
        /// Initial capacities of the prefab pools built in EnsurePools. The robot count sizes both
        /// the robot pool and the robot entity pool.
        /// </summary>
        [SerializeField] private int m_RobotPoolCount = 16;
        [SerializeField] private int m_RoBitPoolCount = 64;
        [SerializeField] private int m_JointPoolCount = 512;
        [SerializeField] private int m_LinkRendererCount = 32;

        public JointCache jointCache { get; private set; } = new JointCache();
        /// <summary>
        /// Tracks the running scripts of the build robot's microcontrollers. It is created with the
        /// manager and initialized in Awake.
        /// </summary>
        public ScriptManager scriptManager = new ScriptManager();
        /// <summary>
        /// Runtime ids of the parts and joints selected when the current undo snapshot was taken.
        /// CommitBuildEditInternal copies them into the undo action, so that the selection can be
        /// restored after the undo runs.
        /// </summary>
        private List<uint> m_UndoPartIds = new List<uint>();
        private List<uint> m_UndoJointIds = new List<uint>();
        
        #region Inspector

        [Header("Caches")]
        [SerializeField] private RobotMetadataCache m_MetadataCache = null;

        [Header("Robot Tag Library")]
        [SerializeField] private RobotTagLibrary m_TagLibrary = null;

        /// <summary>
        /// One routine slot shared by undo, redo, autosave, paste and load. Each of them starts its
        /// work with Replace, which swaps out whatever routine was in the slot.
        /// </summary>
        private Routine m_ProcessRoutine;
        /// <summary>
        /// Deprecated-part warning kept when no warning panel exists at load time.
        /// DisplayQueuedWarning shows it and then clears it.
        /// </summary>
        private string m_QueuedWarning;

        /// <summary>
        /// Preview bytes from the last autosave render. It is set to null when autosaving without a
        /// preview.
        /// </summary>
        private byte[] m_PreviewCache;
        #endregion // Inspector

        #region Pooling

        [Header("Pool Root")]
        [SerializeField] private Transform m_PoolRoot = null;

        [SerializeField, Header("Robot")]
        private Robot m_EmptyRobot = null;
        [SerializeField]
        private RSEntity m_RobotEntity = null;
        [SerializeField, Header("RoBit")]
        private RoBit m_EmptyRoBit = null;
        [SerializeField, Header("Joint")]
        private BuildJoint m_BuildJoint = null;
        [Header("Link Renderer")]
        [SerializeField]
        private ScriptHubLinkRenderer m_LinkRenderer = null;

        private PrefabPool<Robot> m_RobotPool;
        private PrefabPool<RSEntity> m_RobotEntityPool;
        private PrefabPool<RoBit> m_RoBitPool;

        private PrefabPool<BuildJoint> m_JointPool;
        private PrefabPool<ScriptHubLinkRenderer> m_LinkRendererPool;

        public bool poolsPrewarmed { get; private set; }

        /// <summary>
        /// Recycled parts stacked by part id hash. SpawnPart pops from this cache before
        /// instantiating a prefab, and RecyclePart pushes parts back.
        /// </summary>
        private KeyedStack<int, Part> m_PartCache = new KeyedStack<int, Part>();

        /// <summary>
        /// Creates each pool only once. It runs in Awake and again in PrewarmImpl, and the null
        /// checks make the second call leave existing pools alone.
        /// </summary>
        private void EnsurePools() {
            if (m_RobotPool == null) {
                m_RobotPool = new PrefabPool<Robot>(m_RobotPoolCount, m_EmptyRobot, m_PoolRoot, null, true, true);
            }
            if (m_RobotEntityPool == null) {
                m_RobotEntityPool = new PrefabPool<RSEntity>(m_RobotPoolCount, m_RobotEntity, m_PoolRoot, null, true, true);
            }
            if (m_JointPool == null) {
                m_JointPool = new PrefabPool<BuildJoint>(m_JointPoolCount, m_BuildJoint, m_PoolRoot, null, true, true);
            }
            if (m_RoBitPool == null) {
                m_RoBitPool = new PrefabPool<RoBit>(m_RoBitPoolCount, m_EmptyRoBit, m_PoolRoot, null, true, true);
            }
            if (m_LinkRendererPool == null) {
                m_LinkRendererPool = new PrefabPool<ScriptHubLinkRenderer>(m_LinkRendererCount, m_LinkRenderer, m_PoolRoot, null, true, true);
            }
        }

        /// <summary>
        /// Returns a future that PrewarmImpl completes, run through the given host, with progress
        /// reported from 0 to 1 as the pools fill.
        /// </summary>
        public Future<bool> PrewarmPools(MonoBehaviour inHost) {
            return Future.CreateLinked<bool>(PrewarmImpl, inHost);
        }

        private IEnumerator PrewarmImpl(Future<bool> inFuture)
        {
            if (poolsPrewarmed)
            {
                inFuture.Complete(true);
                yield break;
            }
            // The flag is set before any work starts. A second call made while the first is still
            // filling the pools therefore completes at once with true.
            poolsPrewarmed = true;
            
            EnsurePools();

            int robotCap = m_RobotPool.Capacity;
            int robotEntCap = m_RobotEntityPool.Capacity;
            int jointCap = m_JointPool.Capacity;
            int bitCap = m_RoBitPool.Capacity;
            int linkCap = m_LinkRendererPool.Capacity;
            // The total is a float, so the progress divisions below are fractional. Each loop adds
            // the capacities of the pools before it. Example: with capacities 16, 16, 512, 64 and
            // 32 the total is 640, and after the 10th joint the progress is (16 + 16 + 10) / 640 ≈
            // 0.066.
            float totalCap = robotCap + robotEntCap + jointCap + bitCap + linkCap;

            // Prewarm gets the running count i + 1, so each iteration of Async.For grows the pool
            // by one step up to its capacity.
            yield return Async.For(0, robotCap, (i) => {
                int curr = i + 1;
                m_RobotPool.Prewarm(curr);
                inFuture.SetProgress(curr / totalCap);
            }, AsyncFlags.UnityCalls);
            yield return Async.For(0, robotEntCap, (i) => {
                int curr = i + 1;
                m_RobotEntityPool.Prewarm(curr);
                inFuture.SetProgress((robotCap + curr) / totalCap);
            }, AsyncFlags.UnityCalls);
            yield return Async.For(0, jointCap, (i) => {
                int curr = i + 1;
                m_JointPool.Prewarm(curr);
                inFuture.SetProgress((robotCap + robotEntCap + curr) / totalCap);
            }, AsyncFlags.UnityCalls);
            yield return Async.For(0, bitCap, (i) => {
                int curr = i + 1;
                m_RoBitPool.Prewarm(curr);
                inFuture.SetProgress((robotCap + robotEntCap + jointCap + curr) / totalCap);
            }, AsyncFlags.UnityCalls);
            yield return Async.For(0, linkCap, (i) => {
                int curr = i + 1;
                m_LinkRendererPool.Prewarm(curr);
                inFuture.SetProgress((robotCap + robotEntCap + jointCap + bitCap + curr) / totalCap);
            }, AsyncFlags.UnityCalls);

            // Completion is reported only after all five pools are filled, when the progress has
            // reached 1.
            inFuture.Complete(true);
        }

        /// <summary>
        /// Spawns a new robot.
        /// </summary>
        public Robot SpawnRobot() {
            // Pooled robots sit under the pool root, so the new robot is first moved into the same
            // scene as this manager. RegisterRobot then hooks its events and adds it to the robot
            // lists. The pools must already exist, which Awake makes sure of.
            Robot newRobot = m_RobotPool.Alloc();
            SceneManager.MoveGameObjectToScene(newRobot.gameObject, gameObject.scene);
            RegisterRobot(newRobot);
            return newRobot;
        }

        /// <summary>
        /// Recycles a robot.
        /// </summary>
        public void RecycleRobot(Robot inRobot) {
            // Robots that are already recycled are ignored, so recycling twice neither deregisters
            // nor frees twice. Deregistering happens right away, before the robot's own recycle
            // routine runs.
            if (!inRobot.isRecycled)
            {
                DeregisterRobot(inRobot);
                Routine routine = inRobot.Recycle(m_PoolRoot);
                if (routine.Exists()) {
                    Routine.Start(this, RecycleRobotRoutine(inRobot, routine));
                }
            }
        }

        /// <summary>
        /// Waits for the robot's recycle routine to finish before the robot goes back into the
        /// pool.
        /// </summary>
        private IEnumerator RecycleRobotRoutine(Robot inRobot, Routine inRoutine) {
            yield return inRoutine;
            m_RobotPool.Free(inRobot);
        }

        /// <summary>
        /// Spawns a robot entity.
        /// </summary>
        public RSEntity SpawnRobotEntity() {
            // The entity is activated on allocation. Nothing else in this manager sets it up.
            RSEntity entity = m_RobotEntityPool.Alloc();
            entity.gameObject.SetActive(true);
            return entity;
        }

        /// <summary>
        /// Recycles a robot entity.
        /// </summary>
        public void RecycleRobotEntity(RSEntity inEntity) {
            m_RobotEntityPool.Free(inEntity);
        }

        /// <summary>
        /// Spawns a robot arm.
        /// </summary>
        public RoBit SpawnRoBit() {
            return m_RoBitPool.Alloc();
        }

        /// <summary>
        /// Recycles a robot arm.
        /// </summary>
        public void RecycleRoBit(RoBit inRobot) {
            m_RoBitPool.Free(inRobot);
        }

        /// <summary>
        /// Spawns a build joint.
        /// </summary>
        public BuildJoint SpawnBuildJoint(Transform inParent) {
            // The joint is parented with worldPositionStays false, and its scale is reset to one
            // so it keeps no scale from earlier use.
            BuildJoint joint = m_JointPool.Alloc();
            joint.transform.SetParent(inParent, false);
            joint.transform.localScale = Vector3.one;
            return joint;
        }

        /// <summary>
        /// Recycles a build joint.
        /// </summary>
        public void RecycleBuildJoint(BuildJoint inJoint) {
            // The joint is removed from the selection first, so the selection never holds a joint
            // that is back in the pool.
            m_JointSelection.Remove(inJoint);
            m_JointPool.Free(inJoint);
        }

        public ScriptHubLinkRenderer SpawnLinkRenderer() {
            return m_LinkRendererPool.Alloc();
        }

        public void RecycleLinkRenderer(ScriptHubLinkRenderer link) {
            m_LinkRendererPool.Free(link);
        }

        #endregion // Pooling

        #region Parts

        /// <summary>
        /// Spawns a part.
        /// </summary>
        public Part SpawnPart(int inIdHash, uint inRuntimeId, Transform inParent) {
            // A cached part with the same id hash is reused and keeps its own metadata. Only on a
            // cache miss is the prefab looked up in the parts database and instantiated under the
            // parent. An unknown hash is logged and returns null, so callers must handle a null
            // part.
            Part newPart = m_PartCache.Pop(inIdHash);
            PartMetadata metadata = null;

            if (newPart == null)
            {
                metadata = Singleton<InventoryManager>.I.partsDatabase.FindAsset(inIdHash);
                if (metadata == null)
                {
                    Debug.Log("No part prefab found with id: " + inIdHash);
                    return null;
                }
                newPart = Instantiate(metadata.prefab, inParent);
            }
            else
            {
                newPart.cachedTransform.SetParent(inParent, false);
                metadata = newPart.metadata;
            }

            // Both the reuse path and the new-instance path call Init with the caller's runtime
            // id, then reset the scale to one.
            newPart.Init(inRuntimeId, metadata, false);
            newPart.transform.localScale = Vector3.one;
            return newPart;
        }

        /// <summary>
        /// Recycles a part.
        /// </summary>
        public void RecyclePart(Part inPart) {
            // Before the part goes into the cache, every robot drops the links that involve it.
            // ClearAllLinksFromPart handles links from this part. The loop below finds links from
            // other parts that target this part, breaks them on the source part and removes them
            // from the robot.
            m_PartSelection.Remove(inPart);

            // Unlink
            foreach(var robot in m_Robots) {
                robot.ClearAllLinksFromPart(inPart.runtimeId, true);
                // For each source, the matching outports are gathered first, then removed with
                // RemovePartLink, and the scratch list is cleared before the next source.
                using (PooledList<uint> scratchTable = PooledList<uint>.Create()) {
                    foreach(var data in robot.partLinks) {
                        var (src, list) = data;
                        foreach(var (outport,target) in list) {
                            if (target == inPart.runtimeId) {
                                robot.partMap[src].BreakPartLink(outport);
                                scratchTable.Add(outport);
                            }
                        }

                        foreach(var p in scratchTable) {
                            robot.RemovePartLink(src, p);
                        }
                        scratchTable.Clear();
                    }
                }
            }

            // The part is pushed back under its id hash so SpawnPart can reuse it. Its robot
            // reference is then cleared, its resize props are recycled and it is reparented under
            // the pool root.
            m_PartCache.Push(inPart.hashId, inPart);
            inPart.robot = null;

            if (inPart.dynamicResizePropsComp != null)
            {
                inPart.dynamicResizePropsComp.Recycle();
            }

            inPart.cachedTransform.SetParent(m_PoolRoot);
        }

        #endregion // Parts

        #region Editing

        /// <summary>
        /// Created in Awake. Every edit-state query below reads through it, so none of them may be
        /// used before Awake.
        /// </summary>
        private EditState m_EditState;
        private Routine m_CommitRoutine;

        /// <summary>
        /// Current edited robot.
        /// </summary>
        public Robot buildRobot
        {
            get { return m_EditState.buildRobot; }
        }

        /// <summary>
        /// Name of the build robot.
        /// If this is null, the edited robot will be considered a 'new' robot.
        /// </summary>
        public string buildRobotName
        {
            get { return m_EditState.buildRobotName; }
        }

        /// <summary>
        /// If autosave is enabled.
        /// </summary>
        public void SetAutosaveEnabled(bool inValue) {
            m_EditState.autosaveEnabled = inValue;
        }

        /// <summary>
        /// If the robot manager is in the middle of an operation.
        /// </summary>
        public bool isProcessing
        {
            get { return m_EditState.isProcessing; }
        }

        /// <summary>
        /// If the robot manager is in a state where it can save data currently.
        /// </summary>
        public bool canSave
        {
            get { return m_EditState.canSave; }
        }

        /// <summary>
        /// If the robot manager is in a state where it can undo an edit currently.
        /// </summary>
        public bool canUndo
        {
            get { return m_EditState.canUndo; }
        }

        /// <summary>
        /// If the robot manager is in a state where it can redo an edit currently.
        /// </summary>
        public bool canRedo
        {
            get { return m_EditState.canRedo; }
        }

        /// <summary>
        /// Waits for all robot operations to stop.
        /// </summary>
        public IEnumerator Wait()
        {
            while (m_EditState.isProcessing)
                yield return null;
        }

        /// <summary>
        /// Returns the name of the next undo action.
        /// </summary>
        public string GetUndoName()
        {
            // With exactly one pending action, the single-action text is formatted with that
            // action's name. Any other count, including zero, formats the multiple-action text
            // with the count; for example, 3 gives the multiple text filled with 3.
            int count = m_UndoManager.UndoActionCount();
            if (count == 1)
                return string.Format(m_UndoSingleString, m_UndoManager.GetUndoName());
            else
                return string.Format(m_UndoMultipleString, count);
        }

        /// <summary>
        /// Returns the name of the next redo action.
        /// </summary>
        public string GetRedoName()
        {
            int count = m_UndoManager.RedoActionCount();
            if (count == 1)
                return string.Format(m_RedoSingleString, m_UndoManager.GetRedoName());
            else
                return string.Format(m_RedoMultipleString, count);
        }

        /// <summary>
        /// Records a single edit to the robot.
        /// </summary>
        public void RecordUndo(string inName, Action inAction)
        {
            // When no group is open, the action is wrapped in a group of its own. When a group is
            // already open, as during a build edit, the action joins that group and is committed
            // with it.
            bool wasStart = !m_UndoManager.IsWorking;
            if (wasStart)
                m_UndoManager.BeginGroup();

            m_UndoManager.RegisterUndo(inName, inAction);

            if (wasStart)
                m_UndoManager.CommitGroup();
        }

        /// <summary>
        /// Attempts to start recording an edit to the currently built robot.
        /// If there is not enough parts, the edit will not be recorded.
        /// </summary>
        public bool TryPrepareBuildEdit()
        {
            // A snapshot starts only when no group is open and at most one robot is held. With two
            // or more held robots, or with a group already open, nothing is recorded and false is
            // returned.
            if (!m_UndoManager.IsWorking && heldCount < 2)
            {
                PrepareBuildEditInternal();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attempts to commit an edit to the robot.
        /// </summary>
        public bool TryCommitBuildEdit()
        {
            // Commits only when a group is open and no robot is held any more. A group started at
            // pickup therefore stays open until the last held robot is dropped.
            if (m_UndoManager.IsWorking && heldCount == 0)
            {
                CommitBuildEditInternal();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes the last operation.
        /// </summary>
        public void Undo()
        {
            if (m_EditState.canUndo)
            {
                // The action count is read before undoing, so the log names what is about to be
                // undone: the single action's name, or the number of actions.
                int actions = m_UndoManager.UndoActionCount();
                PlayerLog.Log(((actions == 1 ?
                    string.Format(m_UndidSingleString, m_UndoManager.GetUndoName()) :
                    string.Format(m_UndidMultipleString, actions))) + " \u0001"
                );

                // The Undo flag makes isProcessing true and blocks saving and further undo or
                // redo. UndoImpl clears the flag only after UndoAsync has finished.
                m_EditState.SetProcess(ProcessFlags.Undo);
                m_ProcessRoutine.Replace(this, UndoImpl());
            }
        }

        /// <summary>
        /// Redoes the last operation.
        /// </summary>
        public void Redo()
        {
            if (m_EditState.canRedo)
            {
                int actions = m_UndoManager.RedoActionCount();
                PlayerLog.Log(((actions == 1 ?
                    string.Format(m_RedidSingleString, m_UndoManager.GetRedoName()) :
                    string.Format(m_RedidMultipleString, actions))) + " \u0002"
                );

                m_EditState.SetProcess(ProcessFlags.Redo);
                m_ProcessRoutine.Replace(this, RedoImpl());
            }
        }

        private IEnumerator UndoImpl()
        {
            yield return m_UndoManager.UndoAsync();
            m_EditState.ClearProcess(ProcessFlags.Undo);
        }

        private IEnumerator RedoImpl()
        {
            yield return m_UndoManager.RedoAsync();
            m_EditState.ClearProcess(ProcessFlags.Redo);
        }

        private void PrepareBuildEditInternal()
        {
            // Takes the snapshot that CommitBuildEditInternal later compares against, then opens
            // the undo group that the commit closes.
            CacheDataUndo();
            m_UndoManager.BeginGroup();
        }

        private void CacheDataUndo() {
            // Captures the robot data relative to the active build zone, the selected part and
            // joint ids, and the paint data attached to that snapshot. With no build robot, only
            // the id lists are cleared and m_CurrentUndoData is left unchanged.
            if (buildRobot != null) {
                m_CurrentUndoData = buildRobot.GetData(Playspace.activeBuildZone?.transform);
                partSelection.GetRuntimeIds(m_UndoPartIds);
                jointSelection.GetRuntimeIds(m_UndoJointIds);
                paintThemeManager.GetAssociatedData(m_CurrentUndoData);
            }  else {
                m_UndoPartIds.Clear();
                m_UndoJointIds.Clear();
            }
        }

        /// <summary>
        /// Robot data captured at the start of the open edit. Null means there was no build robot
        /// when the snapshot was taken. Every commit path except the merge retry sets it back to
        /// null.
        /// </summary>
        private RobotData m_CurrentUndoData;

        public void CommitBuildEditInternal()
        {
            // The selection lists are copied into arrays, so the undo action keeps the selection
            // from snapshot time even after the lists are refilled by the next snapshot.
            CommitBuildEditInternal(m_UndoPartIds.ToArray(), m_UndoJointIds.ToArray());
        }

        private void CommitBuildEditInternal(uint[] inPartSelection, uint[] inJointSelection) {
            // While a merge is running the commit is postponed: it is scheduled again through
            // Routine.StartCall, so it keeps retrying while the Merge flag is set. It is dropped
            // if the group was closed in the meantime.
            if (m_EditState.GetProcess(ProcessFlags.Merge)) {
                Routine.StartCall(this, () => {
                    if (m_UndoManager.IsWorking) {
                        CommitBuildEditInternal(inPartSelection, inJointSelection);
                    }
                });
                return;
            }

            // A snapshot exists but there is no build robot now. The undo action reloads the
            // snapshot into the build robot, spawning one if needed. The name is cleared now and
            // restored when the undo runs.
            if (m_CurrentUndoData != null && m_EditState.buildRobot == null) {
                // Robot didn't exist before, so we will undo by destroying the robot
                string currentName = m_EditState.buildRobotName;
                m_EditState.buildRobotName = null;

                var undoData = Sum<RobotData, RobotEditData, Robot>.In0(m_CurrentUndoData);
                
                m_CurrentUndoData = null;

                m_UndoManager.RegisterUndo(m_ModifyBuildString, () => {
                    PrepareBuildEditInternal();
                    
                    return UndoDataRoutine(
                        undoData,
                        inPartSelection,
                        inJointSelection,
                        currentName);
                });

                m_UndoManager.CommitGroup();
            } else if (m_CurrentUndoData != null && m_EditState.buildRobot != null) {
                // Robot existed and still exists
                // Generate edit information

                Vector3 basePosition = buildRobot.cachedTransform.position;
                Quaternion baseRotation = buildRobot.cachedTransform.rotation;
                // The pose is converted into build-zone space to match the zone-relative snapshot,
                // so RobotEditData.Create compares like with like. With no active zone the world
                // pose is used.
                Playspace.activeBuildZone?.transform?.InverseTransformPointAndRotation(ref basePosition, ref baseRotation);

                // Create returns null when nothing changed. In that case the group is closed with
                // no undo action registered.
                var editData = RobotEditData.Create(m_EditState.buildRobot, basePosition, baseRotation, m_CurrentUndoData);

                if (editData == null) {
                    // No edits
                    m_CurrentUndoData = null;
                    m_UndoManager.CommitGroup();
                    return;
                }

                var undoData = Sum<RobotData, RobotEditData, Robot>.In1(editData);

                // Broadcasts RobotEdited with a mask built from the diff, just as a direct data
                // edit would.
                OnRobotDataEdited(buildRobot, editData);

                m_CurrentUndoData = null;

                // Unlike the other two cases, this action reads the build robot name when it runs,
                // not when it was registered.
                m_UndoManager.RegisterUndo(m_ModifyBuildString, () => {
                    PrepareBuildEditInternal();

                    return UndoDataRoutine(
                        undoData,
                        inPartSelection,
                        inJointSelection,
                        m_EditState.buildRobotName);
                });

                m_UndoManager.CommitGroup();
            } else if (m_CurrentUndoData == null && m_EditState.buildRobot != null) {
                // Robot did not exist before, so we will undo by re-creating the robot

                string currentName = m_EditState.buildRobotName;
                // There is no snapshot, but a build robot exists now. The undo action trashes that
                // robot and restores the name captured here.
                var undoData = Sum<RobotData, RobotEditData, Robot>.In2(m_EditState.buildRobot);

                m_CurrentUndoData = null;

                m_UndoManager.RegisterUndo(m_ModifyBuildString, () => {
                    PrepareBuildEditInternal();

                    return UndoDataRoutine(
                        undoData,
                        inPartSelection,
                        inJointSelection,
                        currentName);
                });

                m_UndoManager.CommitGroup();
            } else {
                // No build robot, so return
                m_CurrentUndoData = null;
                m_UndoManager.CommitGroup();
                return;
            }

        }

        /// <summary>
        /// Runs one undo action. It waits out any merge and restores the name, then applies the
        /// case held in the Sum: reload into the build robot (spawning one if needed), apply the
        /// edit diff, or trash the robot. It then restores the selection by runtime id, looking
        /// only in editable robots. Because the action first called PrepareBuildEditInternal, the
        /// final commit registers a new group that describes the reverse change.
        /// </summary>
        private IEnumerator UndoDataRoutine(Sum<RobotData, RobotEditData, Robot> inSum, uint[] inPartSelection, uint[] inJointSelection, string inName)
        {
            // Wait for robot to not be merging
            yield return m_EditState.WaitForProcess(ProcessFlags.Merge);

            m_EditState.buildRobotName = inName;

            // Undo
            yield return inSum.Match<IEnumerator>
            (
                (addData) => {
                    // Loaded with options 0, so NewRuntimeIds is not requested. This lets the
                    // stored selection ids find the reloaded parts afterwards.
                    if (buildRobot == null)
                    {
                        m_EditState.buildRobot = SpawnRobot();
                    }
                    return LoadDataRoutine(null, buildRobot, addData, 0);
                },
                (editData) => EditDataRoutine(buildRobot, editData),
                (removeRobot) => { removeRobot.Trash(); return null; }
            );

            #region Selection Code
            // Ids that no longer match an editable part or joint are skipped, so the restored
            // selection can be smaller than before.
            using (var temp = PooledList<Part>.Create())
            {
                FindParts(inPartSelection, temp, true);
                partSelection.Set(temp);
            }
            using (var temp = PooledList<BuildJoint>.Create())
            {
                FindJoints(inJointSelection, temp, true);
                jointSelection.Set(temp);
            }
            #endregion

            // Closes the group that the undo action opened through PrepareBuildEditInternal.
            CommitBuildEditInternal(inPartSelection, inJointSelection);
        }

        private void OnUndoLimitChanged(int inValue)
        {
            m_UndoManager.Capacity = inValue;
        }

        private IEnumerator EditDataRoutine(Robot inRobot, RobotEditData inData) {
            // The diff stores its pose in build-zone space. It is converted back to world space in
            // place before the robot applies it, and with no active zone the pose stays as it is.
            Vector3 position = inData.position;
            Quaternion rotation = inData.rotation;
            Playspace.activeBuildZone?.transform?.TransformPointAndRotation(ref position, ref rotation);
            inData.position = position;
            inData.rotation = rotation;

            // After the robot applies the diff, the routine waits until no merge is running before
            // it ends.
            yield return inRobot.EditDataAsync(inData);

            yield return m_EditState.WaitForProcess(ProcessFlags.Merge);
        }

        /// <summary>
        /// Holds the build robot, its name and the process flags. From these and the undo manager
        /// it derives canSave, canUndo and canRedo, and it broadcasts a message only when one of
        /// those values actually changes.
        /// </summary>
        private class EditState
        {
            private Messenger m_Messenger;
            private UndoManager m_UndoManager;

            private Robot m_BuildRobot = null;
            private bool m_IsMerging = false;
            private bool m_IsModifying = false;
            private bool m_CanSave = false;
            private bool m_CanUndo = false;
            private bool m_CanRedo = false;

            private ProcessFlags m_ProcessFlags;

            /// <summary>
            /// A null name marks the build robot as new. Load, save and undo set it.
            /// </summary>
            public string buildRobotName { get; set; }

            public bool autosaveEnabled { get; set; } = true;

            public Robot buildRobot
            {
                get { return m_BuildRobot; }
                set {
                    // EditableChanged is sent only when the editable state differs between the old
                    // and new robot. Example: swapping two editable robots sends nothing, and
                    // clearing an editable robot sends false. Going from no robot to a
                    // non-editable robot also sends false, since null and false compare unequal.
                    if (m_BuildRobot != value) {
                        bool? oldEditable = m_BuildRobot?.isEditable;
                        bool? newEditable = value?.isEditable;

                        m_BuildRobot = value;
                        if (oldEditable != newEditable) {
                            m_Messenger.Broadcast(Message.EditableChanged, newEditable.GetValueOrDefault());
                        }

                        UpdateEditStates();
                    }
                }
            }

            public bool GetProcess(ProcessFlags inFlag)
            {
                return (m_ProcessFlags & inFlag) != 0;
            }

            public void SetProcess(ProcessFlags inFlag)
            {
                m_ProcessFlags |= inFlag;
                UpdateEditStates();
            }

            public void ClearProcess(ProcessFlags inFlag)
            {
                m_ProcessFlags &= ~inFlag;
                UpdateEditStates();
            }

            public IEnumerator WaitForProcess(ProcessFlags inFlag)
            {
                // Yields one frame at a time until none of the given flags is set. It ends at once
                // if none are set.
                while ((m_ProcessFlags & inFlag) != 0)
                    yield return null;
            }

            public bool isProcessing
            {
                // Busy whenever any process flag is set, the undo manager is not in its Active
                // state, or an undo group is open. An open build-edit group on its own therefore
                // counts as processing.
                get { return m_ProcessFlags != 0 || m_UndoManager.State != UndoState.Active || m_UndoManager.IsWorking; }
            }

            public bool canSave
            {
                get
                {
                    return m_CanSave;
                }
                // The three setters broadcast only on a real change, so listeners see each
                // transition once.
                private set
                {
                    if (m_CanSave != value)
                    {
                        m_CanSave = value;
                        m_Messenger.Broadcast(Message.CanSaveChanged, m_CanSave);
                    }
                }
            }

            public bool canUndo
            {
                get
                {
                    return m_CanUndo;
                }
                private set
                {
                    if (m_CanUndo != value)
                    {
                        m_CanUndo = value;
                        m_Messenger.Broadcast(Message.CanUndoChanged, m_CanUndo);
                    }
                }
            }

            public bool canRedo
            {
                get
                {
                    return m_CanRedo;
                }
                private set
                {
                    if (m_CanRedo != value)
                    {
                        m_CanRedo = value;
                        m_Messenger.Broadcast(Message.CanRedoChanged, m_CanRedo);
                    }
                }
            }

            public EditState(Messenger inMessenger, UndoManager inUndoManager)
            {
                m_Messenger = inMessenger;
                m_UndoManager = inUndoManager;
                // States are computed once now and recomputed whenever the undo manager reports a
                // change of state, of can-undo or of can-redo.
                UpdateEditStates();
                m_UndoManager.OnStateChanged += (_) => UpdateEditStates();
                m_UndoManager.OnCanUndoChanged += (_) => UpdateEditStates();
                m_UndoManager.OnCanRedoChanged += (_) => UpdateEditStates();
            }

            public void UpdateEditStates()
            {
                // The state is valid when nothing is processing and there is either no build robot
                // or one that is editable, frozen and not held. Example: a held build robot makes
                // all three values false. With no build robot, canSave is false while undo and
                // redo follow the undo manager.
                bool isValid = !isProcessing && (buildRobot == null || (buildRobot.isEditable && buildRobot.isFrozen && !buildRobot.isHeld));
                
                canSave = isValid && buildRobot != null && buildRobot.parts.Count > 0;
                canUndo = isValid && m_UndoManager.CanUndo;
                canRedo = isValid && m_UndoManager.CanRedo;
            }
        }

        /// <summary>
        /// These are bit flags, so several processes can be marked at once, and isProcessing stays
        /// true while any bit is set.
        /// </summary>
        [Flags]
        private enum ProcessFlags
        {
            Load = 0x01,
            Autosave = 0x02,
            Merge = 0x04,
            Undo = 0x08,
            Redo = 0x10,
            Paste = 0x20
        }

        /// <summary>
        /// Bit options read by LoadDataRoutine. They can be combined; paste, for example, uses new
        /// runtime ids, selection and unique names together.
        /// </summary>
        [Flags]
        private enum SpawnOptions
        {
            NewRuntimeIds = 0x01,
            SelectParts = 0x02,
            NotifyLoad = 0x04,
            EnforceUniqueNames = 0x08
        }

        #endregion // Editing

        #region Strings

        /// <summary>
        /// Localized texts. The undo and redo texts are format strings taking an action name or a
        /// count, and the failed-load text takes the robot name.
        /// </summary>
        [Header("Strings")]
        [SerializeField] private LocalizedString m_ModifyBuildString = null;
        [SerializeField] private LocalizedString m_UndoSingleString = null;
        [SerializeField] private LocalizedString m_UndidSingleString = null;
        [SerializeField] private LocalizedString m_UndoMultipleString = null;
        [SerializeField] private LocalizedString m_UndidMultipleString = null;
        [SerializeField] private LocalizedString m_RedoSingleString = null;
        [SerializeField] private LocalizedString m_RedidSingleString = null;
        [SerializeField] private LocalizedString m_RedoMultipleString = null;
        [SerializeField] private LocalizedString m_RedidMultipleString = null;
        [SerializeField] private LocalizedString m_FailedLoadString = null;
        [SerializeField] private LocalizedString m_AutosavingString = null;
        [SerializeField] private LocalizedString m_FailedToPaste = null;

        [SerializeField] private LocalizedString m_InspectScriptString = null;
        [SerializeField] private LocalizedString m_DoTrustString = null;
        [SerializeField] private LocalizedString m_CancelString = null;
        [SerializeField] private LocalizedString m_DangerousScriptWarning = null;
        [SerializeField] private LocalizedString m_DeprecatedPartsPrefix = null;
        [SerializeField] private LocalizedString m_DeprecatedPartsSuffix = null;
        [SerializeField] private LocalizedString m_UnsupportedPart = null;
        [SerializeField] private LocalizedString m_MissingPartName = null;

        #endregion // Strings

        #region Transmitters

        [Header("Transmitters")]
        [SerializeField] private TransmitterManager m_TransmitterManager = null;

        /// <summary>
        /// Transmitter Manager.
        /// </summary>
        public TransmitterManager transmitterManager
        {
            get { return m_TransmitterManager; }
        }

        #endregion

        #region Paint

        [Header("Paint")]
        [SerializeField] private PaintThemeManager m_PaintThemeManager = null;

        /// <summary>
        /// Paint Theme Manager.
        /// </summary>
        public PaintThemeManager paintThemeManager
        {
            get { return m_PaintThemeManager; }
        }
        #endregion

        #region Scale and Size Limit

        [Header("Scale and Size Limit")]
        [SerializeField] private float m_RobotScale = 0.5f;
        [SerializeField] private int m_MaxPartSize = 100;

        /// <summary>
        /// Max part size to use.
        /// </summary>
        public int maxPartSize {
            get { return m_MaxPartSize; }
        }

        /// <summary>
        /// Current robot scale.
        /// </summary>
        public float robotScale
        {
            get { return m_RobotScale; }
        }

        #endregion // Scale and Size Limit

        #region Robot List
        /// <summary>
        /// m_Robots holds every registered robot. m_UnfrozenRobots holds the ones that are not
        /// frozen and have at least one part. The read-only wrappers are created on first use and
        /// wrap the live lists, so they show later changes.
        /// </summary>
        private List<Robot> m_UnfrozenRobots = new List<Robot>();
        private ReadOnlyCollection<Robot> m_UnfrozenRobotsRO = null;
        private List<Robot> m_Robots = new List<Robot>();
        private ReadOnlyCollection<Robot> m_RobotsRO = null;

        /// <summary>
        /// List of robots that are currently in the scene that were not frozen.
        /// </summary>
        public ReadOnlyCollection<Robot> unfrozenRobots
        {
            get { return m_UnfrozenRobotsRO ?? (m_UnfrozenRobotsRO = new ReadOnlyCollection<Robot>(m_UnfrozenRobots)); }
        }

        /// <summary>
        /// List of robots that are currently in the scene.
        /// </summary>
        public ReadOnlyCollection<Robot> robots
        {
            get { return m_RobotsRO ?? (m_RobotsRO = new ReadOnlyCollection<Robot>(m_Robots)); }
        }

        /// <summary>
        /// Number of robots currently held.
        /// </summary>
        public int heldCount
        {
            get
            {
                // Counted fresh on each read by scanning every robot, so each use costs one pass
                // over the list.
                int count = 0;
                for (int i = 0, length = m_Robots.Count; i < length; i++)
                {
                    if (m_Robots[i].isHeld)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        #endregion // Robot List

        #region Selection & Tracking

        private PartSelection m_PartSelection = new PartSelection();
        private JointSelection m_JointSelection = new JointSelection();

        /// <summary>
        /// Current selected parts.
        /// </summary>
        public PartSelection partSelection
        {
            get { return m_PartSelection; }
        }

        /// <summary>
        /// Current selected joints.
        /// </summary>
        public JointSelection jointSelection
        {
            get { return m_JointSelection; }
        }

        #endregion // Selection

        #region Highlight

        private bool m_ShallowSnapZones;
        private HighlightMask m_HighlightMask;

        public bool shallowSnapZones {
            get { return m_ShallowSnapZones; }
            set {
                // Setting the value pushes it to every registered robot, and robots registered
                // later get it through Init.
                if (m_ShallowSnapZones != value) {
                    m_ShallowSnapZones = value;
                    for(int i = 0; i < m_Robots.Count; i++) {
                        m_Robots[i].shallowSnapZones = m_ShallowSnapZones;
                    }
                }
            }
        }

        public HighlightMask highlightMask {
            get { return m_HighlightMask; }
            set {
                // Works like shallowSnapZones: the value goes to all current robots, and new
                // robots get it through Init.
                if (m_HighlightMask != value) {
                    m_HighlightMask = value;
                    for(int i = 0; i < m_Robots.Count; i++) {
                        m_Robots[i].highlightMask = m_HighlightMask;
                    }
                }
            }
        }

        #endregion // Highlight

        #region Undo

        /// <summary>
        /// Created with the manager. Its capacity comes from the undo limit setting in Awake and
        /// follows later changes to that setting.
        /// </summary>
        private UndoManager m_UndoManager = new UndoManager();

        #endregion // Undo

        #region Autosaving

        /// <summary>
        /// True in Manipulate mode and false in Simulation mode. While it is true, picking up the
        /// first robot opens an undo group and dropping it commits the group.
        /// </summary>
        private bool m_AutoRecordBuildEdits;

        private bool ShouldAutosave()
        {
            return m_EditState.autosaveEnabled;
        }

        /// <summary>
        /// Autosaves the currently built robot.
        /// </summary>
        public bool Autosave(bool inRenderPreview, bool inDoLog = false)
        {
            if (ShouldAutosave())
            {
                // The autosave path is derived from the scene's uncooked name, so each scene has
                // its own autosave.
                string autosavePath = IOUtil.GetSteamAutosavePath(CookingUtil.GetUncookedPath(gameObject.scene.name));
                // An empty or missing build robot deletes any existing autosave instead of writing
                // an empty one.
                if ((buildRobot == null || buildRobot.parts.Count == 0) && File.Exists(autosavePath))
                {
                    File.Delete(autosavePath);
                }
                else if (buildRobot != null && buildRobot.parts.Count > 0)
                {
                    // With a preview, the Autosave flag is set and the routine renders before
                    // saving. Without one, the file is written now with no preview bytes.
                    if (inRenderPreview)
                    {
                        m_EditState.SetProcess(ProcessFlags.Autosave);
                        m_ProcessRoutine.Replace(this, AutosaveWithPreviewImpl(autosavePath));
                    }
                    else
                    {
                        m_PreviewCache = null;
                        Save(autosavePath, m_EditState.buildRobotName, null, null, null);
                    }
                }

                if (inDoLog)
                {
                    PlayerLog.Log(m_AutosavingString);
                }
                // Returns true whenever autosave is enabled, even if nothing was written or
                // deleted, and logs only when asked to.
                return true;
            }
            return false;
        }

        private IEnumerator AutosaveWithPreviewImpl(string inPath)
        {
            // Waits out merges first, so the preview shows the merged robot. It then renders into
            // a temporary 512 by 512 texture and waits for the render callback, then for the pixel
            // read-back. Only then is the texture released, the flag cleared and the data saved
            // with the preview bytes.
            yield return m_EditState.WaitForProcess(ProcessFlags.Merge);

            // Temporary textures must be returned with ReleaseTemporary, which happens only after
            // the pixel data has been read back.
            RenderTexture target = RenderTexture.GetTemporary(512, 512, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            target.antiAliasing = 4;

            bool rendered = false;
            // With no build robot, RenderPreview returns false and the wait is skipped, so the
            // saved preview is the cleared texture.
            if (RenderPreview(target, (_) => rendered = true))
            {
                while (!rendered)
                    yield return null;
            }

            m_PreviewCache = null;
            bool bufferFilled = false;
            // The read-back arrives through a callback, so the routine polls bufferFilled each
            // frame until the bytes are stored.
            PreviewUtil.GetRenderTextureData(target, (buffer) => {
                m_PreviewCache = buffer;
                bufferFilled = true;
            });

            while (!bufferFilled)
                yield return null;

            // The Autosave flag is cleared before Save runs. Save itself schedules the file writes
            // as a background job.
            RenderTexture.ReleaseTemporary(target);
            m_EditState.ClearProcess(ProcessFlags.Autosave);
            Save(inPath, m_EditState.buildRobotName, m_PreviewCache, null, null);
        }

        /// <summary>
        /// Renders a preview of the currently built robot into the given texture.
        /// </summary>
        public bool RenderPreview(RenderTexture inTarget, Action<RenderTexture> onRender)
        {
            // The target is cleared to transparent first, so it holds a blank image when no robot
            // is rendered.
            RenderTexture.active = inTarget;
            GL.Clear(false, true, Color.clear);
            RenderTexture.active = null;

            if (m_EditState.buildRobot != null)
            {
                PreviewRenderer renderer = Singleton<PreviewRenderer>.I;
                BuildZone buildZone = Playspace.activeBuildZone;
                // The render runs as a routine on the preview renderer, and onRender fires only
                // after it completes. The return value only says whether that routine was started.
                Routine.Start(renderer, RenderPreviewImpl(renderer, m_EditState.buildRobot, buildZone?.transform, inTarget, onRender));
                return true;
            }

            return false;
        }

        private IEnumerator RenderPreviewImpl(PreviewRenderer inRenderer, Robot inRobot, Transform inOffsetTransform, RenderTexture inTarget, Action<RenderTexture> onRender)
        {
            yield return m_EditState.WaitForProcess(ProcessFlags.Merge);

            // The inverse of the build zone's rotation cancels the zone's orientation for the
            // preview. It is identity when there is no zone.
            Quaternion offsetRotation = inOffsetTransform != null ? Quaternion.Inverse(inOffsetTransform.rotation) : Quaternion.identity;
            yield return inRenderer.RenderPreview(inRobot.gameObject, (Transform t) => RobotUtil.CalculateBounds(inRobot.parts, t), offsetRotation, RobotMetadata.PreviewCameraRotation, inTarget);

            if (onRender != null)
            {
                onRender(inTarget);
            }
        }

        #endregion // Autosaving

        #region Unity Events

        private Messenger m_Messenger;
        /// <summary>
        /// Set by the live-mode pre-change message. While it is true, UpdateRobot keeps the current
        /// build robot instead of dropping it.
        /// </summary>
        private bool m_ChangingToLive = false;
        /// <summary>
        /// Set by the WasPlacedBack message and used up by the next OnRobotEditableChanged call,
        /// which then skips its broadcast once.
        /// </summary>
        private bool m_WasPlacedBack = false;

        protected override bool IsLocalToScene
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // Message handlers are registered first, because EditState needs the messenger when it
            // is built.
            base.Awake();
            m_Messenger = Messenger.Require(this);
            m_Messenger
                .Register<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModePrepareChange)
                .Register<bool>(Playspace.Message.LiveModeWillChange, OnLiveModeWillChange)
                .Register<bool>(Playspace.Message.PausedChanged, OnPausedChanged)
                .Register<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged)
                .Register(RobotManager.Message.WasPlacedBack, OnPlacedBack)
                .Register(ConsoleUI.Msg.Deselect, () => {
                    m_PartSelection.Clear();
                    m_JointSelection.Clear();
                } )
                .Register(Message.DisplayQueuedWarning, DisplayQueuedWarning)
                ;

            // EditState computes its states at once in its constructor, reading the undo manager
            // created with this class.
            m_EditState = new EditState(m_Messenger, m_UndoManager);

            var settings = GameSettings.properties;
            settings.jointMask.OnValueChanged += OnJointMaskChanged;
            settings.undoLimit.OnValueChanged += OnUndoLimitChanged;
            // The current undo limit is applied right away, because the change event fires only on
            // later changes.
            OnUndoLimitChanged(settings.undoLimit.Value);

            if (m_TransmitterManager != null)
                m_TransmitterManager.Init(this);

            if (m_PaintThemeManager != null)
                m_PaintThemeManager.Init(this);

            EnsurePools();

            scriptManager.Init();

            // Sets the auto-record flag from the current platform mode, since the mode message
            // only arrives on later changes.
            OnPlatformModeChanged(Platform.mode);
        }

        private void OnPlacedBack(BeauCast.Message inMessage) {
            m_WasPlacedBack = true;
        }

        protected override void OnDestroy()
        {
            // Settings may be gone at teardown, so unsubscribing is guarded by the settings
            // availability check.
            if (GameSettings.available)
            {
                var settings = GameSettings.properties;

                settings.jointMask.OnValueChanged -= OnJointMaskChanged;
                settings.undoLimit.OnValueChanged -= OnUndoLimitChanged;
            }

            base.OnDestroy();
        }

        private void OnLiveModePrepareChange(bool inLive) {
            // Runs before live mode changes. Going live makes active robots non-grabbable, passing
            // inDoNotDrop as true whenever the platform is not in Manipulate mode.
            m_ChangingToLive = inLive;

            if (inLive) {
                bool unfreeze = Platform.mode != PlatformMode.Manipulate;
                for(int i = 0; i < m_Robots.Count; i++) {
                    if (m_Robots[i].gameObject.activeSelf) {
                        m_Robots[i].SetGrabbable(inGrabbable: false, inDoNotDrop: unfreeze);
                    }
                }
            } else {
                // Leaving live mode first asks scripts to finish. Any script still running is
                // force-quit in OnLiveModeWillChange.
                scriptManager.BeginQuitScripts();
            }
        }

        private void OnLiveModeWillChange(bool inLive)
        {
            // The build zone's transform, or null without a zone, is used for all freeze and
            // unfreeze calls below.
            var buildZone = Playspace.activeBuildZone;
            Transform playspaceTransform = buildZone != null ? buildZone.transform : null;

            // Update live mode
            if (inLive)
            {
                // Scripts start before the robots are unfrozen.
                scriptManager.StartScripts();

                for(int i = 0; i < m_Robots.Count; i++) {
                    var robot = m_Robots[i];
                    if (robot.gameObject.activeSelf) {
                        // Active robots inside a shrinkable zone are hidden rather than unfrozen,
                        // and the rest are unfrozen relative to the build zone.
                        if (robot.shrinkable.activeZone != null)
                        {
                            robot.gameObject.SetActive(false);
                        }
                        else
                        {
                            robot.SetFrozen(false, playspaceTransform, null);
                        }
                    }
                }
            }
            else
            {
                // Scripts that did not finish after BeginQuitScripts are force-quit here.
                if (scriptManager.scriptsActive) {
                    scriptManager.CancelScripts();
                }

                // Walks backwards over all robots. Frozen ones, including those hidden when going
                // live, are shown again, the others are frozen, and every robot becomes grabbable
                // again.
                for (int i = m_Robots.Count - 1; i >= 0; i--) {
                    var robot = m_Robots[i];
                    if (robot.isFrozen) {
                        robot.gameObject.SetActive(true);
                    } else {
                        robot.SetFrozen(true, playspaceTransform, null);
                    }
                    robot.SetGrabbable(inGrabbable: true, inDoNotDrop: false);
                }
            }

            // Update edit states
            m_EditState.UpdateEditStates();
        }

        private void OnPausedChanged(bool inPaused)
        {
            // When game is paused, stop any held robots from being manipulated
            if (inPaused) {
                // Pausing detaches every held robot from the hands.
                for(int i = m_Robots.Count - 1; i >= 0; i--) {
                    if (m_Robots[i].isHeld) {
                        m_Robots[i].throwable.DetachFromHands();
                    }
                }
            }
        }

        private void OnPlatformModeChanged(PlatformMode inMode)
        {
            // Other platform modes leave the auto-record flag as it is.
            switch (inMode)
            {
                case PlatformMode.Manipulate:
                    m_AutoRecordBuildEdits = true;
                    break;
                case PlatformMode.Simulation:
                    m_AutoRecordBuildEdits = false;
                    break;
            }
        }

        #endregion // Unity Events

        #region Messages

        static private MaskedMessageHandler sm_Handler = null;

        private static class Querries
        {
            [RSQuery("Robot:has-cosmetic-part", Name = "Lorbetor/Robot/Has Cosmetic Part", Description = "True if the robot has any cosmetic part, attatched or unattatched.")]
            static private bool HasCosmetic()
            {
                // True if any part of any unfrozen robot has cosmetic metadata. Robots with no
                // parts are never in that list.
                return Singleton<RobotManager>.I.unfrozenRobots.SelectMany(a => a.parts).Select(a => a.metadata).Any(a => a.isCosmetic);
            }
        }

        static RobotManager()
        {
            // Reading the field forces the nested Message class's static fields to initialize at
            // this point. The value itself is unused.
            int i = Message.CanUndoChanged.GetHashCode(); // Ensures that message registration occurs after event editor registration occurs
        }

        public static class Message
        {
            static public readonly MsgType<bool> EditableChanged = MsgType.Declare<bool>("RobotManager.EditableChanged").Immediate().Discard();
            static public readonly MsgType<bool> CanSaveChanged = MsgType.Declare<bool>("RobotManager.CanSaveChanged").Immediate().Discard();
            static public readonly MsgType<bool> CanUndoChanged = MsgType.Declare<bool>("RobotManager.CanUndoChanged").Immediate().Force().Editor("RobotManager/CanUndoChanged");
            static public readonly MsgType<bool> CanRedoChanged = MsgType.Declare<bool>("RobotManager.CanRedoChanged").Immediate().Force().Editor("RobotManager/CanRedoChanged");
            static public readonly MsgType WasPlacedBack = MsgType.Declare("RobotManager.WasPlacedBack").Immediate().Discard();
            static public readonly MsgType DisplayQueuedWarning = MsgType.Declare("RobotManager.DisplayQueuedWarning").Immediate().Discard();

            #region Load

            static public readonly MsgType<WillLoadArgs> RobotWillLoad = MsgType.Declare<WillLoadArgs>("RobotManager.RobotWillLoad").Immediate().Discard().Editor("RobotManager/RobotWillLoad");
            static public readonly MsgType<Robot> RobotLoaded = MsgType.Declare<Robot>("RobotManager.RobotLoaded").Immediate().Discard().Editor("RobotManager/RobotLoaded");         // data of robot being loaded
          
            #endregion // Load

            #region Edits

            static public readonly MsgType<EditArgs> RobotEdited = MsgType.Declare<EditArgs>("RobotManager.RobotEdited").Immediate().Discard().Editor("RobotManager/RobotEdited");              // args
            static public readonly MsgType<Robot> RobotPickedUp = MsgType.Declare<Robot>("RobotManager.RobotPickedUp").Immediate().Discard().Editor("RobotManager/RobotPickedUp");        // robot picked up
            static public readonly MsgType<DropArgs> RobotDropped = MsgType.Declare<DropArgs>("RobotManager.RobotDropped").Immediate().Discard().Editor("RobotManager/RobotDropped");      // args

            public struct EditArgs
            {
                public Robot robot;
                public Robot.EditMask edits;

                public EditArgs(Robot inRobot, Robot.EditMask inEdits) {
                    robot = inRobot;
                    edits = inEdits;
                }

                /// <summary>
                /// True if any of the given bits is present. Example: with edits Parts | Resize,
                /// HasEdits(Parts | Joints) is true.
                /// </summary>
                public bool HasEdits(Robot.EditMask inEdits) {
                    return (edits & inEdits) != 0;
                }

                /// <summary>
                /// True only if all the given bits are present. Example: with edits Parts | Resize,
                /// IsEdit(Parts | Joints) is false.
                /// </summary>
                public bool IsEdit(Robot.EditMask inEdits) {
                    return (edits & inEdits) == inEdits;
                }
            }

            public struct DropArgs
            {
                public Robot robot;
                public InventoryMetadata placeMetadata;

                public DropArgs(Robot inRobot, InventoryMetadata inPlacedMetadata) {
                    robot = inRobot;
                    placeMetadata = inPlacedMetadata;
                }
            }

            public struct WillLoadArgs {
                public Robot robot;
                public RobotData data;
                public Transform relativeTransform;
            }
            #endregion // Edits
        }

        #endregion // Messages

        #region Management

        private void OnJointMaskChanged(JointMask inMask)
        {
            for(int i = 0; i < m_Robots.Count; i++) {
                m_Robots[i].jointMask = inMask;
            }
        }

        private void OnRobotFrozenChanged(Robot inRobot)
        {
            // Keeps m_UnfrozenRobots in step with the robot. Frozen robots leave the list, and
            // unfrozen ones join it once, with the Contains check preventing duplicates. The
            // build-robot choice is then checked again.
            if (inRobot.isFrozen)
            {
                m_UnfrozenRobots.Remove(inRobot);
            }
            else if (!m_UnfrozenRobots.Contains(inRobot))
            {
                AddUnfrozenRobot(inRobot);
            }

            UpdateRobot(inRobot);
        }

        private void AddUnfrozenRobot(Robot inRobot)
        {
            // A robot with no parts is only logged and never listed.
            if (inRobot.parts.Count == 0)
            {
                Debug.LogWarning("Unfrozen robot has no parts!");
                return;
            }

            m_UnfrozenRobots.Add(inRobot);
        }

        private void RegisterRobot(Robot inRobot) {
            // A robot already owned by this manager is skipped, so its handlers are not attached
            // twice.
            if (inRobot.manager == this) {
                return;
            }

            // Init passes the current scale, snap zone, highlight and joint mask settings, which
            // the setters above then keep in step.
            inRobot.Init(this, m_RobotScale, m_ShallowSnapZones, m_HighlightMask, GameSettings.properties.jointMask.Value);
            inRobot.onMerged += OnRobotMerged;
            inRobot.onSplit += OnRobotSplit;
            inRobot.onLoaded += OnRobotLoaded;
            inRobot.onLoaded += m_TransmitterManager.OnRobotLoaded;
            inRobot.onDataEdited += OnRobotDataEdited;
            inRobot.onDataEdited += m_TransmitterManager.OnRobotDataEdited;
            inRobot.onTrashed += OnRobotTrashed;
            inRobot.onTrashed += m_TransmitterManager.OnRobotTrashed;
            inRobot.onPostTrashedByDelete += m_PaintThemeManager.OnRobotTrashedByDelete;
            inRobot.onPostTrashedByDelete += m_TransmitterManager.OnRobotTrashedByDelete;
            inRobot.onPostTrashedByDelete += OnPostRobotTrashedHard;
            inRobot.onPartResized += OnRobotPartResized;
            inRobot.onJointChanged += OnRobotJointChanged;
            inRobot.onGroupsChanged += OnRobotGroupsChanged;
            inRobot.onPartLinksChanged += OnRobotPartLinksChanged;
            inRobot.onEditableChanged += OnRobotEditableChanged;
            inRobot.onFrozenChanged += OnRobotFrozenChanged;
            inRobot.onPickedUp += OnRobotPickedUp;
            inRobot.onDropped += OnRobotDropped;

            // Every subscription above has a matching removal in DeregisterRobot.
            m_Robots.Add(inRobot);
            if (!inRobot.isFrozen) {
                AddUnfrozenRobot(inRobot);
            }
        }

        private void DeregisterRobot(Robot inRobot) {
            // Removes exactly the handlers RegisterRobot added, including those of the transmitter
            // and paint managers.
            inRobot.onMerged -= OnRobotMerged;
            inRobot.onSplit -= OnRobotSplit;
            inRobot.onLoaded -= OnRobotLoaded;
            inRobot.onLoaded -= m_TransmitterManager.OnRobotLoaded;
            inRobot.onDataEdited -= OnRobotDataEdited;
            inRobot.onDataEdited -= m_TransmitterManager.OnRobotDataEdited;
            inRobot.onTrashed -= OnRobotTrashed;
            inRobot.onTrashed -= m_TransmitterManager.OnRobotTrashed;
            inRobot.onPostTrashedByDelete -= m_PaintThemeManager.OnRobotTrashedByDelete;
            inRobot.onPostTrashedByDelete -= m_TransmitterManager.OnRobotTrashedByDelete;
            inRobot.onPostTrashedByDelete -= OnPostRobotTrashedHard;
            inRobot.onPartResized -= OnRobotPartResized;
            inRobot.onJointChanged -= OnRobotJointChanged;
            inRobot.onGroupsChanged -= OnRobotGroupsChanged;
            inRobot.onPartLinksChanged -= OnRobotPartLinksChanged;
            inRobot.onEditableChanged -= OnRobotEditableChanged;
            inRobot.onFrozenChanged -= OnRobotFrozenChanged;
            inRobot.onPickedUp -= OnRobotPickedUp;
            inRobot.onDropped -= OnRobotDropped;

            // The robot leaves the unfrozen list only if it is not frozen, which matches how
            // RegisterRobot added it.
            m_Robots.Remove(inRobot);
            if (!inRobot.isFrozen)
            {
                m_UnfrozenRobots.Remove(inRobot);
            }
        }

        #endregion // Management

        #region Event Handlers
        private void OnRobotLoaded(Robot inRobot, RobotData inData) {
            UpdateRobot(inRobot);

            // Reports a Parts edit unless the robot is still being placed outside Manipulate mode.
            // The console clear is always sent.
            if (Platform.mode == PlatformMode.Manipulate || !inRobot.isPlacing) {
                m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Parts));
            }
            m_Messenger.Broadcast(ConsoleUI.Msg.ClearConsoleData);
        }

        private void OnRobotDataEdited(Robot inRobot, RobotEditData inData) {
            UpdateRobot(inRobot);

            // The mask is built from the diff. Example: a diff with joint edits and a move gives
            // Joints | Transform, and an empty diff gives a mask of 0.
            Robot.EditMask mask = 0;

            if (inData.partEdits.Count > 0) {
                mask |= Robot.EditMask.Parts;
            }
            if (inData.jointEdits.Count > 0) {
                mask |= Robot.EditMask.Joints;
            }
            if (inData.groups.Count > 0) {
                mask |= Robot.EditMask.Groups;
            }
            if (inData.partLinkEdits.Count > 0) {
                mask |= Robot.EditMask.PartLinks;
            }
            if (inData.moved) {
                mask |= Robot.EditMask.Transform;
            }

            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, mask));
        }

        private void OnRobotTrashed(Robot inRobot, Robot.TrashMethod inMethod) {
            Robot.EditMask editMask = Robot.EditMask.Parts;

            // The build robot is cleared, and Trash added to the mask, only when the whole robot
            // was trashed and it was the build robot or there was none. Otherwise only Parts is
            // reported.
            if (m_EditState.buildRobot == inRobot || m_EditState.buildRobot == null) {
                if (inMethod == Robot.TrashMethod.Robot) {
                    m_EditState.buildRobot = null;
                    editMask |= Robot.EditMask.Trash;
                }
            }

            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, editMask));
        }

        private void OnPostRobotTrashedHard(Robot inRobot, Robot.TrashMethod inMethod) {
            // After a robot is deleted outright, the undo history is cleared unless the undo
            // manager is in the middle of work.
            if (!m_UndoManager.IsWorking) {
                m_UndoManager.Clear();
            }
        }

        private void OnRobotPartResized(Robot inRobot, Part inPart) {
            // A resize is reported as both a parts edit and a resize, so listeners that filter on
            // Parts see it too.
            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Parts | Robot.EditMask.Resize));
        }

        private void OnRobotJointChanged(Robot inRobot, BuildJoint inJoint) {
            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Joints));
        }

        private void OnRobotGroupsChanged(Robot inRobot) {
            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Groups));
        }

        private void OnRobotPartLinksChanged(Robot inRobot) {
            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.PartLinks));
        }

        private void OnRobotPickedUp(Robot inRobot) {
            // With auto-recording on, the first robot picked up (held count 1) while no group is
            // open starts a build edit. Later pickups join that edit.
            if (m_AutoRecordBuildEdits && heldCount == 1 && !m_UndoManager.IsWorking) {
                PrepareBuildEditInternal();
            }
            
            // Picking up the build robot makes UpdateRobot drop it, since a held robot cannot be
            // built on, unless live mode is being entered.
            if (buildRobot == inRobot) {
                UpdateRobot(inRobot);
            }

            m_Messenger.Broadcast(Message.RobotPickedUp, inRobot);
        }

        private void OnRobotDropped(Robot inRobot, InventoryMetadata inPlaceMetadata) {
            UpdateRobot(inRobot);

            // In Simulation mode, placing a robot from inventory metadata is reported as a parts
            // edit.
            if (inPlaceMetadata != null && Platform.mode == PlatformMode.Simulation) {
                m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Parts));
            }

            m_Messenger.Broadcast(Message.RobotDropped, new Message.DropArgs(inRobot, inPlaceMetadata) );

            // The commit is deferred through Routine.StartCall and the flag is checked again then,
            // so it is skipped if the mode changed in between. TryCommitBuildEdit still does
            // nothing while any robot is held.
            if (m_AutoRecordBuildEdits) {
                Routine.StartCall(() => {
                    if (m_AutoRecordBuildEdits) {
                        TryCommitBuildEdit();
                    }
                });
            }
        }

        private void OnRobotEditableChanged(Robot inRobot) {
            // If the build robot became non-editable, it is checked again and dropped.
            if (m_EditState.buildRobot == inRobot && !inRobot.isEditable) {
                UpdateRobot(inRobot);
            }

            // A pending placed-back flag suppresses exactly one broadcast.
            if (m_WasPlacedBack) {
                m_WasPlacedBack = false;
                return;
            }

            // Sends the editable state of the build robot, or of this robot when there is no build
            // robot.
            m_Messenger.Broadcast(Message.EditableChanged, (m_EditState.buildRobot != null ? m_EditState.buildRobot : inRobot).isEditable);
        }

        private void UpdateRobot(Robot inRobot) {
            // A robot that is editable, frozen, not held, not being placed and not in a shrinkable
            // zone is a candidate. It becomes the build robot if there is none or if the current
            // one is held or unfrozen. Otherwise it is merged into the current build robot on a
            // later call, with the Merge flag set until that finishes.
            if (inRobot != buildRobot && inRobot.isEditable && inRobot.isFrozen && !inRobot.isHeld && !inRobot.isPlacing && inRobot.shrinkable.activeZone == null) {
                if (buildRobot == null || buildRobot.isHeld || !buildRobot.isFrozen) {
                    // No robot assigned, or current robot can no longer be edited
                    m_EditState.buildRobot = inRobot;
                } else {
                    // Robot already assigned, need to merge
                    m_EditState.SetProcess(ProcessFlags.Merge);
                    // Routine.StartCall runs the merge later rather than now, and the Merge flag
                    // holds off commits, loads and previews until the merge is done.
                    Routine.StartCall<Robot>(this, MergeToBuildRobot, inRobot);
                }
            } else if (inRobot == m_EditState.buildRobot && !m_ChangingToLive) {
                // Robot can no longer be edited
                if (!inRobot.isEditable || !inRobot.isFrozen || inRobot.isHeld) {
                    m_EditState.buildRobot = null;
                }
            }
        }

        private void OnRobotMerged(Robot inRobot) {
            // If the merge recycled the build robot, the surviving robot takes its place.
            if (m_EditState.buildRobot != null && m_EditState.buildRobot.isRecycled) {
                m_EditState.buildRobot = inRobot;
            }
            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Merge));
        }

        private void OnRobotSplit(Robot inRobot) {
            m_Messenger.Broadcast(Message.RobotEdited, new Message.EditArgs(inRobot, Robot.EditMask.Split));
        }

        private void MergeToBuildRobot(Robot inRobot) {
            // If the robot was picked up or unfrozen in the meantime, the merge is abandoned and
            // the flag cleared.
            if (!inRobot.isFrozen || inRobot.isHeld) {
                m_EditState.ClearProcess(ProcessFlags.Merge);
                return;
            }

            // Once the robot is no longer snapping, all of its parts move into the build robot and
            // the flag is cleared.
            if (!SnapArbiter.I.IsRobotSnapping(inRobot)) {
                inRobot.SplitPartsToRobot(buildRobot, inRobot.parts, true);
                m_EditState.ClearProcess(ProcessFlags.Merge);
                return;
            }

            // While the robot is still snapping, the merge is tried again on a later call.
            Routine.StartCall<Robot>(this, MergeToBuildRobot, inRobot);
        }

        #endregion // Event Handlers

        #region Copy & Paste

        static private RobotData m_Pasteboard;
        static private List<PartData> m_PastedParts = new List<PartData>();

        public void CopySelectionToPasteboard()
        {
            // The copied data is moved up by the first selected part's robot scale, and
            // transmitter data is attached before it goes to the pasteboard.
            if (m_PartSelection.count > 0)
            {
                RobotData selectionData = m_PartSelection.GetSelectionData();
                Vector3 offsetVec = selectionData.position;
                offsetVec.y += m_PartSelection.objects[0].robot.scale;
                selectionData.position = offsetVec;
                
                m_TransmitterManager.GetAssociatedData(selectionData);
                
                Pasteboard.Set(selectionData);
            }
        }

        public void PasteFromPasteboard()
        {
            RobotData data;
            // Only robot data can be pasted. Anything else on the pasteboard is ignored without a
            // message.
            if(Pasteboard.TryGet<RobotData>(out data))
            {
                PasteRobotData(data);
            }
        }

        public void DuplicateSelection()
        {
            if (m_PartSelection.count > 0) {
                RobotData selectionData = m_PartSelection.GetSelectionData();

                // Unlike copy, duplicating pastes the selection data as it is, without the upward
                // offset or the transmitter step that copy adds.
                PasteRobotData(selectionData);
            }
        }

        private void PasteRobotData(RobotData inData)
        {
            // Pasting needs an idle manager and a newly opened undo group. Otherwise an error is
            // logged and nothing is spawned.
            if (!m_EditState.isProcessing && TryPrepareBuildEdit())
            {
                m_EditState.SetProcess(ProcessFlags.Paste);
                m_ProcessRoutine.Replace(this, PasteRoutine(inData));
            }
            else
            {
                PlayerLog.Error(m_FailedToPaste);
            }
        }

        private IEnumerator PasteRoutine(RobotData inData)
        {
            // Collision detection on the build robot is turned off while the pasted robot spawns.
            // It is restored to its earlier value only if there was a build robot at the start and
            // there still is one.
            bool? realCD = null;
            if (buildRobot) {
                realCD = buildRobot.rigidbody.detectCollisions;
                buildRobot.rigidbody.detectCollisions = false;
            }
            // Pasted parts get new runtime ids, are selected and are given unique names. They may
            // then merge into the build robot through UpdateRobot.
            yield return SpawnRoutine(null, inData, SpawnOptions.NewRuntimeIds | SpawnOptions.SelectParts | SpawnOptions.EnforceUniqueNames);

            // Closes the group opened in PasteRobotData, provided no robot is held.
            TryCommitBuildEdit();
            m_EditState.ClearProcess(ProcessFlags.Paste);

            if (buildRobot && realCD.HasValue) {
                buildRobot.rigidbody.detectCollisions = realCD.GetValueOrDefault();
            }
        }

        #endregion // Copy & Paste

        #region Loading

        /// <summary>
        /// Robot metadata cache.
        /// </summary>
        public RobotMetadataCache metadataCache
        {
            get { return m_MetadataCache; }
        }

        /// <summary>
        /// Load from file.
        /// </summary>
        public Future<bool> Load(string inPath, RobotMetadata inMetadata, bool inAdditive = false, bool inValidate = true, bool inCheckDeprecatedParts = true)
        {
            // A busy manager returns a future that is already completed with false.
            if (m_EditState.isProcessing)
            {
                Future<bool> prevFuture = Future.Create<bool>();
                prevFuture.Complete(false);
                return prevFuture;
            }

            // The Load flag keeps isProcessing true until the routine ends, so a second load is
            // refused until then.
            m_EditState.SetProcess(ProcessFlags.Load);

            Future<bool> future = Future.Create<bool>();
            m_ProcessRoutine.Replace(this, LoadRoutine(future, inPath, inMetadata, inValidate, inAdditive, inCheckDeprecatedParts));
            // Linking ties the future to the process routine, which another Replace can swap out.
            future.LinkTo(m_ProcessRoutine);
            return future;
        }

        private IEnumerator LoadRoutine(Future<bool> inFuture, string inPath, RobotMetadata inMetadata, bool inValidateLockState, bool inAdditive, bool inCheckDeprecatedParts)
        {
            // The file read starts before the routine waits out merges, so both proceed together.
            Future<RobotData> dataFuture = IOUtil.LoadDataFuture<RobotData>(this, inPath);
            // Wait for merges to stop.
            yield return m_EditState.WaitForProcess(ProcessFlags.Merge);

            // A non-additive load clears the undo history, resets the part, joint and group
            // runtime id counters, clears transmitters and trashes the current build robot, so the
            // loaded robot replaces it.
            if (!inAdditive)
            {
                m_UndoManager.Clear();
                // With the counters reset, the new runtime ids assigned during loading start over
                // from the generators' reset values.
                Part.runtimeIdGenerator.Reset();
                BuildJoint.runtimeIdGenerator.Reset();
                PartGroup.runtimeIdGenerator.Reset();
                
                m_TransmitterManager.ClearTransmitters();

                if (buildRobot)
                {
                    buildRobot.Trash();
                }
            }

            // The name comes from the metadata. Failing that, it comes from the file name unless
            // the path is in an Autosaves folder, so an autosave loads with a null name and counts
            // as a new robot.
            string robotName = inMetadata?.name;
            if (string.IsNullOrEmpty(robotName) && !inPath.Contains("/Autosaves/")) {
                robotName = Path.GetFileNameWithoutExtension(inPath);
            }

            yield return dataFuture.Wait();

            bool success = false;
            bool showDeprecatedWarning = false;
            bool inChallenge = Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.SimulationChallenge);
            using (var deprecatedIDs = PooledSet<int>.Create())
            {
                // If the read failed the future is not complete, success stays false and no
                // failed-load message is logged.
                if (dataFuture.IsComplete())
                {
                    RobotData data = dataFuture;

                    // The data is localized if required and validated against the parts database
                    // before any checks or spawning.
                    data.LocalizeIfRequired();    

                    data.Validate(Singleton<InventoryManager>.I.partsDatabase);

                    if (inCheckDeprecatedParts) {
                        using (var deprecatedNames = PooledSet<string>.Create())
                        {
                            // Deprecated part names and ids are collected. In a simulation
                            // challenge, a warning panel lists the names, or the text is queued
                            // when no panel exists yet.
                            showDeprecatedWarning = data.HasDeprecatedParts(Singleton<InventoryManager>.I.partsDatabase, deprecatedNames, deprecatedIDs, m_MissingPartName);
                            if (showDeprecatedWarning && inChallenge) {
                                if (ConfirmPanelGetter.warningPanel != null)
                                {
                                    ConfirmPanelGetter.warningPanel.Open((confirm) =>
                                    {
                                        return;
                                    }, m_DeprecatedPartsPrefix + string.Join(", ", deprecatedNames) + m_DeprecatedPartsSuffix);
                                }
                                else
                                {
                                    m_QueuedWarning = m_DeprecatedPartsPrefix + string.Join(", ", deprecatedNames) + m_DeprecatedPartsSuffix;
                                }
                            }
                        }
                    }
                    // In a challenge the warning flag is cleared after the panel, so deprecated
                    // parts alone do not block the load there.
                    if (inChallenge) {
                        showDeprecatedWarning = false;
                    }

                    bool validate = true;
                    // Example: with lock-state validation on, one locked part, or deprecated parts
                    // outside a challenge, makes validate false, and the failed-load message
                    // appears instead of a spawn. With validation off, the load always proceeds.
                    if (inValidateLockState) {
                        validate = !data.parts.Any((part) => {
                            return InventoryManager.I.partsLockStateTable.GetState(part.hashId) == LockState.Locked;
                        }) && !showDeprecatedWarning;
                    }

                    // The name is set before spawning, so RobotLoaded listeners already see it.
                    if (validate) {
                        m_EditState.buildRobotName = robotName;
                        yield return SpawnRoutine(inFuture, data, SpawnOptions.NewRuntimeIds | SpawnOptions.NotifyLoad);
                        success = true;
                        // Parts whose hash is deprecated are highlighted after the spawn, once
                        // they exist.
                        if (deprecatedIDs.Count > 0) {
                            SetDeprecatedHiglights(deprecatedIDs);
                        }
                    } else {
                        string finalName;
                        // If the localized text is not a valid format string for one argument,
                        // string.Format throws and the raw text is used.
                        try {
                            finalName = string.Format(m_FailedLoadString, robotName);
                        } catch {
                            finalName = m_FailedLoadString;
                        }
                        PlayerLog.Error(finalName, 0.25f);
                    }
                }
            }

            // On every path that reaches here, including failed reads, the flag is cleared and the
            // future completed.
            m_EditState.ClearProcess(ProcessFlags.Load);
            inFuture.Complete(success);
        }

        private void SetDeprecatedHiglights(HashSet<int> inIDs)
        {
            // Marks the build robot's parts whose id hash is deprecated and gives each the
            // unsupported-part warning, adding a tooltip when the part has none.
            foreach (Part p in buildRobot.parts)
            {
                if (inIDs.Contains(p.hashId)) {
                    p.highlightable.isDeprecated = true;
                    if (p.tooltip == null)
                    {
                        p.AddWarningToolTip(m_UnsupportedPart, p.metadata.displayName);
                    }
                    else
                    {
                        p.tooltip.warning = m_UnsupportedPart;
                    }
                }
            }
        }

        private void DisplayQueuedWarning() {
            // Shows and clears the queued warning once a panel exists. Otherwise it does nothing
            // and keeps the warning for a later call.
            if (ConfirmPanelGetter.warningPanel != null && m_QueuedWarning != null)
            {
                ConfirmPanelGetter.warningPanel.Open((confirm) =>
                {
                    return;
                }, m_QueuedWarning);
                m_QueuedWarning = null;
            }
        }

        private IEnumerator SpawnRoutine(Future<bool> inFuture, RobotData inData, SpawnOptions inSpawnOptions) {
            // This is not an iterator, so SpawnRobot runs as soon as this method is called, before
            // the routine is started.
            return LoadDataRoutine(inFuture, SpawnRobot(), inData, inSpawnOptions);
        }

        private IEnumerator LoadDataRoutine(Future<bool> inFuture, Robot inRobot, RobotData inData, SpawnOptions inSpawnOptions)
        {
            // Empty data only logs a warning and spawns no parts. The spawned robot stays
            // registered.
            if (inData.parts.Count > 0)
            {
                bool notify = (inSpawnOptions & SpawnOptions.NotifyLoad) != 0;

                // Selection is cleared before loading only when the new parts are to be selected
                // afterwards.
                if ((inSpawnOptions & SpawnOptions.SelectParts) != 0)
                {
                    m_PartSelection.Clear();
                    m_JointSelection.Clear();
                }

                Transform relativeZone = Playspace.activeBuildZone?.transform;
                if (notify) {
                    m_Messenger.Broadcast(Message.RobotWillLoad, new Message.WillLoadArgs() {
                        robot = inRobot,
                        data = inData,
                        relativeTransform = relativeZone
                    });
                }

                // Only NewRuntimeIds maps to a robot load option. The other flags are handled here
                // around the load.
                var loadOption = ((inSpawnOptions & SpawnOptions.NewRuntimeIds) != 0) ? Robot.DataOptions.NewRuntimeIds : default(Robot.DataOptions);
                var robotFuture = inRobot.LoadDataAsync(this, inData, relativeZone, loadOption);
                // With a future, progress is copied from the robot's load after each frame.
                // Without one, the routine just waits for the load.
                if (inFuture != null) {
                    while(!robotFuture.IsDone()) {
                        yield return null;
                        inFuture.SetProgress(robotFuture.GetProgress());
                    }
                } else {
                    yield return robotFuture.Wait();
                }

                // Selection uses inRobot's parts right after the load, before any merge into the
                // build robot.
                if ((inSpawnOptions & SpawnOptions.SelectParts) != 0)
                {
                    m_PartSelection.Set(inRobot.parts);
                }
                
                if ((inSpawnOptions & SpawnOptions.EnforceUniqueNames) != 0)
                {
                    foreach (var part in inRobot.parts)
                    {
                        part.EnforceUniqueName(this);
                    }
                }

                // The loaded robot may be merged into the build robot. Waiting here means the
                // RobotLoaded broadcast below carries the build robot, not necessarily inRobot.
                yield return m_EditState.WaitForProcess(ProcessFlags.Merge);
                if (notify) {
                    m_Messenger.Broadcast(Message.RobotLoaded, buildRobot);
                }
            }
            else
            {
                Debug.LogWarning("[RobotManager] Robot data has no part data.");
            }
        }

        [Filament.Debugging.Command("importRobotPackage")]
        static public void ImportRobotPackageDebug()
        {
                // Debug command: opens a file picker in the packages folder and imports the first
                // file chosen.
                Crosstales.FB.FileBrowser.Instance.OpenSingleFile("", IOUtil.PackagesDirectory, "", new string[] { IOUtil.PackageExt });
                string[] files = Crosstales.FB.FileBrowser.Instance.CurrentOpenFiles;
                if (files != null && files.Length > 0) {
                    ImportPackage(files[0], 
                    () => {
                            PlayerLog.Error("-Import Failed-");
                }, (string s) =>
                {
                    PlayerLog.Log("-Imported Robot: "+s+"-");
                });
            }
        }

        static public void ImportPackage(string packagePath, Action failure, Action<string> successAndResultingRobotName) {
            // The package is read in a scheduled job. success gets the robot name; failure runs
            // for an unreadable package, a refused overwrite or a missing panel. A write that
            // fails calls neither callback.
            Async.Schedule(() =>
            {
                if (GetPackage(packagePath).TryGet(out RobotPackage package))
                {
                    var destPath = IOUtil.GetRobotPath(package.metadata.name);
                    // An existing robot with the same name needs confirmation, so the prompt is
                    // scheduled with UnityCalls and the write is scheduled again only after a yes.
                    if(File.Exists(destPath))
                    {
                        Async.Schedule(() =>
                        {
                            if (ConfirmPanelGetter.current != null)
                            {
                                ConfirmPanelGetter.current.Open((overwrite) =>
                                {
                                    if (overwrite)
                                    {
                                        Async.Schedule(() =>
                                        {
                                            if(WritePackage(package, destPath).TryGetValue(out string resultingPackageName))
                                            {
                                                successAndResultingRobotName(resultingPackageName);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        failure();
                                        return;
                                    }
                                }, "*A robot with that name already exists would you like to overwrite it?*");
                            }
                            else
                            {
                                failure();
                            }
                        }, AsyncFlags.UnityCalls);
                    }
                    else
                    {
                        // With no clash the package is written straight away inside the same job.
                        if (WritePackage(package, destPath).TryGetValue(out string resultingPackageName))
                        {
                            successAndResultingRobotName(resultingPackageName);
                        }
                    }
                }
                else
                {
                    failure();
                }
            });
        }

        static private RobotPackage? GetPackage(string packagePath)
        {
            RobotPackage p = default;

            // The package is GZIP-serialized. A failed read returns null.
            if (!Serializer.ReadFile(ref p, packagePath, Serializer.Format.GZIP, null))
            {
                return null;
            }
            
            return p;
        }

        static private Algebraic.QuickOption<string> WritePackage(RobotPackage inPackage, string inDestPath)
        {
            // Writes the robot data, the preview PNG, the GZIP metadata and each script in turn.
            // The first failure returns an empty option and leaves whatever was already written.
            if(!IOUtil.SaveData(inPackage.robotData, inDestPath, Serializer.Format.Binary))
            {
                return default;
            }

            try
            {
                File.WriteAllBytes(Path.ChangeExtension(inDestPath, IOUtil.PNGExt), inPackage.previewTexture);
            }
            catch (Exception)
            {
                return default;
            }

            if (!IOUtil.SaveData(inPackage.metadata, Path.ChangeExtension(inDestPath, IOUtil.RobotMetaExt), Serializer.Format.GZIP)) {
                return default;
            }

            // Scripts go under the user scripts root at their stored relative paths, and missing
            // folders are created. Success returns the package's metadata name.
            foreach(var data in inPackage.scripts)
            {
                var scriptLoc = ScriptLocation.UserScript(data.relativePath);
                var newPath = Path.GetDirectoryName(scriptLoc.FullPath());

                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }

                try
                {
                    File.WriteAllText(scriptLoc.FullPath(), data.text);
                }
                catch(System.Exception)
                {
                    return default;
                }
            }

            return new Algebraic.QuickOption<string>(inPackage.metadata.name);
        }
        #endregion // Loading

        #region Saving

        /// <summary>
        /// Saves the currently built bot.
        /// </summary>
        public void Save(string inPath, string inName, byte[] inPreviewData, Action<bool, bool> onSave, List<Guid> inTags, string inDesc = "") {
            // With nothing to save, the callback gets (false, false) and no files change.
            if (buildRobot == null || buildRobot.parts.Count == 0) {
                if (onSave != null)
                {
                    onSave(false, false);
                }
                return;
            }
            
            // The cached metadata for the path is dropped, so the cache does not keep the old
            // entry.
            m_MetadataCache.Remove(inPath);

            var data = buildRobot.GetData(Playspace.activeBuildZone?.transform);
            // Scripts are copied into a folder named after the robot only when a name is given. An
            // unnamed save keeps the existing script paths.
            if (inName != null) { 
                CheckScripts(data, inName);
            }
            // Transmitter and paint data are attached to the saved data, as they are for undo
            // snapshots.
            m_TransmitterManager.GetAssociatedData(data);
            m_PaintThemeManager.GetAssociatedData(data);

            // Saving under a name also makes that the build robot's name, so later autosaves and
            // undo entries use it.
            m_EditState.buildRobotName = inName;
            
            RobotMetadata metadata = new RobotMetadata(data, inName);

            // If metadata already exists for the path and belongs to the current user, its
            // workshop id is kept. Otherwise, or when there is no metadata file, the id is reset
            // to 0 under the current user. An unreadable metadata file leaves the id as the new
            // metadata set it.
            if(File.Exists(Path.ChangeExtension(inPath, IOUtil.RobotMetaExt)))
            {
                RobotMetadata prevMeta = null;
                if (Serializer.ReadFile(ref prevMeta, Path.ChangeExtension(inPath, IOUtil.RobotMetaExt), Serializer.Format.GZIP, null))
                {
                    if (prevMeta.creatorID == SteamManager.GetUserID())
                    {
                        metadata.SetWorkshopID(prevMeta.workshopID, prevMeta.creatorID);
                    }
                    else
                    {
                        metadata.SetWorkshopID(0, SteamManager.GetUserID());
                    }
                }
            }
            else
            {
                metadata.SetWorkshopID(0, SteamManager.GetUserID());
            }

            metadata.SetDescription(inDesc);
            metadata.SetTags(inTags);

            // The job carries the inputs to ExecuteSave and its two results back to FinishSave.
            SaveJob job = new SaveJob();
            job.path = inPath;
            job.data = data;
            job.metadata = metadata;
            job.previewData = inPreviewData;

            // The write runs as a high-priority scheduled job, and FinishSave runs when that job
            // stops.
            Async.Schedule(() => ExecuteSave(job), AsyncFlags.HighPriority).OnStop(() => FinishSave(job, onSave));
        }

        private class SaveJob
        {
            public string path;
            public RobotData data;
            public RobotMetadata metadata;
            public byte[] previewData;
            public bool success;
            public bool metasuccess;
        }

        // Save is done in two steps, so it's easier for me to make sure the UI doesn't appear to lag.
        private void ExecuteSave(object inObj)
        {
            SaveJob job = (SaveJob)inObj;

            // The robot data is written in binary. A failure here does not stop the metadata
            // write, and both results are reported separately.
            job.success = IOUtil.SaveData(job.data, job.path, Serializer.Format.Binary);

            // When preview bytes are given, they go into the metadata and into a PNG file next to
            // the robot file.
            if(job.previewData != null)
            {
                job.metadata.SetPreviewData(job.previewData);
                job.metadata.WritePreviewToFile(Path.ChangeExtension(job.path, IOUtil.PNGExt));
            }

            // The metadata is written GZIP-compressed next to the robot file under the metadata
            // extension.
            job.metasuccess = IOUtil.SaveData(job.metadata, Path.ChangeExtension(job.path, IOUtil.RobotMetaExt), Serializer.Format.GZIP);
        }

        private void FinishSave(SaveJob inJob, Action<bool, bool> onSave)
        {
            // The callback gets the data and metadata results as two separate values.
            if (onSave != null)
            {
                onSave(inJob.success, inJob.metasuccess);
            }
        }

        /// <summary>
        /// Deletes the robot at the specified path.
        /// </summary>
        public void Delete(string inPath)
        {
            // Removes the cache entry, then the robot file and its metadata, legacy JSON and PNG
            // siblings, each only if it exists.
            m_MetadataCache.Remove(inPath);
            
            if(File.Exists(inPath))
            {
                File.Delete(inPath);
            }

            string metadataPath = Path.ChangeExtension(inPath, IOUtil.RobotMetaExt);
            if (File.Exists(metadataPath))
            {
                File.Delete(metadataPath);
            }

            // Deletes form the legacy file if it exists
            string legacyPath = Path.ChangeExtension(inPath, IOUtil.JSONExt);
            if (File.Exists(legacyPath)) {
                File.Delete(legacyPath);
            }

            string picturePath = Path.ChangeExtension(inPath, IOUtil.PNGExt);
            if(File.Exists(picturePath))
            {
                File.Delete(picturePath);
            }

            // When Steam is initialized, the robot, metadata and picture file names are also
            // deleted from cloud storage.
            if (SteamManager.initialized) {
                SteamManager.DeleteFileFromCloud(SteamManager.k_RemoteRobotPath + Path.GetFileName(inPath));
                SteamManager.DeleteFileFromCloud(SteamManager.k_RemoteRobotPath + Path.GetFileName(metadataPath));
                SteamManager.DeleteFileFromCloud(SteamManager.k_RemoteRobotPath + Path.GetFileName(picturePath));
            }
        }

        private void CheckScripts(RobotData inData, string inRobotName)
        {
            // For each microcontroller with an existing, non-managed script, the script is copied
            // into a folder named after the robot and the part's property is pointed at the copy.
            // Example: robot Crane using util/main.py ends up referencing Crane/main.py under the
            // user scripts root.
            foreach (int i in inData.microcontrollerIndices) {
                IPartData partData = inData.parts[i];
                string newScriptPath = Path.Combine(IOUtil.ScriptsDirectory, inRobotName);
                ScriptHubData scriptHubData = (ScriptHubData)partData.properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey).ObjectValue;
                QuickOption<ScriptLocation> scriptRef = scriptHubData.scriptData.scriptPath;

                ScriptLocation loc;
                if(scriptRef.TryGetValue(out loc))
                {
                    // Managed scripts and references to missing files keep their current location.
                    if (File.Exists(loc.FullPath()) && loc.root != ScriptRootDir.Managed)
                    {
                        if (!Directory.Exists(newScriptPath))
                        {
                            Directory.CreateDirectory(newScriptPath);
                        }

                        string newScriptFilePath = newScriptPath + "/" + Path.GetFileName(loc.relativePath);
                        string prevLocation = loc.FullPath();
                        File.Copy(prevLocation, newScriptFilePath, true);
                        // The copy is blacklisted when the source is untrusted, so moving a script
                        // does not make it trusted.
                        if (!ScriptTrustSystem.IsScriptTrusted(prevLocation))
                        {
                            ScriptTrustSystem.AddScriptToBlackList(newScriptFilePath);
                        }

                        // A new hub data object keeps the port data and replaces only the script
                        // reference.
                        ScriptHubData newScriptHubData = new ScriptHubData();
                        newScriptHubData.portData = scriptHubData.portData;
                        var location = ScriptLocation.UserScript(Path.Combine(inRobotName, Path.GetFileName(loc.relativePath)));
                        newScriptHubData.scriptData = new ScriptReferenceData(new QuickOption<ScriptLocation>(location));
                        // Munge data into property.
                        inData.parts[i].properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey).ObjectValue = newScriptHubData;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a subdirectory relative path into a single directory with a sane combination of filenames.
        /// <br/>
        /// Example: (subdir/main.py) -> (subdir.main.py).
        /// </summary>
        static public string FlattenScriptSubPath(string relativePath)
        {
            // A path with no folder is returned unchanged. Otherwise the whole folder part is
            // joined to the file name with a dot.
            var loc = Path.GetDirectoryName(relativePath);
            if(!string.IsNullOrEmpty(loc))
            {
                return loc + '.' + Path.GetFileName(relativePath);
            }
            else
            {
                return relativePath;
            }
        }

        static public void CopyFilesToPrebuiltDirectory(string inDirectory, bool inLorbetorRepair = false)
        {
            // The destination is the prebuilt robots folder, or the repair robots folder when
            // asked. It is created if missing.
            var destination = IOUtil.PrebuiltRobotsDirectory;
            if (inLorbetorRepair)
            {
                destination = IOUtil.LorbetorRepairRobotsDirectory;
            }

            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            // Every file in the source folder is copied, overwriting files of the same name.
            foreach (var file in Directory.GetFiles(inDirectory))
            {
                File.Copy(file, destination + '/' + Path.GetFileName(file), true);
            }
            {
                // The robot file must share the source folder's name; for example, folder Crane
                // gives Crane.lorbetor in the destination.
                var lorbetorPath = destination + '/' + Path.GetFileName(inDirectory) + ".lorbetor";
                if (File.Exists(lorbetorPath))
                {
                    var robotData = new RobotData();
                    // Once the robot file is read, it is written back after the loop whether or
                    // not any script reference changed.
                    if (Serializer.ReadFile(ref robotData, lorbetorPath, Serializer.Format.Binary, null))
                    {
                        foreach (var partIdx in robotData.microcontrollerIndices)
                        {
                            var property = robotData.parts[partIdx].properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey);
                            var scriptHubData = (ScriptHubData)property.ObjectValue;
                            var scriptRef = scriptHubData.scriptData.scriptPath;

                            if (scriptRef.TryGetValue(out var loc))
                            {
                                // Replace with flattened file structure.
                                if (File.Exists(loc.FullPath()))
                                {
                                    // Flattening puts every script in the one destination folder,
                                    // so names from different subfolders cannot collide by path.
                                    var flattenedPath = FlattenScriptSubPath(loc.relativePath);
                                    var ext = Path.GetExtension(flattenedPath);
                                    var onlyFilename = Path.GetFileNameWithoutExtension(flattenedPath);
                                    var newLocation = destination + '/' + flattenedPath;
                                    // On a clash, a number in parentheses is added before the
                                    // extension, counting up from 1. Example: if ai.main.py and
                                    // ai.main(1).py both exist, the copy is named ai.main(2).py.
                                    if(File.Exists(newLocation))
                                    {
                                        uint fileNameSuffix = 1;
                                        while (File.Exists(string.Format("{0}/{1}({2}){3}", destination, onlyFilename, fileNameSuffix, ext)))
                                        {
                                            fileNameSuffix += 1;
                                        }

                                        flattenedPath = string.Format("{0}({1}){2}", onlyFilename, fileNameSuffix, ext);
                                        newLocation = string.Format("{0}/{1}({2}){3}", destination, onlyFilename, fileNameSuffix, ext);
                                    }

                                    // The new reference points at the flattened name under the
                                    // repair or prebuilt root, with steam id 0.
                                    var root = inLorbetorRepair ? ScriptRootDir.LorbetorRepairAssets : ScriptRootDir.Prebuilt;

                                    File.Copy(loc.FullPath(), newLocation, true);
                                    var newHubData = new ScriptHubData()
                                    {
                                        portData = scriptHubData.portData,
                                        scriptData = new ScriptReferenceData(new QuickOption<ScriptLocation>(new ScriptLocation()
                                        {
                                            relativePath = flattenedPath,
                                            steamId = 0,
                                            root = root,
                                        })),
                                    };

                                    property.ObjectValue = newHubData;
                                }
                            }
                        }
                        // Ok so we monkeyed with the pathing in this robot, write it back to the file.
                        Serializer.WriteFile(robotData, lorbetorPath, OutputOptions.None, Serializer.Format.Binary, null);
                    }
                }
            }
        }

        static private void EnsurePackageDir(string robotName, out string packageDestPath)
        {
            // The packages folder is created if missing, and the package path is derived from the
            // robot name.
            string packagesDir = IOUtil.PackagesDirectory;
            if (!Directory.Exists(packagesDir))
            {
                Directory.CreateDirectory(packagesDir);
            }

            packageDestPath = IOUtil.GetPackagePath(robotName);
        }

        static public void ExportRobotPackage(string robotPath, Action failure, Action<string> successOutputPath)
        {
            // The robot is read in a scheduled job. A failed or null read calls failure.
            Async.Schedule(() =>
            {
                RobotData robotData = null;

                // AutoDetect lets the robot file be read in whichever format it was saved.
                if (!Serializer.ReadFile(ref robotData, robotPath, Serializer.Format.AutoDetect, null) || robotData == null)
                {
                    failure();
                    return;
                }

                Async.InvokeAsync(() =>
                {
                    // The metadata cache call moves to the main thread through InvokeAsync. If the
                    // call returns false, failure runs.
                    if (!Singleton<RobotManager>.I.metadataCache.Get(robotPath,
                    (RobotMetadata metadata) =>
                    {
                        EnsurePackageDir(metadata.name, out string packageDestPath);

                        // An existing package of the same name needs confirmation before it is
                        // overwritten, and a missing panel counts as failure.
                        if (File.Exists(packageDestPath))
                        {
                            if (ConfirmPanelGetter.current != null)
                            {
                                ConfirmPanelGetter.current.Open((answer) =>
                                {
                                    if (answer)
                                    {
                                        WriteOutPackage(robotData, metadata, packageDestPath);
                                        successOutputPath(packageDestPath);
                                    }
                                    else
                                    {
                                        failure();
                                        return;
                                    }
                                }, $"*A package in with that name already exists, would you like to override it?*");
                            }
                            else
                            {
                                failure();
                            }
                        }
                        else
                        {
                            WriteOutPackage(robotData, metadata, packageDestPath);
                            successOutputPath(packageDestPath);
                        }
                    }))
                    {
                        failure();
                    }
                });
            });
        }

        static private void WriteOutPackage(RobotData inRobotData, RobotMetadata inMetadata, string inDestPath)
        {
            // The preview is loaded from its file into the metadata before the raw bytes are read.
            inMetadata.LoadPreviewFromFile();
            byte[] previewData = inMetadata.previewDataRaw;

            List<RobotPackage.ScriptData> scripts = new List<RobotPackage.ScriptData>();
            // For each script in the robot...
            foreach (var partIdx in inRobotData.microcontrollerIndices) {
                IProperty property = inRobotData.parts[partIdx].properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey);
                ScriptHubData scriptHubData;

                if(property.ObjectValue is ScriptHubData)
                {
                    scriptHubData = (ScriptHubData)property.ObjectValue;
                    var scriptRef = scriptHubData.scriptData.scriptPath;

                    if (scriptRef.TryGetValue(out var loc)) {
                        var scriptFullPath = loc.FullPath();
                        var scriptPath = loc.relativePath;

                        // Non-managed script references in the robot data are rewritten to
                        // user-script locations with the same relative path. This is where
                        // WritePackage places the scripts on import.
                        if(loc.root != ScriptRootDir.Managed)
                        {
                            scriptHubData.scriptData.scriptPath = new QuickOption<ScriptLocation>(ScriptLocation.UserScript(scriptPath));
                            property.ObjectValue = scriptHubData;
                        }

                        // Missing script files are left out of the package, while their rewritten
                        // references stay.
                        if (File.Exists(scriptFullPath)) {
                            string text = File.ReadAllText(scriptFullPath);
                            scripts.Add(new RobotPackage.ScriptData(scriptPath, text));
                        }
                    }
                }
            }

            RobotPackage package = new RobotPackage(inRobotData, inMetadata, previewData, scripts);
            // The package is written in a scheduled job. Callers such as ExportRobotPackage report
            // success before that write has finished.
            Async.Schedule(() => Serializer.WriteFile(package, inDestPath, OutputOptions.None, Serializer.Format.GZIP, null));
        }

        static public void MapScriptData<T>(string inLorbetorPath, Func<T, ScriptLocation, ScriptLocation> inScriptTranslation, T context) {
            RobotData data = null;
            DateTime preWriteTime;
            // Missing or unreadable files are left alone. The last-write time is read before the
            // file is rewritten, so it can be restored afterwards.
            if (File.Exists(inLorbetorPath)) {
                preWriteTime = File.GetLastWriteTime(inLorbetorPath);
                if (!Serializer.ReadFile(ref data, inLorbetorPath, Serializer.Format.Binary, null) || data == null) {
                    return;
                }
            } else {
                return;
            }

            // foreach microcontroller...
            foreach(var partIdx in data.microcontrollerIndices) {
                var currentData = (ScriptHubData) data.parts[partIdx].properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey).ObjectValue;
                var scriptRef = currentData.scriptData.scriptPath;
                
                // Each microcontroller with a script gets the translated location, with its port
                // data kept. Hubs without a script are not touched.
                if (scriptRef.TryGetValue(out var loc)) {
                    ScriptHubData destData = default;
                    destData.portData = currentData.portData;
                    destData.scriptData = new ScriptReferenceData(new Algebraic.QuickOption<ScriptLocation>(inScriptTranslation(context, loc)));

                    // Patch back in
                    data.parts[partIdx].properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey).ObjectValue = destData;
                }
            }

            // Save
            Serializer.WriteFile(data, inLorbetorPath, OutputOptions.None, Serializer.Format.Binary, null);
            // Reset file write time.
            File.SetLastWriteTime(inLorbetorPath, preWriteTime);
        }

        public class ScriptManager
        {
            /// <summary>
            /// Shared by all instances. Init points it at the manager singleton.
            /// </summary>
            static public RobotScriptingHooks scriptingHooks { get; private set; } = new RobotScriptingHooks();

            public bool enabled { get; private set; } = true;
            public bool scriptsActive
            {
                // Scripts count as active while any handle is tracked. A handle leaves the set
                // through the end callback given in StartScripts.
                get => m_ScriptHandles.Count > 0;
            }
            public void Disable()
            {
                enabled = false;
            }
            public void Enable()
            {
                enabled = true;
            }
            public void Init() {
                scriptingHooks.Init(Singleton<RobotManager>.I);
            }

            private HashSet<ScriptHandle> m_ScriptHandles = new HashSet<ScriptHandle>();
            private List<BeauRoutine.Routine> m_RegisteredRoutines = new List<BeauRoutine.Routine>();

            private bool RobotHasUntrustedScripts(List<string> outUntrustedPaths) {
                // Adds the full path of each untrusted script on the build robot and returns true
                // if there was at least one. Without a build robot it returns false.
                var untrusted = false;

                if (Singleton<RobotManager>.I.buildRobot)
                {
                    foreach (var scriptHub in Singleton<RobotManager>.I.buildRobot.scriptHubs)
                    {
                        var scriptRef = scriptHub.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey).Value.scriptData;
                        if (scriptRef.scriptPath.TryGetValue(out var loc))
                        {
                            var path = loc.FullPath();
                            if (!ScriptTrustSystem.IsScriptTrusted(path))
                            {
                                outUntrustedPaths.Add(path);
                                untrusted = true;
                            }
                        }
                    }
                }

                return untrusted;
            }

            public void PromptForUntrustedScripts(System.Action Continue, System.Action Cancel) {
                if (!enabled) { return; }

                // The pooled list is disposed on every branch, including each of the three panel
                // answers.
                var scriptList = PooledList<string>.Create();
                if (RobotHasUntrustedScripts(scriptList)) {
                    ConfirmPanelGetter.currentThreeButtonPanel.Open((ThreeButtonConfirmationOptions response) =>
                    {
                        switch (response)
                        {
                            case ThreeButtonConfirmationOptions.Confirm:
                                {
                                    // Confirming takes the scripts off the blacklist, so they
                                    // count as trusted from then on, and then continues.
                                    ScriptTrustSystem.RemoveScriptsFromBlackList(scriptList);
                                    scriptList.Dispose();
                                    Continue();
                                }
                                break;
                            case ThreeButtonConfirmationOptions.Other:
                                {
                                    // The other answer opens the first untrusted script's folder
                                    // and cancels the start.
                                    if (scriptList.Count > 0) {
                                        Application.OpenURL(Path.GetDirectoryName(scriptList[0]));
                                    }
                                    scriptList.Dispose();
                                    Cancel();
                                }
                                break;
                            case ThreeButtonConfirmationOptions.Cancel:
                                {
                                    scriptList.Dispose();
                                    Cancel();
                                }
                                break;
                        }
                    }, Singleton<RobotManager>.I.m_DoTrustString, Singleton<RobotManager>.I.m_InspectScriptString, Singleton<RobotManager>.I.m_CancelString, Singleton<RobotManager>.I.m_DangerousScriptWarning);
                } else {
                    scriptList.Dispose();
                    Continue();
                }
            }

            public void StartScripts()
            {
                if (!enabled) { return; }

                // Only trusted scripts are collected. While disabled, nothing starts, and the
                // trust prompt, the quit request and the script collection are skipped as well.
                using (var toRun = PooledList<PreScriptInfo>.Create()) {
                    GetScripts(toRun);
                    foreach(var scriptInfo in toRun) {
                        var host = scriptInfo.host; // capture host

                        // The end callback unassigns the host and drops the handle, so
                        // scriptsActive turns false once every script has ended.
                        if (ScriptingRuntime.I.StartScript(
                            scriptInfo.path,
                            (ScriptHandle script) =>
                            {
                                host?.UnassignScript();
                                Singleton<RobotManager>.I.scriptManager.m_ScriptHandles.Remove(script);
                            }).TryGet(out var script))
                        {
                            m_ScriptHandles.Add(script);
                            host?.AssignScript(script);
                            // Port data a valid pair, remember to dispose later.
                            foreach(var (portId, controllable) in scriptInfo.portAssignments)
                            {
                                // Each port link takes one reference on its controllable hook and
                                // is stored under the script and port. The microcontroller hook is
                                // stored under the script in the same way.
                                BeauUtil.RefCount.AcquireRef(controllable, 1);
                                scriptingHooks.controllableManager.controllableHooks[new PortAddress(script, portId)] = controllable;
                            }
                            BeauUtil.RefCount.AcquireRef((BeauUtil.IRefCounted)scriptInfo.microcontroller, 1);
                            scriptingHooks.controllableManager.microcontrollers[script] = scriptInfo.microcontroller;
                        }

                        // The pooled port list is disposed whether or not the script started.
                        scriptInfo.portAssignments.Dispose();
                    }
                }

                // The keyboard and fixed-delta-time routines run alongside the scripts, and
                // BeginQuitScripts stops them.
                m_RegisteredRoutines.Add(Routine.Start(Singleton<RobotManager>.I, InputImpl.UpdateKeyBoardState()));
                m_RegisteredRoutines.Add(Routine.Start(Singleton<RobotManager>.I, ScriptRuntimeImpl.UpdateFixedDeltaTime()));
            }

            /// <summary>
            /// Tells each script to wrap-up, but allows the existing coroutine to finish.
            /// </summary>
            public void BeginQuitScripts()
            {
                if (!enabled) { return; }

                // Handles are not removed here. Each leaves the set through its end callback.
                foreach (ScriptHandle r in m_ScriptHandles)
                {
                    ScriptingRuntime.I.StopScript(r);
                }

                // Stops the input and time routines started by StartScripts.
                foreach(var r in m_RegisteredRoutines)
                {
                    r.Stop();
                }
            }
            /// <summary>
            /// Forceably quits a running script. Does not allow coroutine to clean itself up.
            /// </summary>
            public void CancelScripts()
            {
                // Unlike the other calls, this runs even while the manager is disabled.
                ScriptingRuntime.I.ForceQuitAllScripts();
            }

            private void EnsureScriptDirectory(string inNewScript, out string absoluteScriptPath, out string relativeScriptPath)
            {
                // The scripts folder is created if missing, and the absolute and relative paths
                // for the new script are built with the language's file extension.
                string scriptsFolder = IOUtil.ScriptsDirectory;
                if (!Directory.Exists(scriptsFolder))
                {
                    Directory.CreateDirectory(scriptsFolder);
                }

                // IOUtil builds the absolute path and also returns the relative path for the
                // script reference.
                absoluteScriptPath = IOUtil.GetScriptPath(inNewScript, ScriptingRuntime.I.langInfo.fileExt, out relativeScriptPath);
            }

            private string EnsureScriptDirectory()
            {
                string scriptsFolder = IOUtil.ScriptsDirectory;
                if (!Directory.Exists(scriptsFolder))
                {
                    Directory.CreateDirectory(scriptsFolder);
                }

                return scriptsFolder;
            }

            public bool CreateScriptingTemplate(string inName, out string outPath, out string outRelativePath, bool replaceExisting = false)
            {
                return CreateScriptFromFile(inName, ScriptingRuntime.I.langInfo.templateFileLocation, out outPath, out outRelativePath, replaceExisting);
            }

            public bool CreateScriptFromFile(string inName, string fromPath, out string outNewAbsolutePath, out string outNewRelativePath, bool replaceExisting = false, bool inMoveInsteadOfCopying = false) {
                string absoluteScriptPath, relativeScriptPath;

                // An existing script name is refused unless replaceExisting is set. In that case
                // both outputs are null and the result is false.
                if(!replaceExisting && IOUtil.ScriptPathExists(inName, ScriptingRuntime.I.langInfo.fileExt, out absoluteScriptPath, out relativeScriptPath))
                {
                    outNewAbsolutePath = null;
                    outNewRelativePath = null;
                    return false;
                }
                
                EnsureScriptDirectory(inName, out absoluteScriptPath, out relativeScriptPath);

                bool fromPathExists = File.Exists(fromPath);

                // If someone somehow deletes the template file, we should
                // re-create the template from the ScriptingRunime.I.config, but just in case...
                // we should also not try to copy a file we know doesn't exist, as this results in
                // an execption.
                // This is only problematic if the fallback template's contents are modified.
                if(fromPathExists || IOUtil.PathEquivalent(fromPath, ScriptingRuntime.I.langInfo.templateFileLocation)) {
                    // A missing source that is the language template is first rewritten from the
                    // runtime config. Any other missing source returns false with null outputs.
                    if(!fromPathExists) {
                        File.WriteAllText(ScriptingRuntime.I.langInfo.templateFileLocation, ScriptingRuntime.I.config.templateContents);
                    }

                    // Moving deletes an existing target first, because File.Move does not
                    // overwrite.
                    if(inMoveInsteadOfCopying) {
                        if(File.Exists(absoluteScriptPath)) {
                            File.Delete(absoluteScriptPath);
                        }
                        File.Move(fromPath, absoluteScriptPath);
                    } else {
                        // File.Copy overwrites only when replacing. Otherwise the existence check
                        // above has already ruled out a clash.
                        File.Copy(fromPath, absoluteScriptPath, replaceExisting);
                    }
                    outNewAbsolutePath = absoluteScriptPath;
                    outNewRelativePath = relativeScriptPath;
                    return true;
                }

                outNewAbsolutePath = null;
                outNewRelativePath = null;
                return false;
            }

            public void OpenScriptsFolder()
            {
                // The scripts folder is created if missing before it is opened.
                var scriptFolder = EnsureScriptDirectory();
                Application.OpenURL(scriptFolder);
            }

            [Obsolete]
            public string GetScriptFolder()
            {
                // Also creates the folder if missing.
                return EnsureScriptDirectory();
            }

            /// <summary>
            /// Returns all active scripts.
            /// </summary>
            public void GetScripts(ICollection<string> outScripts)
            {
                // Full paths of every script referenced by the build robot's script hubs, trusted
                // or not. Nothing is added when there is no build robot.
                if (Singleton<RobotManager>.I.buildRobot)
                {
                    foreach (var scriptHub in Singleton<RobotManager>.I.buildRobot.scriptHubs)
                    {
                        var scriptRef = scriptHub.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey).Value.scriptData;
                        if (scriptRef.scriptPath.TryGetValue(out var loc))
                        {
                            outScripts.Add(loc.FullPath());
                        }
                    }
                }
            }
            /// <summary>
            /// Start data gathered before any script runs. portAssignments is a pooled list, and
            /// StartScripts disposes it.
            /// </summary>
            private struct PreScriptInfo
            {
                public string path;
                public PooledList<(uint, ControllableScriptHook)> portAssignments;
                public IScriptHost host;
                public ControllableScriptHook microcontroller;
            }

            private void GetScripts(ICollection<PreScriptInfo> outScriptInfo)
            {
                // Only trusted scripts are collected, each with its hub's host and microcontroller
                // hook.
                if (Singleton<RobotManager>.I.buildRobot)
                {

                    foreach (var scriptHub in Singleton<RobotManager>.I.buildRobot.scriptHubs)
                    {
                        var scriptRef = scriptHub.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey).Value.scriptData;
                        if (scriptRef.scriptPath.TryGetValue(out var loc))
                        {
                            if (ScriptTrustSystem.IsScriptTrusted(loc.FullPath()))
                            {
                                // Each part link from the hub becomes a (port, hook) pair when the
                                // target part exists and is controllable.
                                var portAssignments = PooledList<(uint, ControllableScriptHook)>.Create();
                                // Get controllable.
                                if(Singleton<RobotManager>.I.buildRobot.TryGetPartLink(scriptHub.runtimeId, out var links)) {
                                    foreach(var (src, dest) in links) {
                                        // The target is searched in every robot, editable or not.
                                        var part = Singleton<RobotManager>.I.FindPart(dest, false);
                                        if (part && part.controllable)
                                        {
                                            portAssignments.Add((src, part.controllable.scriptHook));
                                        }
                                    }
                                }
                                
                                outScriptInfo.Add(new PreScriptInfo()
                                {
                                    path = loc.FullPath(),
                                    portAssignments = portAssignments,
                                    host = ((IScriptHubControllable)scriptHub.controllable).host,
                                    microcontroller = scriptHub.controllable.scriptHook
                                });
                            }
                        }
                    }
                }
            }
        }

        #endregion // Saving

        #region Searching

        /// <summary>
        /// Finds a part instance with the given runtime id.
        /// </summary>
        public Part FindPart(uint inRuntimeId, bool inOnlyEditable = false) {
            // Returns the first match in registration order. With inOnlyEditable set, only
            // editable robots are searched.
            var robotList = robots;
            for (int i = 0; i < robotList.Count; i++) {
                var robot = robotList[i];
                if (!inOnlyEditable || robot.isEditable) {
                    Part part = robot.FindPart(inRuntimeId);
                    if (part != null) {
                        return part;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds all parts of the given type in all robots.
        /// </summary>
        public void FindParts<T>(List<T> outParts, bool inOnlyEditable) {
            // The output is cleared first, then each robot appends its matches, so results are
            // grouped by robot in registration order.
            outParts.Clear();

            var robotList = robots;
            for (int i = 0; i < robotList.Count; i++) {
                Robot robot = robotList[i];
                if (!inOnlyEditable || robot.isEditable) {
                    robot.FindParts<T>(outParts, false);
                }
            }
        }

        /// <summary>
        /// Finds all parts that match the given predicate.
        /// </summary>
        public void FindParts(Predicate<Part> inPredicate, ICollection<Part> outParts, bool inOnlyEditable = false)
        {
            // The output is cleared first, and robots are filtered by editability the same way as
            // in FindPart.
            outParts.Clear();

            var robotList = robots;
            for (int i = 0; i < robotList.Count; i++)
            {
                Robot robot = robotList[i];
                if (!inOnlyEditable || robot.isEditable)
                {
                    robot.FindParts(inPredicate, outParts, false);
                }
            }
        }

        /// <summary>
        /// Finds all parts with the given runtime ids.
        /// </summary>
        public void FindParts(ICollection<uint> inRuntimeIds, ICollection<Part> outParts, bool inOnlyEditable)
        {
            // Ids with no matching part are skipped, so the output can be shorter than the input.
            // The order follows the ids.
            outParts.Clear();

            var robotList = robots;
            foreach (uint runtimeId in inRuntimeIds)
            {
                // Each id runs a full FindPart search, so cost grows with the number of ids times
                // the number of robots.
                Part part = FindPart(runtimeId, inOnlyEditable);
                if (part != null)
                {
                    outParts.Add(part);
                }
            }
        }

        /// <summary>
        /// Finds a joint instance with the given runtime id.
        /// </summary>
        public BuildJoint FindJoint(uint inRuntimeId, bool inOnlyEditable) {
            // Returns the first joint with the id in registration order, skipping non-editable
            // robots when asked.
            var robotList = robots;
            for (int i = 0; i < robotList.Count; i++) {
                Robot robot = robotList[i];
                if (!inOnlyEditable || robot.isEditable) {
                    BuildJoint joint = robot.FindJoint(inRuntimeId);
                    if (joint != null) {
                        return joint;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds all joints in all robots with the given runtime ids.
        /// </summary>
        public void FindJoints(ICollection<uint> inRuntimeIds, ICollection<BuildJoint> outJoints, bool inOnlyEditable)
        {
            // Ids with no matching joint are skipped, and the order follows the ids.
            outJoints.Clear();
            var robotList = robots;
            foreach (uint runtimeId in inRuntimeIds)
            {
                BuildJoint joint = FindJoint(runtimeId, inOnlyEditable);
                if (joint != null)
                {
                    outJoints.Add(joint);
                }
            }
        }

        /// <summary>
        /// Generates a unique name for a part.
        /// </summary>
        public string GetUniquePartName(Part inPart, string inName)
        {
            // Collects the names of every other part in every robot, so the part's own current
            // name never counts as taken.
            using (var set = PooledSet<string>.Create())
            {
                // Generate set of all names
                for (int i = 0; i < m_Robots.Count; i++)
                {
                    var parts = m_Robots[i].parts;

                    for (int j = 0; j < parts.Count; j++)
                    {
                        // Skipping the part itself lets a renamed part keep a name only it uses.
                        if (parts[j] == inPart)
                            continue;

                        if (parts[j].properties != null)
                        {
                            var nameProperty = parts[j].properties.Get<string>("name");
                            if (nameProperty != null)
                            {
                                set.Add(nameProperty.Value);
                            }
                        }
                    }
                }

                // Increment name until there are no duplicates
                string possibleName = inName;

                int postfix;
                // A name without a trailing number is passed through IncrementName once before the
                // check, so it never comes back unchanged even when it is free. A name that
                // already ends in a number is returned as it is when no other part uses it.
                if (!StringUtil.TryParseIntAtEnd(inName, out postfix, out _))
                {
                    possibleName = StringUtil.IncrementName(possibleName, ' ');
                }

                // The name keeps being incremented until it is not in the set of names.
                while (set.Contains(possibleName))
                {
                    possibleName = StringUtil.IncrementName(possibleName, ' ');
                }

                return possibleName;
            }
        }

        #endregion // Searching
    }
}
