/*
 * Defines a robot part component, a pooled group of parts, and a marker for per-mass mesh
 * variants. A Part caches its sibling components, maps its colliders to itself in a static lookup,
 * and carries runtime identity, cost, mass, paint and property data. Init must run before most
 * members are meaningful, because it sets the metadata that hashId, cost and IsMassMeshValid
 * depend on. GetData and SetData round-trip a part's local pose, size, properties, controllable
 * data, paint and mass variant. Setting robot subscribes to that robot's events and re-raises held
 * and frozen changes. PartGroup links its parts' hover counts and collects the joints that lie
 * entirely inside the group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BeauPools;
using BeauUtil;
using Filament.Debugging;
using Filament.Utils;
using Lorbetor.ColorSampling.Types;
using Lorbetor.Materials;
using Lorbetor.LorbetorCode.Python;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Lorbetor {
    /// <summary>
    /// Unity requires an Interactable on the same GameObject, so one is always present when this
    /// component exists.
    /// </summary>
    [RequireComponent(typeof(Interactable))]
    public class Part : MonoBehaviour, IHoverToolProvider, IEventSystemHandler, ISelectable, IRuntimeData, IRuntimeDataEquatable<IPartData>, IRenderedEntity {

        #region Inspector

        [SerializeField] private PartType m_PartType = PartType.Shim;
        /// <summary>
        /// Base mass for the part. GetVariantMass scales it per variant, and DistributeMass spreads
        /// the result over the colliders. FormerlySerializedAs keeps older data saved under the old
        /// field name loading into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_Density")] protected float m_Mass = 0.2f;
        [SerializeField, HideInInspector] private LorbetorMaterialRenderer m_PartMaterial = null;

        /// <summary>
        /// The zone and volume used for placement. ShiftPlaceSnap can replace either one with
        /// another entry of m_SnapZones of the same type.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_PrimarySnapZone")] private SnapZone m_PlaceSnapZone = null;
        [SerializeField, FormerlySerializedAs("m_PrimarySnapVolume")] private SnapVolume m_PlaceSnapVolume = null;

        /// <summary>
        /// Local pose that Restore gives back to a part nested in a MultiPart.
        /// </summary>
        [SerializeField, HideInInspector] private Vector3 m_DefaultPosition = Vector3.positiveInfinity;
        [SerializeField, HideInInspector] private Quaternion m_DefaultRotation = Quaternion.identity;

        [SerializeField, HideInInspector] private Transform m_Transform = null;

        [SerializeField, HideInInspector] protected ResizerBase m_ResizerComp = null;
        /// <summary>
        /// Parallel to m_Colliders. Entry i is the layer that SetFrozenCollisions(false) restores
        /// on collider i, so both arrays must have the same order and length.
        /// </summary>
        [SerializeField, HideInInspector] protected int[] m_ColliderLayer = Array.Empty<int>();
        [SerializeField, HideInInspector] protected DynamicPropertiesByResize m_DynamicResizePropsComp = null;
        [SerializeField, HideInInspector] private AttachGrabbable m_AttachThrowable = null;
        [SerializeField, HideInInspector] private Interactable m_Interactable = null;
        [SerializeField, HideInInspector] private Highlightable m_Highlightable = null;
        [SerializeField, HideInInspector] private MultiPart m_MultiPart = null;
        [SerializeField, HideInInspector] private SnapZoneBase[] m_SnapZones = Array.Empty<SnapZoneBase>();
        [SerializeField, HideInInspector] private Collider[] m_Colliders = Array.Empty<Collider>();
        /// <summary>
        /// Read by index together with m_ColliderVolumes in DistributeMass, so m_ColliderVolumes
        /// needs at least as many entries as this array.
        /// </summary>
        [SerializeField, HideInInspector] private MassProperties.ColliderDensity[] m_Densities = Array.Empty<MassProperties.ColliderDensity>();
        [SerializeField, HideInInspector] private List<float> m_ColliderVolumes = new List<float>();
        /// <summary>
        /// One slot per mass tag. IsMassMeshValid requires the length to equal
        /// MassVariantConfig.NUM_MASS_TAGS.
        /// </summary>
        [SerializeField, ReadOnly] protected PartMeshVariant[] m_MeshVariants = new PartMeshVariant[(int) MassVariantTag.Num];
        private List<BuildJoint> m_BuildJoints = new List<BuildJoint>();

        /// <summary>
        /// Both lists are cleared and refilled from the metadata on every Init.
        /// </summary>
        private List<PropertyMetadata> m_BasicPropertiesCached = new List<PropertyMetadata>(8);
        private List<PropertyMetadata> m_AdvancedPropertiesCached = new List<PropertyMetadata>(8);

        private MassVariantTag m_MassVariantTag = 0;

        [SerializeField] protected PropertiesSource m_Properties = null;
        [SerializeField] protected ControllableBase m_Controllable = null;
        [SerializeField] protected Tooltip m_Tooltip = null;

        [HideInInspector] public LorbetorMaterialOverrideData materialOverrideData = null;

        public static readonly IdGenerator runtimeIdGenerator = new IdGenerator();

        #endregion // Inspector

        #region State

        private bool m_Initialized;
        /// <summary>
        /// Copied from the metadata in Init and scaled by the cost property.
        /// </summary>
        private float m_BaseCost;

        protected Robot m_Robot;
        private PartGroup m_Group;

        public event Action<bool> onSelectedChanged;
        public event Action<bool> onEditingChanged;
        public event Action<bool> onRobotHeldChanged;
        public event Action<bool> onRobotFrozenChanged;
        public event Action<uint> onLinkBroken;

        /// <summary>
        /// Static lookup shared by all parts. Init adds the colliders of parts that are not
        /// sub-parts, and OnDestroy removes them. Dictionary.Add throws on a key that is already
        /// present, so one collider cannot be registered under two parts.
        /// </summary>
        private static Dictionary<Collider, Part> k_PartsByCollider = new Dictionary<Collider, Part>();

        static public bool TryGetPartFromCollider(Collider key, out Part outPart) {
            return k_PartsByCollider.TryGetValue(key, out outPart);
        }

        private bool m_IsSelected = false;
        private bool m_IsEditing = false;

        // Bounds without resizer
        [SerializeField, ReadOnly] Bounds m_VisualBounds;

        private PartMetadata m_Metadata;

        /// <summary>
        /// Scratch list that is never serialized.
        /// </summary>
        [NonSerialized] public PooledList<Part> tmpGroup;

        private Property<string> m_NameProp;

        [ReadOnly, SerializeField] private float totalComputedVolume;
        #endregion // State

        #region IHoverToolProvider

        /// <summary>
        /// Returns a new PartTool on every call.
        /// </summary>
        public VRTool GetHoverTool() {
            return new PartTool(this);
        }

        #endregion // IHoverToolProvider

        #region Properties

        public PartType partType {
            get { return m_PartType; }
        }

        /// <summary>
        /// Worked example: with m_Mass 0.2 and a variant multiplier of 2, this returns 0.4.
        /// </summary>
        public float GetVariantMass(MassVariantTag inVariant) {
            return m_Mass * MassVariantConfig.GetMassMultiplier(inVariant);
        }

        public float mass {
            get { return GetVariantMass(m_MassVariantTag); }
        }

        /// <summary>
        /// Null when no material renderer is assigned.
        /// </summary>
        public LorbetorMaterial material => m_PartMaterial?.lorbetorMaterial;

        public LorbetorMaterialRenderer lorbetorMaterialRenderer => m_PartMaterial;

        public IEnumerable<Renderer> renderers => m_PartMaterial?.renderers;

        public SnapZone placeSnapZone {
            get { return m_PlaceSnapZone; }
            set { m_PlaceSnapZone = value; }
        }

        public SnapVolume placeSnapVolume {
            get { return m_PlaceSnapVolume; }
            set { m_PlaceSnapVolume = value; }
        }

        public Transform cachedTransform { get { return m_Transform; } }

        public ResizerBase resizer {
            get { return m_ResizerComp; }
        }

        public int[] colliderLayer {
            get { return m_ColliderLayer; }
        }

        public DynamicPropertiesByResize dynamicResizePropsComp {
            get { return m_DynamicResizePropsComp; }
        }

        public AttachGrabbable attachThrowable {
            get { return m_AttachThrowable; }
        }

        public Interactable interactable {
            get { return m_Interactable; }
        }

        public Highlightable highlightable {
            get { return m_Highlightable; }
        }

        public MultiPart multiPart {
            get { return m_MultiPart; }
        }

        public SnapZoneBase[] snapZones {
            get { return m_SnapZones; }
        }

        public Collider[] colliders {
            get { return m_Colliders; }
        }

        public MassProperties.ColliderDensity[] densities {
            get { return m_Densities; }
        }

        public PropertiesSource properties {
            get { return m_Properties; }
        }

        public ControllableBase controllable {
            get { return m_Controllable; }
        }

        public PartMeshVariant[] MeshVariants => m_MeshVariants;

        /// <summary>
        /// True only when there is a mesh slot per mass tag, metadata has been set by Init, and
        /// that metadata names a real initial variant. SetMassVariant does nothing while this is
        /// false.
        /// </summary>
        private bool IsMassMeshValid => m_MeshVariants.Length == MassVariantConfig.NUM_MASS_TAGS && m_Metadata != null && m_Metadata.InitialMassVariant != MassVariantTag.Invalid;

        public Tooltip tooltip {
            get { return m_Tooltip; }
        }

        public int hashId {
            // Returns 0 until Init has supplied metadata.
            get { return !ReferenceEquals(m_Metadata, null) ? m_Metadata.hashId : 0; }
        }

        /// <summary>
        /// Base cost scaled by the current resizer volume over the volume after placement, then by
        /// the variant's cost multiplier. A part without a resizer counts as 1x1x1. Worked example:
        /// size 2x2x1 (volume 4), sizeAfterPlacement 1x1x1, base cost 10 and multiplier 1 give 4 *
        /// 10 / 1 * 1 = 40.
        /// </summary>
        public float cost {
            get {
                Vector3Int origSize = m_ResizerComp?.size ?? Vector3Int.one;
                Vector3Int afterSize = m_ResizerComp?.sizeAfterPlacement ?? Vector3Int.one;
                float variantCostModifier = MassVariantConfig.GetCostMultiplier(m_MassVariantTag);
                return (origSize.x * origSize.y * origSize.z) * m_BaseCost / (afterSize.x * afterSize.y * afterSize.z) * variantCostModifier;
            }
        }

        public float powerDraw {
            get { return m_Controllable != null ? m_Controllable.powerDraw : 0; }
        }

        public bool canSnap {
            get { return true; }
        }

        /// <summary>
        /// The old robot's handlers are removed before the new robot's are added. This keeps a
        /// replaced robot from still calling into this part and stops handlers stacking up when a
        /// part moves between robots. Assigning the same robot again does nothing.
        /// </summary>
        public virtual Robot robot {
            get { return m_Robot; }
            internal set {
                if (!ReferenceEquals(m_Robot, value)) {
                    if (!ReferenceEquals(m_Robot, null)) {
                        m_Robot.onPickedUp -= OnRobotPickedUp;
                        m_Robot.onDropped -= OnRobotDropped;
                        m_Robot.onFrozenChanged -= OnRobotFrozenChanged;
                    }

                    m_Robot = value;

                    if (!ReferenceEquals(m_Robot, null)) {
                        m_Robot.onPickedUp += OnRobotPickedUp;
                        m_Robot.onDropped += OnRobotDropped;
                        m_Robot.onFrozenChanged += OnRobotFrozenChanged;
                    }
                }
            }
        }

        public RoBit roBit { get; set; }

        /// <summary>
        /// Prefers the RoBit's rigidbody and falls back to the robot's. The fallback needs robot to
        /// be set.
        /// </summary>
        public Rigidbody currentRigidbody => roBit?.rigidbody ?? robot.rigidbody;

        /// <summary>
        /// Hover channel 1 marks a grouped part and channel 0 a free one. m_Highlightable must be
        /// assigned before a group is set.
        /// </summary>
        public PartGroup group {
            get { return m_Group; }
            set {
                if (m_Group != value) {
                    m_Group = value;
                    m_Highlightable.hoverChannel = m_Group == null ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// The highlight and the event update only when the value actually changes.
        /// </summary>
        public virtual bool isSelected {
            get { return m_IsSelected; }
            set {
                if (m_IsSelected != value) {
                    m_IsSelected = value;

                    if (m_Highlightable)
                        m_Highlightable.isSelected = value;

                    if (onSelectedChanged != null)
                        onSelectedChanged(value);
                }
            }
        }

        /// <summary>
        /// Editing is shown by pulsing the highlight fill. Like isSelected, it only notifies on a
        /// real change.
        /// </summary>
        public bool isEditing {
            get { return m_IsEditing; }
            set {
                if (m_IsEditing != value) {
                    m_IsEditing = value;

                    if (m_Highlightable)
                        m_Highlightable.pulseFill = value;

                    if (onEditingChanged != null)
                        onEditingChanged(value);
                }
            }
        }

        public Vector3 worldCenter {
            get { return transform.TransformPoint(bounds.center); }
        }

        /// <summary>
        /// With a resizer, the bounds are a box centered on the local origin and sized by the
        /// resizer's grid size. Without one, the serialized visual bounds are used.
        /// </summary>
        public Bounds bounds {
            get {
                if (m_ResizerComp != null) {
                    Bounds bounds = new Bounds(Vector3.zero, m_ResizerComp.size);
                    return bounds;
                }
                else
                    return m_VisualBounds;
            }
        }

        RenderedEntityType IRenderedEntity.typ => RenderedEntityType.Part;

        /// <summary>
        /// Yields nothing, not null, when no material renderer is assigned.
        /// </summary>
        IEnumerable<LorbetorMaterialRenderer> IRenderedEntity.lorbetorRenderers => m_PartMaterial == null ? Enumerable.Empty<LorbetorMaterialRenderer>() : new[] { m_PartMaterial };

        IEnumerable<Renderer> IRenderedEntity.otherRenderers { get; } = Enumerable.Empty<Renderer>();

        public uint runtimeId { get; private set; }

        public List<BuildJoint> buildJoints => m_BuildJoints;

        public PartMetadata metadata {
            get { return m_Metadata; }
        }

        public List<PropertyMetadata> BasicPropertiesData {
            get { return m_BasicPropertiesCached; }
        }

        public List<PropertyMetadata> AdvancedPropertiesData {
            get { return m_AdvancedPropertiesCached; }
        }

        public string paintThemeId { get; set; }

        public Guid weightMaterialId { get; set; }

        #endregion // Properties

        #region MonoBehaviour

        /// <summary>
        /// Spreads mass over the colliders in proportion to their volumes, then divides by the
        /// robot's density scale. Each collider's density is mass * (volume / total) / volume,
        /// which is the same mass / total for every collider with nonzero volume. Worked example:
        /// mass 0.2 and volumes 1 and 3 give total 4, so both densities are 0.05, and a scale of 2
        /// lowers them to 0.025. MultiParts are skipped entirely.
        /// </summary>
        virtual public void DistributeMass(float inDensityScale) {
            if (this is MultiPart)
                return;
            
            float totalVolume = 0;
            for (int i = 0; i < m_ColliderVolumes.Count; i++)
                totalVolume += m_ColliderVolumes[i];
                
            for (int i = 0, len = m_Densities.Length; i < len; i++) {
                float volume = m_ColliderVolumes[i];
                float colliderDensity = (mass * (volume / totalVolume)) / volume;

                // Writes only when the value differs.
                if (m_Densities[i].Density != colliderDensity)
                    m_Densities[i].Density = colliderDensity;
            }

            // Densities are rebuilt from mass just above, so this division applies once per call.
            // Repeated calls do not compound it.
            ScaleDensities(inDensityScale);
        }

        /// <summary>
        /// Shuts down the controllable and takes this part's colliders out of the shared lookup, so
        /// TryGetPartFromCollider stops returning a destroyed part.
        /// </summary>
        private void OnDestroy() {
            if(m_Controllable) {
                m_Controllable.Shutdown();
            }

            foreach (Collider c in m_Colliders)
                    k_PartsByCollider.Remove(c);
        }
        #endregion // MonoBehaviour

        /// <summary>
        /// Can run again on a reused part. Collider registration happens only on the first call,
        /// while everything after it resets per-instance state each time. Sub-parts never register
        /// their colliders here.
        /// </summary>
        virtual public void Init(uint inRuntimeId, PartMetadata inMetadata, bool asSubPart = false) {
            if (!m_Initialized) {
                m_Initialized = true;

                if(!asSubPart) {
                    for (int i = 0; i < m_Colliders.Length; i++) {
                        Collider col = m_Colliders[i];
                        k_PartsByCollider.Add(col, this);
                    }
                }
            }

            runtimeId = inRuntimeId;
            m_Metadata = inMetadata;
            
            // cost
            m_BaseCost = inMetadata.baseCost;

            // Both are cleared through their setters, so listeners hear about the change only if
            // the part was selected or editing.
            isEditing = false;
            isSelected = false;
            
            // gather properties metadata for quick lookup
            m_BasicPropertiesCached.Clear();
            // The lists are cleared before AddRange so that a repeated Init does not duplicate
            // entries.
            m_AdvancedPropertiesCached.Clear();
            m_BasicPropertiesCached.AddRange(inMetadata.basicPropertiesMetadata);
            m_AdvancedPropertiesCached.AddRange(inMetadata.advancedPropertiesMetadata);

            // Resizer
            if(m_ResizerComp != null) {
                // Resizer set-up runs before SetMassVariant, which may redistribute mass.
                m_ResizerComp.Init();
            }

            // SnapZones
            for(int i = 0, len = m_SnapZones.Length; i < len; ++i) {
                // Pivots are reset, and zones that SetSnapZoneEnabled(false) may have hidden are
                // re-enabled.
                m_SnapZones[i].ResetPivots();
                m_SnapZones[i].gameObject.SetActive(true);
            }

            // Properties
            if(m_Properties != null) {
                // copy values from prefab
                m_Properties.data.CopyFrom(inMetadata.prefab.properties.data);
                // Needs the prefab's property data to define a "name" entry. Its read value starts
                // as the display name.
                m_NameProp = m_Properties.Get<string>("name");
                m_NameProp.SetReadValue(m_Metadata.displayName);

                if (dynamicResizePropsComp != null) {
                    dynamicResizePropsComp.Init();
                }
            }

            // Controllables
            if(m_Controllable != null) {
                // Controllable data comes from the prefab before Init, so Init sees the prefab
                // values.
                m_Controllable.data.CopyFrom(inMetadata.prefab.controllable.data);
                m_Controllable.Init();
            }

            // Runs after m_Metadata is set, because IsMassMeshValid reads it. Mass is
            // redistributed only if a robot is already attached.
            SetMassVariant(inMetadata.InitialMassVariant);

            // Tooltip
            if(m_Tooltip != null) {
                if (m_NameProp != null) {
                    // Keeps the tooltip title following later renames through OnNameChanged.
                    m_NameProp.OnValueChanged += this.OnNameChanged;
                }
                m_Tooltip.title = inMetadata.displayName;
            }

            // BuildJoints
            m_BuildJoints.Clear();

            // Paint Theme
            SetOverridePattern(null);
        }

        /// <summary>
        /// Divides every collider density by the scale. For example, 0.05 with a scale of 2 becomes
        /// 0.025.
        /// </summary>
        protected virtual void ScaleDensities(float inDensityScale) {
            for (int i = 0; i < m_Densities.Length; i++)
                m_Densities[i].Density /= inDensityScale;
        }

        /// <summary>
        /// Replaces the name with whatever RobotManager returns for this part and its current name.
        /// </summary>
        public void EnforceUniqueName(RobotManager inManager) {
            if (m_NameProp != null) {
                m_NameProp.Value = inManager.GetUniquePartName(this, m_NameProp.Value);
            }
        }

        #region IRuntimeData

        /// <summary>
        /// Captures the part's pose relative to its parent. A part without a resizer records a zero
        /// size.
        /// </summary>
        virtual public IPartData GetData() {
            PartData outData = new PartData();

            // runtimeData
            outData.hashId = m_Metadata.hashId;
            outData.position = transform.localPosition;
            outData.rotation = transform.localRotation;
            outData.resizerSize = m_ResizerComp ? resizer.size : Vector3Int.zero;
            outData.runtimeId = runtimeId;

            // game data
            if (m_Properties != null) {
                outData.properties = m_Properties.data.Clone();
            }

            if (m_Controllable != null) {
                outData.controllable = new ControllableData(m_Controllable.data);
            }
            // Theme and color override data are saved only for parts the paint manager treats as
            // paintable.
            if (PaintThemeManager.IsPartPaintable(this)) {
                outData.ThemeId = paintThemeId;
                outData.MaterialOverrideData.CopyValuesFrom(material);
            }

            outData.massVariantTag = m_MassVariantTag;

            return outData;
        }

        /// <summary>
        /// Applies a snapshot. Null properties or controllable data leave the current values in
        /// place.
        /// </summary>
        virtual public void SetData(IPartData inData) {
            // run time data
            transform.localPosition = inData.position;
            transform.localRotation = inData.rotation;

            if(m_ResizerComp) {
                // Applied before the properties, so size-driven state is in place first.
                m_ResizerComp.Resize(inData.resizerSize);
            }

            // Game Data

            if (m_Properties != null && inData.properties != null) {
                m_Properties.data.CopyFrom(inData.properties);
            }

            if(m_Controllable != null && inData.controllable != null) {
                m_Controllable.data.CopyFrom(inData.controllable);
            }

            // Check if RobotManager is instantiated before applying the theme (Set theme for materials and parts)
            if (PaintThemeManager.IsPartPaintable(this)) {
                // Without a RobotManager no theme can be looked up, so the part falls back to its
                // prefab look.
                if (Singleton<RobotManager>.Exists) {
                    SetInitialPaintTheme(inData);
                }
                else {
                    PaintThemeManager.ClearThemeToPrefab(this);
                    material.SyncChanges();
                }
            }

            // Mass Variants
            if (inData.massVariantTag == MassVariantTag.Invalid) {
                if (IsMassMeshValid) {
                    SetMassVariant(m_Metadata.InitialMassVariant);
                }
            }
            else {
                // The tag is stored even when the meshes are not valid, so GetData and DataEquals
                // still report it.
                m_MassVariantTag = inData.massVariantTag;
                if(IsMassMeshValid) {
                    SetMassVariant(m_MassVariantTag);
                }
            }
        }
        
        /// <summary>
        /// Copies the saved color and pattern overrides, then picks a theme in this order: the
        /// saved theme id, then the default theme for parts that inherit paint, and otherwise the
        /// prefab look, but only when there are no color overrides. SyncChanges then applies the
        /// material changes.
        /// </summary>
        private void SetInitialPaintTheme(IPartData inData) {
            materialOverrideData = inData.MaterialOverrideData.Clone();
            material.ColorOverrides = materialOverrideData.ColorOverrides.ToArray();
            material.patternOverrideId = materialOverrideData.PatternOverrideId;
            if (!string.IsNullOrEmpty(inData.ThemeId)) {
                PaintTheme paintTheme = Singleton<RobotManager>.I.paintThemeManager.GetPaintThemeOrDefaultTheme(inData.ThemeId);
                PaintThemeManager.AssignTheme(this, paintTheme, false, false);
            }
            else if (PaintThemeManager.IsPartPaintInherit(this)) {
                PaintThemeManager.AssignTheme(this, Singleton<RobotManager>.I.paintThemeManager.defaultPaintTheme, false, false);
            }
            else if (materialOverrideData.ColorOverrides.Count == 0) {
                PaintThemeManager.ClearThemeToPrefab(this);
            }

            material.SyncChanges();
        }

        /// <summary>
        /// Compares identity, pose, size, paint and mass tag with a snapshot. When resizer,
        /// paintThemeId or materialOverrideData is null on this part, that check is skipped.
        /// </summary>
        bool IRuntimeDataEquatable<IPartData>.DataEquals(IPartData inData) {
            if (runtimeId == inData.runtimeId && hashId == inData.hashId && cachedTransform.localPosition == inData.position && cachedTransform.localRotation == inData.rotation &&
                (resizer == null || resizer.size == inData.resizerSize) && (paintThemeId == null || paintThemeId == inData.ThemeId) &&
                (materialOverrideData == null || materialOverrideData.DataEquals(inData.MaterialOverrideData)) && m_MassVariantTag == inData.massVariantTag)
                return true;

            return false;
        }

        #endregion // IRuntimeData

        private void OnNameChanged(string inName) {
            // The tooltip must exist; Init only subscribes this handler when m_Tooltip is set.
            tooltip.title = inName;
        }

        #region Robot Management

        /// <summary>
        /// Re-raises the robot's pickup as a held state of true.
        /// </summary>
        private void OnRobotPickedUp(Robot inRobot) {
            if (onRobotHeldChanged != null)
                onRobotHeldChanged(true);
        }

        /// <summary>
        /// Re-raises the drop as a held state of false. The placement metadata is not used.
        /// </summary>
        private void OnRobotDropped(Robot inRobot, InventoryMetadata inPlaceMetadata) {
            if (onRobotHeldChanged != null)
                onRobotHeldChanged(false);
        }

        /// <summary>
        /// Forwards the robot's new frozen state to listeners of this part.
        /// </summary>
        private void OnRobotFrozenChanged(Robot inRobot) {
            if (onRobotFrozenChanged != null)
                onRobotFrozenChanged(inRobot.isFrozen);
        }

        /// <summary>
        /// Freezing moves every collider to a frozen layer, with rods using their own layer.
        /// Unfreezing uses -1 to restore each collider's stored layer from m_ColliderLayer.
        /// </summary>
        virtual public void SetFrozenCollisions(bool inFrozen) {
            int frozenLayer = inFrozen ? (partType == PartType.Rod ? Lorbetor.Layers.frozenRod : Lorbetor.Layers.frozen) : -1;

            for (int i = 0; i < m_Colliders.Length; i++) {
                if (frozenLayer == -1)
                    m_Colliders[i].gameObject.layer = m_ColliderLayer[i];
                else
                    m_Colliders[i].gameObject.layer = frozenLayer;
            }
        }

        /// <summary>
        /// Sets one layer on every collider but leaves m_ColliderLayer unchanged, so
        /// SetFrozenCollisions(false) later restores the original layers.
        /// </summary>
        public void SetCollisionLayer(int layer) {
            for (int i = 0; i < m_Colliders.Length; i++) {
                m_Colliders[i].gameObject.layer = layer;
            }
        }

        #endregion // Robot Management

        public void SetSnapZoneEnabled(bool inEnabled) {
            for (int i = 0; i < m_SnapZones.Length; i++)
                m_SnapZones[i].gameObject.SetActive(inEnabled);
        }

        /// <summary>
        /// Passes the shallow flag to every snap zone.
        /// </summary>
        public void SetShallowSnapZones(bool inShallow) {
            for (int i = 0; i < m_SnapZones.Length; i++)
                m_SnapZones[i].SetShallow(inShallow);
        }

        /// <summary>
        /// Shows only the mesh whose tag matches the chosen variant and hides all the others. When
        /// IsMassMeshValid is false nothing changes, not even the stored tag.
        /// </summary>
        public virtual void SetMassVariant(MassVariantTag inVariant) {
            if(IsMassMeshValid) {
                m_MassVariantTag = inVariant;
                for(int i = 0; i < m_MeshVariants.Length; i++) {
                    m_MeshVariants[i].gameObject.SetActive(m_MeshVariants[i].MassVariantTag == m_MassVariantTag);
                }

                // need to recalc mass once we change parts around
                if (m_Robot) {
                    // Mass depends on the variant, so densities are recomputed at once for an
                    // attached robot.
                    DistributeMass(m_Robot.densityScale);
                }
            }
        }

        public virtual void SetOverridePattern(Material inPattern) {
            m_PartMaterial?.SetOverridePattern(inPattern);
        }

        /// <summary>
        /// Prefers the RoBit's throwable over the robot's. Returns null when neither is set.
        /// </summary>
        public Throwable GetAssociatedThrowable() {
            if (roBit)
                return roBit.throwable;
            if (robot)
                return robot.throwable;
            return null;
        }

        public Shrinkable GetAssociatedShrinkable() {
            if (robot)
                return robot.shrinkable;
            return null;
        }

        #region SnapZones

        /// <summary>
        /// Returns null for any out-of-range id instead of throwing.
        /// </summary>
        public SnapZoneBase GetSnap(int snapID) {
            if (snapID < 0 || snapID >= m_SnapZones.Length)
                return null;
            return m_SnapZones[snapID];
        }

        // Shift primary snapPivot from one snapZone to another
        public SnapZone ShiftPlaceSnapZone(bool inPrev) {
            ShiftPlaceSnap(ref m_PlaceSnapZone, inPrev);
            return m_PlaceSnapZone;
        }

        public SnapVolume ShiftPlaceSnapVolume(bool inPrev) {
            ShiftPlaceSnap(ref m_PlaceSnapVolume, inPrev);
            return m_PlaceSnapVolume;
        }

        /// <summary>
        /// First asks the current zone to shift its own pivot. Only when ShiftPlacePivot returns
        /// true does the search move on, walking m_SnapZones from the current snapID in the
        /// requested direction. The first zone of the same type T whose placeIndex is not -1
        /// becomes the new place snap. If none qualifies, the reference stays unchanged.
        /// </summary>
        public void ShiftPlaceSnap<T>(ref T inPlaceSnap, bool inPrev) where T : SnapZoneBase {
            if (ReferenceEquals(inPlaceSnap, null))
                return;

            if (!inPlaceSnap.ShiftPlacePivot(inPrev))
                return;

            int startIndex, stopIndex, step;
            BeauUtil.UnityHelper.GetLoopVars(inPlaceSnap.snapID, m_SnapZones.Length, inPrev, out startIndex, out stopIndex, out step);

            for (int i = startIndex; i != stopIndex; i += step) {
                // The modulo keeps the loop index inside the array.
                SnapZoneBase alternate = m_SnapZones[i % m_SnapZones.Length];

                if (alternate is T && alternate.placeIndex != -1) {
                    inPlaceSnap = (T) alternate;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any zone is on the face-snap layer. Returns true only when
        /// there is at least one zone and none are face snaps, so a part with no zones returns
        /// false.
        /// </summary>
        public bool onlySnapsToRod {
            get {
                bool hasRodSnaps = false;

                for (int i = 0; i < m_SnapZones.Length; i++) {
                    if (m_SnapZones[i].gameObject.layer == Lorbetor.Layers.faceSnap)
                        return false;

                    hasRodSnaps = true;
                }

                return hasRodSnaps;
            }
        }

        /// <summary>
        /// Raises onLinkBroken with the given target id.
        /// </summary>
        public void BreakPartLink(uint inInternalTargetId) {
            if (onLinkBroken != null)
                onLinkBroken(inInternalTargetId);
        }

        #endregion // SnapZones

        /// <summary>
        /// A floating throwable gets frozen collision layers, and a non-floating one gets its
        /// stored layers back.
        /// </summary>
        private void OnThrowableFloatingChanged(Throwable inThrowable) {
            SetFrozenCollisions(inThrowable.isFloating);
        }

        /// <summary>
        /// Adds a new Tooltip component on every call and points m_Tooltip at the newest one.
        /// </summary>
        public void AddWarningToolTip(string inDesc, string inTitle) {
            m_Tooltip = gameObject.AddComponent<Tooltip>();
            m_Tooltip.warning = inDesc;
            m_Tooltip.title = inTitle;
        }

        #region ResetOutsideRobot
        /// <summary>
        /// Needs robot to be set. Clears the RoBit, re-targets grabbing to the robot's throwable,
        /// then returns the part to its place. A MultiPart member goes back under the MultiPart at
        /// its default pose with interaction disabled. Any other part goes under the robot at the
        /// snapshot's local pose and is marked frozen.
        /// </summary>
        public virtual void Restore(IPartData inData) {
            roBit = null;
            m_AttachThrowable.grabbable = robot.throwable;

            if (m_MultiPart) {
                cachedTransform.SetParent(multiPart.cachedTransform);
                cachedTransform.localPosition = m_DefaultPosition;
                cachedTransform.localRotation = m_DefaultRotation;

                interactable.enabled = false;

                return;
            }

            m_Transform.SetParent(robot.transform);
            m_Transform.localPosition = inData.position;
            m_Transform.localRotation = inData.rotation;

            m_Highlightable.isFrozen = true;
        }
        #endregion
    }

    /// <summary>
    /// Instances come from a shared pool through Create and go back on Dispose. After Dispose,
    /// Reset has cleared the group and the object may be handed out again, so it must not be used.
    /// </summary>
    public class PartGroup : IDisposable, IRuntimeData {
        public static readonly IdGenerator runtimeIdGenerator = new IdGenerator();

        private const int POOL_SIZE = 64;
        static private IPool<PartGroup> s_ObjectPool = new DynamicPool<PartGroup>(POOL_SIZE, Pool.DefaultConstructor<PartGroup>(), true);

        public static PartGroup Create() {
            return s_ObjectPool.Alloc();
        }

        public static PartGroup Create(Robot inRobot, IList<Part> inParts, uint inRuntimeId) {
            PartGroup group = s_ObjectPool.Alloc();
            group.Set(inRobot, inParts, inRuntimeId);
            return group;
        }

        /// <summary>
        /// A read-only view created once over m_Parts, so it always reflects the current contents.
        /// </summary>
        public ReadOnlyCollection<Part> parts { get; private set; }
        private List<Part> m_Parts = new List<Part>();
        private HashSet<BuildJoint> m_Joints = new HashSet<BuildJoint>();

        public ICollection<BuildJoint> joints => m_Joints;

        public Robot robot { get; set; }

        public uint runtimeId { get; private set; }

        public PartGroup() {
            parts = new ReadOnlyCollection<Part>(m_Parts);
        }

        /// <summary>
        /// A reused group is reset first. Each part is linked to this group and its hover is
        /// hooked. Parts already hovered are counted, and every robot joint with both ends among
        /// inParts is collected. A joint inside the group is found from both of its parts, and the
        /// HashSet keeps a single copy.
        /// </summary>
        private void Set(Robot inRobot, IList<Part> inParts, uint inRuntimeId) {
            if (m_Parts.Count != 0)
                Reset();

            robot = inRobot;
            runtimeId = inRuntimeId;

            IList<BuildJoint> allRobotJoints = robot.buildJoints;

            int groupHoverCount = 0;

            for (int i = 0, len = inParts.Count; i < len; i++) {
                Part part = inParts[i];
                part.group = this;
                part.highlightable.onHoverChanged += OnHoverChanged;

                if (part.highlightable.handCount > 0)
                    groupHoverCount++;

                for (int j = 0, jlen = allRobotJoints.Count; j < jlen; j++) {
                    BuildJoint joint = allRobotJoints[j];

                    if (joint.IsPartConnected(part) && inParts.Contains(joint.GetOtherPart(part))) {
                        joint.group = this;
                        m_Joints.Add(joint);
                    }
                }
            }

            // Starts every part's groupHover at the number of parts already hovered. Worked
            // example: 3 parts with one hovered gives each part a groupHover of 1.
            if (groupHoverCount != 0) {
                for (int i = 0, len = inParts.Count; i < len; i++) {
                    inParts[i].highlightable.groupHover = groupHoverCount;
                }
            }

            m_Parts.AddRange(inParts);
        }

        /// <summary>
        /// Moves the part to index 0 and keeps the order of the rest. A part not in the group is
        /// inserted as well.
        /// </summary>
        public void MovePartToFront(Part inPart) {
            m_Parts.Remove(inPart);
            m_Parts.Insert(0, inPart);
        }

        #region Hover

        /// <summary>
        /// A hover on any member adds 1 to every member's groupHover, and an unhover subtracts 1.
        /// This includes the part that raised the event.
        /// </summary>
        private void OnHoverChanged(Highlightable inHighlightable) {
            int hoverOffset = inHighlightable.handCount > 0 ? 1 : -1;
            for (int i = 0, len = m_Parts.Count; i < len; i++) {
                m_Parts[i].highlightable.groupHover += hoverOffset;
            }
        }

        #endregion // Hover

        #region Reset/Dispose

        /// <summary>
        /// Undoes everything Set did so the pooled object starts clean: unlinks the parts and
        /// joints, unhooks hover, and zeroes the counters and id.
        /// </summary>
        private void Reset() {
            for (int i = 0, len = m_Parts.Count; i < len; i++) {
                m_Parts[i].group = null;
                m_Parts[i].highlightable.onHoverChanged -= OnHoverChanged;
                m_Parts[i].highlightable.groupHover = 0;
            }

            m_Parts.Clear();

            foreach (var j in m_Joints)
                j.group = null;

            m_Joints.Clear();

            robot = null;
            runtimeId = 0U;
        }

        public void Dispose() {
            Reset();
            s_ObjectPool.Free(this);
        }

        #endregion // Reset/Dispose

        #region IRuntimeData

        /// <summary>
        /// Stores members as indices into robot.parts, so the saved data depends on that list's
        /// order. Members the robot no longer lists are skipped.
        /// </summary>
        public PartGroupData GetData() {
            PartGroupData data = new PartGroupData();
            data.runtimeId = runtimeId;

            IList<Part> robotParts = robot.parts;

            for (int i = 0, len = m_Parts.Count; i < len; ++i) {
                int robotIndex = robotParts.IndexOf(m_Parts[i]);
                if (robotIndex != -1)
                    data.parts.Add(robotIndex);
            }

            return data;
        }

        #endregion // IRuntimeData
    }

    public class PartMeshVariant : MonoBehaviour {
        [SerializeField] private MassVariantTag m_MassVariantTag = MassVariantTag.Invalid;

        /// <summary>
        /// Defaults to Invalid until a tag is set in the inspector.
        /// </summary>
        public MassVariantTag MassVariantTag => m_MassVariantTag;

        /// <summary>
        /// Orders variants by their mass tag, for sorting.
        /// </summary>
        public static int CompareByMassTag(PartMeshVariant x, PartMeshVariant y){
            return x.MassVariantTag.CompareTo(y.MassVariantTag);
        }
    }
}
