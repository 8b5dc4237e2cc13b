/*
 * Provides the base for snap zones: it caches a trigger BoxCollider, the transform and the owning
 * Part, and keeps local-space pivots that subclasses build in ResizePivots. Pivots move to a
 * disabled list and back by bounds, and the collider is off while none remain, so an empty zone
 * raises no triggers. placeIndex picks the pivot for placement and is kept in range as pivots are
 * removed or cycled. Joints go to the Part's list and are announced by events. SnapHighlight holds
 * a preview's renderer pair, and ZoneData rebuilds a transform from a recorded local pose under a
 * live parent.
 */
using System;
using System.Collections.Generic;
using BeauUtil;
using Filament.Debugging;
using Filament.Utils;
using Lorbetor.Serialization;
using UnityEngine;
using Filament.Math;

namespace Lorbetor
{
    public abstract class SnapZoneBase : MonoBehaviour
    {
        /// <summary>
        /// The hidden references are filled by OnValidate in the editor and saved with the object.
        /// </summary>
        [SerializeField,HideInInspector]
        protected BoxCollider m_Collider;
        [SerializeField,HideInInspector]
        protected Transform m_Transform;
        [SerializeField,HideInInspector]
        private Part m_Part;
        [SerializeField]
        private Part m_Subpart;
        [SerializeField]
        private int m_SnapID = -1;

        /// <summary>
        /// Set in Awake.
        /// </summary>
        [NonSerialized]
        public int cachedInstanceID;

        /// <summary>
        /// Index of the pivot drawn in red by the gizmo, or -1 for none.
        /// </summary>
        protected int zoneToHighlight = -1;
        protected List<Vector3> m_Pivots = new List<Vector3>();
        /// <summary>
        /// Pivots taken out by DisablePivots, kept so EnablePivots or ResetPivots can bring them
        /// back.
        /// </summary>
        protected List<Vector3> m_DisabledPivots = new List<Vector3>();

        #region Abstracts

        public abstract SnapAlignment.Alignment alignment { get; }

        public abstract void ResizePivots();

        public abstract float FindClosestPivots(out Vector3 pA, SnapZoneBase b, out Vector3 pB);

        public abstract bool FindClosestLocalPivot(Vector3 pos, out Vector3 pivot);

        public abstract void SetShallow(bool inShallow);

        #endregion // Abstracts
        
        #region Inspector

        public BoxCollider boxCollider
        {
            get { return m_Collider; }
        }

        public Transform cachedTransform
        {
            get { return m_Transform; }
        }

        #endregion // Inspector

        #region Pivots

        public int snapID
        {
            get { return m_SnapID; }
            set { m_SnapID = value; }
        }

        public Part part
        {
            get { return m_Part; }
        }

        public Part subpart
        {
            get { return m_Subpart; }
        }

        public GridBounds bounds { get; protected set; }
        public Vector3 gridOffset { get; protected set; }

        /// <summary>
        /// -1 means there is no pivot to place on; placePivot gives Vector3.zero for any index out
        /// of range.
        /// </summary>
        public int placeIndex {
            get;
            set;
        }

        public Vector3 placePivot
        {
            get { return placeIndex >= 0 && placeIndex < m_Pivots.Count ? m_Pivots[placeIndex] : Vector3.zero; }
        }

        public List<Vector3> pivots
        {
            get { return m_Pivots; }
        }

        public event Action<BuildJoint> onJointAdded;
        public event Action<BuildJoint> onJointRemoved;

        /// <summary>
        /// The base ignores the bounds and reports an overlap.
        /// </summary>
        public virtual bool Overlaps(ref Bounds bounds)
        {
            return true;
        }

        private void Awake()
        {
            cachedInstanceID = GetInstanceID();

            // Pivots exist from startup, before OnEnable checks their count.
            ResizePivots();
        }

        private void OnEnable()
        {
            // The collider comes back only when there are pivots, so an emptied zone stays silent.
            if (m_Pivots.Count != 0)
            {
                boxCollider.enabled = true;
            }
        }

        private void OnDisable()
        {
            boxCollider.enabled = false;
        }

        /// <summary>
        /// Pivots are local, so the bounds are tested in zone-local space. Restored pivots are
        /// appended, which can change their order. With any pivot present, placeIndex resets to 0,
        /// and the collider is turned on only while this component is enabled.
        /// </summary>
        public void EnablePivots(Bounds bounds)
        {
            for (int i = m_DisabledPivots.Count - 1; i >= 0; --i)
            {
                if (bounds.Contains(m_DisabledPivots[i]))
                {
                    m_Pivots.Add(m_DisabledPivots[i]);
                    m_DisabledPivots.RemoveAt(i);
                }
            }

            if (m_Pivots.Count != 0)
            {
                if (enabled)
                    boxCollider.enabled = true;
                placeIndex = 0;
            }
        }

        /// <summary>
        /// Walks backwards and lowers placeIndex for each removed pivot before it, so it keeps
        /// pointing at the same pivot. With [A,B,C,D] and placeIndex 2 (C), removing A leaves
        /// placeIndex 1, still C. If the placed pivot itself is removed, the clamp keeps the index
        /// in range.
        /// </summary>
        public void DisablePivots(Bounds bounds)
        {
            for (int i = m_Pivots.Count - 1; i >= 0; --i)
            {
                if (bounds.Contains(m_Pivots[i]))
                {
                    m_DisabledPivots.Add(m_Pivots[i]);
                    m_Pivots.RemoveAt(i);
                    if (i < placeIndex)
                    {
                        placeIndex -= 1;
                    }
                }
            }

            if (m_Pivots.Count == 0)
            {
                boxCollider.enabled = false;
                placeIndex = -1;
            }
            else
            {
                placeIndex = Mathf.Clamp(placeIndex, 0, m_Pivots.Count - 1);
            }
        }

        /// <summary>
        /// Rebuilds from the collider, dropping both lists, and turns the collider on while the
        /// component is enabled.
        /// </summary>
        public void ResetPivots()
        {
            m_DisabledPivots.Clear();
            m_Pivots.Clear();
            ResizePivots();

            if (enabled)
                boxCollider.enabled = true;
        }

        /// <summary>
        /// Steps one pivot forward or back with wraparound and returns true only when it wraps.
        /// With 3 pivots, going forward from index 2 wraps to 0 and returns true. With placeIndex
        /// -1 nothing happens.
        /// </summary>
        public bool ShiftPlacePivot(bool inPrev)
        {
            if (placeIndex != -1)
            {
                int dot = inPrev ? -1 : 1;
                placeIndex += dot;
                if (placeIndex == m_Pivots.Count)
                {
                    placeIndex = 0;
                    return true;
                }
                if (placeIndex == -1)
                {
                    placeIndex = m_Pivots.Count - 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the nearest pivot by squared local distance, counting only pivots inside inBounds,
        /// which is in zone-local space. Returns false and Vector3.zero when none qualify.
        /// </summary>
        public bool FindClosestPivot(Vector3 inPoint, ref Bounds inBounds, out Vector3 outClosest)
        {
            inPoint = m_Transform.InverseTransformPoint(inPoint);

            float distance = float.MaxValue;
            int resultIndex = -1;
            for (int i = 0; i < m_Pivots.Count; i++)
            {
                float pDist = (inPoint - m_Pivots[i]).sqrMagnitude;
                if (pDist < distance && inBounds.Contains(m_Pivots[i]))
                {
                    distance = pDist;
                    resultIndex = i;
                }
            }

            if (resultIndex != -1)
            {
                outClosest = m_Pivots[resultIndex];
                return true;
            }
            else
            {
                outClosest = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// Clears the gizmo highlight whatever the result.
        /// </summary>
        public bool FindClosestPivot(Vector3 inPoint, out Vector3 outClosest)
        {
            int resultIndex = FindClosestPivotIndex(inPoint);
            zoneToHighlight = -1;

            if (resultIndex != -1)
            {
                outClosest = m_Pivots[resultIndex];
                return true;
            }
            else
            {
                outClosest = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// Marks the found pivot for the gizmo; a failed search leaves the previous mark.
        /// </summary>
        public bool FindClosestPivotWithHighlight(Vector3 inPoint, out Vector3 outClosest)
        {
            int resultIndex = FindClosestPivotIndex(inPoint);

            if (resultIndex != -1)
            {
                outClosest = m_Pivots[resultIndex];
                zoneToHighlight = resultIndex;
                return true;
            }
            else
            {
                outClosest = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// Returns -1 with no pivots; on equal distances the earlier index wins.
        /// </summary>
        public int FindClosestPivotIndex(Vector3 inPoint)
        {
            inPoint = m_Transform.InverseTransformPoint(inPoint);

            float distance = float.MaxValue;
            int resultIndex = -1;
            for (int i = 0; i < m_Pivots.Count; i++)
            {
                float pDist = (inPoint - m_Pivots[i]).sqrMagnitude;
                if (pDist < distance)
                {
                    distance = pDist;
                    resultIndex = i;
                }
            }

            return resultIndex;
        }

        /// <summary>
        /// The joint is stored on the owning Part, and listeners are told after it is added.
        /// </summary>
        public void AddJoint(BuildJoint inJoint)
        {
            part.buildJoints.Add(inJoint);
            if (onJointAdded != null)
                onJointAdded(inJoint);
        }

        public void RemoveJoint(BuildJoint inJoint)
        {
            part.buildJoints.Remove(inJoint);
            if (onJointRemoved != null)
                onJointRemoved(inJoint);
        }

        #endregion // Pivots

        #region Editor

        /// <summary>
        /// Editor-only upkeep. A newly assigned collider is forced to be a trigger, and the Part is
        /// found among parents including inactive ones. A snapID above the Part's snap zone count
        /// goes back to -1.
        /// </summary>
        void OnValidate()
        {
            BoxCollider col = GetComponent<BoxCollider>();
            if (col != m_Collider)
            {
                m_Collider = col;
                m_Collider.isTrigger = true;
            }

            if (m_Transform != transform)
            {
                m_Transform = transform;
            }

            Part part = BeauUtil.UnityHelper.GetComponentInParent<Part>(this, true);
            if (part != m_Part)
            {
                m_Part = part;
            }

            if (m_SnapID > m_Part.snapZones.Length)
            {
                m_SnapID = -1;
            }
        }

        #endregion // Editor
    }

    /// <summary>
    /// A value type held in lists, so callers write changed copies back. The two Bounds fields keep
    /// the last overlap, in preview space and in target space.
    /// </summary>
    [Serializable]
    public struct SnapHighlight
    {
        public SnapZoneBase targetZone;
        public PoolableRenderer targetHighlight;
        public Bounds targetBounds;

        public SnapZoneBase snapZone;
        public int refIdx;
        public PoolableRenderer snapHighlight;
        public Bounds snapBounds;

        public void SetHighlightsActive(bool inActive)
        {
            snapHighlight.gameObject.SetActive(inActive);
            targetHighlight.gameObject.SetActive(inActive);
        }
    }
    
    /// <summary>
    /// Keeps the local position and rotation copied at construction, with live references to parent
    /// and preview root. A moving parent is tracked, but the local pose is fixed and local scale is
    /// treated as one.
    /// </summary>
    public struct ZoneData
    {
        private Vector3 localPosition;
        private Quaternion localRotation;
        private Transform parent;
        private Transform previewRoot;
        private AlignmentData aligmentData;
        private bool hasCalculatedAlignmentData;
        public ZoneData(Transform transform, Transform parent, Transform previewRoot)
        {
            this.localPosition = transform.localPosition;
            this.localRotation = transform.localRotation;
            this.parent = parent;
            this.previewRoot = previewRoot;
            hasCalculatedAlignmentData = false;
            aligmentData = new AlignmentData();
        }

        /// <summary>
        /// Builds the map from the recorded local pose, through the parent to world, into
        /// preview-root space, along with the matching rotation.
        /// </summary>
        public AlignmentData GetAlignmentData()
        {
            if (!hasCalculatedAlignmentData)
            {
                aligmentData = new AlignmentData
                {
                    localToPreview = previewRoot.worldToLocalMatrix * parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, Vector3.one),
                    localToPreviewRotation = Quaternion.Inverse(previewRoot.rotation) * parent.rotation * localRotation,
                  };
            }
            return aligmentData;
        }

        /// <summary>
        /// Reverses TransformPoint: goes into parent space, removes the local offset, then undoes
        /// the local rotation.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 inVec)
        {
            var par = parent.InverseTransformPoint(inVec);
            return Quaternion.Inverse(localRotation) * (par - localPosition);
        }

        public Vector3 TransformPoint(Vector3 inVec)
        {
            var par = localRotation * inVec + localPosition;
            return parent.TransformPoint(par); 
        }

        public Vector3 InverseTransformDirection(Vector3 forward)
        {
            return Quaternion.Inverse(parent.rotation * localRotation) * forward;
        }

        /// <summary>
        /// Runs the grid test on inOffsetA taken through this recorded pose.
        /// </summary>
        public bool IsGridAligned(Vector3 inOffsetA, Transform b, Vector3 inOffsetB)
        {
            return SnapAlignment.IsAlignedToGrid(TransformPoint(inOffsetA), b, inOffsetB);
        }

        internal Vector2 InverseTransformVector(Vector3 inVec)
        {
            var v = parent.InverseTransformVector(inVec);
            return Quaternion.Inverse(localRotation) * v;
        }

        /// <summary>
        /// Applies the local rotation, then the parent's full transform, but no local scale.
        /// </summary>
        internal Vector3 TransformVector(Vector3 size)
        {
            var sz = localRotation * size;
            return parent.TransformVector(sz);
        }
    }
}
