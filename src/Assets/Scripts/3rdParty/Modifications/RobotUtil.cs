/*
 * Static helpers for robots made of parts. They cover tolerance comparisons and bounds of
 * colliders or part boxes, in world space or a given transform's local space. They also validate,
 * cost and weigh robot data against the inventory parts database, and clamp inertia ratios. The
 * clone helper serializes a part selection into RobotData, mapping every part reference to its
 * index in the selection. Further helpers spawn preview parts and resolve what a hand holds.
 * Several methods read singletons, so those managers must exist when they are called.
 */
using BeauUtil;
using UnityEngine;
using System.Collections.Generic;
using BeauPools;

namespace Lorbetor {
    static public class RobotUtil {
        static public bool CheckPositions(Vector3 a, Vector3 b, float threshold) {
            return Approximately(a.x, b.x, threshold) && Approximately(a.y, b.y, threshold) && Approximately(a.z, b.z, threshold);
        }

        /// <summary>
        /// Compares raw components, so q and -q, which describe the same rotation, do not match
        /// here.
        /// </summary>
        static public bool CheckRotations(Quaternion a, Quaternion b, float threshold) {
            return Approximately(a.x, b.x, threshold) && Approximately(a.y, b.y, threshold) && Approximately(a.z, b.z, threshold) && Approximately(a.w, b.w, threshold);
        }

        /// <summary>
        /// A positive threshold is an absolute tolerance, so (1.0, 1.05, 0.1) matches. Zero or less
        /// falls back to Unity's Mathf.Approximately.
        /// </summary>
        static public bool Approximately(float a, float b, float threshold = 0) {
            return threshold > 0 ? Mathf.Abs(a - b) <= threshold : Mathf.Approximately(a, b);
        }

        static public Bounds CalculateWorldColliderBounds(IList<Part> inParts) {
            return CalculateColliderBounds(inParts, null);
        }

        /// <summary>
        /// A null transform means world space, through the identity matrix. With no non-null
        /// collider at all, the result is default bounds.
        /// </summary>
        static public Bounds CalculateColliderBounds(IList<Part> inParts, Transform inTransform) {
            if (inParts.Count == 0 || !FindFirstColliderIndexes(inParts, out var partIndex, out var colliderIndex)) {
                return default(Bounds);
            }

            Matrix4x4 fromWorld = inTransform != null ? inTransform.worldToLocalMatrix : Matrix4x4.identity;

            // Seeding from the first real collider, rather than from default bounds, keeps the
            // origin out of the result.
            Bounds outputBounds = CalcColliderBounds(inParts[partIndex].colliders[colliderIndex], fromWorld);
            // Skips the collider already used as the seed; the reset after the first part makes
            // every later part start from index 0.
            colliderIndex++;

            for (int p = partIndex; p < inParts.Count; p++) {
                Collider[] c = inParts[p].colliders;
                for (int i = colliderIndex; i < c.Length; i++) {
                    if (c[i] != null) {
                        outputBounds.Encapsulate(CalcColliderBounds(c[i], fromWorld));
                    }
                }
                colliderIndex = 0;
            }

            return outputBounds;
        }

        /// <summary>
        /// Both indexes stay -1 when no part has a non-null collider.
        /// </summary>
        static private bool FindFirstColliderIndexes(IList<Part> inParts, out int outPartIndex, out int outColliderIndex) {
            outPartIndex = outColliderIndex = -1;
            for (int p = 0; p < inParts.Count; p++) {
                Collider[] c = inParts[p].colliders;
                for (int i = 0; i < c.Length; i++) {
                    if (c[i] != null) {
                        outPartIndex = p;
                        outColliderIndex = i;
                        return true;
                    }
                }
            }

            return false;
        }

        static private Bounds CalcColliderBounds(Collider inCollider, Matrix4x4 inFromWorld) {
            // Maps the collider's local space straight into the target space, either world or the
            // given transform's local space.
            Matrix4x4 mtx = inFromWorld * inCollider.transform.localToWorldMatrix;
            switch (inCollider) {
                case BoxCollider box: {
                        Bounds b = new Bounds(box.center, box.size);
                        TransformBoundsExt.TransformBounds(in mtx, ref b);
                        return b;
                    }

                case SphereCollider sph: {
                        Vector3 center = mtx.MultiplyPoint3x4(sph.center);
                        // Scale is read from the matrix's first column only, and the result is a
                        // diameter. A radius of 0.5 under scale 2 gives a cube of size 2.
                        float radius = sph.radius * mtx.GetColumn(0).magnitude * 2f;
                        return new Bounds(center, new Vector3(radius, radius, radius));
                    }

                case CapsuleCollider cap: {
                        Vector3 min = cap.center;
                        Vector3 max = cap.center;
                        // h is the distance from the center to each hemisphere center, which is
                        // half the height minus the radius. It is clamped at 0 when the height is
                        // under twice the radius: height 2 and radius 0.5 give h = 0.5. direction
                        // 0, 1 and 2 are the local x, y and z axes.
                        float h = Mathf.Max(cap.height * 0.5f - cap.radius, 0f);
                        int dir = cap.direction;
                        switch (dir) {
                            case 0:
                                min.x -= h;
                                max.x += h;
                                break;
                            case 1:
                                min.y -= h;
                                max.y += h;
                                break;
                            case 2:
                                min.z -= h;
                                max.z += h;
                                break;
                        }

                        // The two segment ends are transformed first; the box around them is then
                        // padded by the scaled radius on every side.
                        min = mtx.MultiplyPoint3x4(min);
                        max = mtx.MultiplyPoint3x4(max);
                        float r = cap.radius * mtx.GetColumn(0).magnitude;
                        Vector3 mincap = new Vector3(
                            Mathf.Min(min.x, max.x) - r,
                            Mathf.Min(min.y, max.y) - r,
                            Mathf.Min(min.z, max.z) - r
                        );
                        Vector3 maxcap = new Vector3(
                            Mathf.Max(min.x, max.x) + r,
                            Mathf.Max(min.y, max.y) + r,
                            Mathf.Max(min.z, max.z) + r
                        );
                        Vector3 size = maxcap - mincap;
                        return new Bounds((mincap + maxcap) * 0.5f, size);
                    }

                case MeshCollider mesh: {
                        // Every vertex is transformed, so this is exact but costs time in
                        // proportion to the vertex count. The pooled list goes back to its pool
                        // when the using block exits, including on the early return.
                        using (var verts = PooledList<Vector3>.Create()) {
                            mesh.sharedMesh.GetVertices(verts);
                            if (verts.Count == 0) {
                                return default(Bounds);
                            }

                            Bounds b = new Bounds(mtx.MultiplyPoint3x4(verts[0]), Vector3.zero);
                            for (int i = 1, c = verts.Count; i < c; i++) {
                                b.Encapsulate(mtx.MultiplyPoint3x4(verts[i]));
                            }
                            return b;
                        }
                    }

                // Other collider types return default bounds at the origin, which the caller's
                // Encapsulate then takes in.
                default:
                    return default(Bounds);
            }
        }

        /// <summary>
        /// Each part's bounds are local to that part, so each is carried to world space through its
        /// cachedTransform before merging. The first part seeds the result.
        /// </summary>
        static public Bounds CalculateWorldBounds(IList<Part> inParts) {
            if (inParts.Count == 0) {
                return default(Bounds);
            }

            Bounds output = inParts[0].bounds;
            output = TransformBoundsExt.TransformBounds(inParts[0].cachedTransform, output);
            for (int i = 1; i < inParts.Count; i++) {
                Bounds b = inParts[i].bounds;
                b = TransformBoundsExt.TransformBounds(inParts[i].cachedTransform, b);
                output.Encapsulate(b);
            }

            return output;
        }

        /// <summary>
        /// TransformBoundsFrom takes each part's local bounds through the part's transform and then
        /// into inTransform's local space, using the world-to-local matrix computed once here.
        /// </summary>
        static public Bounds CalculateBounds(IList<Part> inParts, Transform inTransform) {
            if (inTransform == null) {
                return CalculateWorldBounds(inParts);
            }

            if (inParts.Count == 0) {
                return default(Bounds);
            }

            Matrix4x4 worldToTransform = inTransform.worldToLocalMatrix;
            Bounds b = inParts[0].bounds;
            TransformBoundsExt.TransformBoundsFrom(in worldToTransform, ref b, inParts[0].cachedTransform);
            Bounds output = b;
            for (int i = 1; i < inParts.Count; i++) {
                b = inParts[i].bounds;
                TransformBoundsExt.TransformBoundsFrom(in worldToTransform, ref b, inParts[i].cachedTransform);
                output.Encapsulate(b);
            }

            return output;
        }

        /// <summary>
        /// Stops and logs at the first part whose hashId is not in the parts database.
        /// </summary>
        static public bool ValidateLorbetorData(RobotData inData) {
            PartsDatabase partsDatabase = Singleton<InventoryManager>.I.partsDatabase;
            for (int i = 0; i < inData.parts.Count; i++) {
                if (!partsDatabase.HasAsset(inData.parts[i].hashId)) {
                    Debug.Log("No part prefab found with id: " + inData.parts[i].hashId);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts as controlled if any part has at least one signal, whether it holds them directly
        /// as IControllableData or through a PartData controllable.
        /// </summary>
        static public bool IsControlled(RobotData inData) {
            for (int i = 0; i < inData.parts.Count; i++) {
                if (inData.parts[i] is IControllableData && ((IControllableData) inData.parts[i]).signals.Count > 0) {
                    return true;
                }
                else if (inData.parts[i] is PartData) {
                    PartData partData = (PartData) inData.parts[i];
                    if (partData.controllable != null && partData.controllable.signals.Count > 0) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Parts with unknown hashIds add nothing. For resizable parts, the catalog cost covers the
        /// sizeAfterPlacement volume and is spread per cell. With a minimum of 1×1×2 and cost 10, a
        /// cell costs 5, so a part sized 2×2×2 adds 8 × 5 = 40.
        /// </summary>
        static public float CalculateCost(RobotData inData) {
            float output = 0;
            PartsDatabase db = Singleton<InventoryManager>.I.partsDatabase;
            for (int i = 0; i < inData.parts.Count; i++) {
                PartMetadata metadata = db.FindAsset(inData.parts[i].hashId);
                if (metadata != null) {
                    if (metadata.prefab.resizer != null) {
                        Vector3Int minSize = metadata.prefab.resizer.sizeAfterPlacement;
                        float unitCost = metadata.cost / (minSize.x * minSize.y * minSize.z);
                        Vector3Int size = inData.parts[i].resizerSize;
                        output += (size.x * size.y * size.z) * unitCost;
                    } else {
                        output += metadata.cost;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Resizable parts add metadata.mass for each cell of their current size, with no division
        /// by the minimum size: mass 0.5 at 2×1×3 adds 3.
        /// </summary>
        public static float CalculateMass(RobotData inData) {
            float outMass = 0;
            PartsDatabase db = Singleton<InventoryManager>.I.partsDatabase;
            for (int i = 0; i < inData.parts.Count; i++) {
                PartMetadata metadata = db.FindAsset(inData.parts[i].hashId);
                if (metadata != null) {
                    if (metadata.prefab.resizer != null) {
                        Vector3Int size = inData.parts[i].resizerSize;
                        outMass += (size.x * size.y * size.z) * metadata.mass;
                    } else {
                        outMass += metadata.mass;
                    }
                }
            }

            return outMass;
        }

        /// <summary>
        /// Raises each axis to at least 20% of the largest one, so (10, 1, 5) becomes (10, 2, 5).
        /// </summary>
        static public Vector3 ClampInertiaTensorRatios(Vector3 it) {
            float maxValue = Mathf.Max(Mathf.Max(it.x, it.y), it.z);
            if (it.x / maxValue < 0.2f) {
                it.x = 0.2f * maxValue;
            }

            if (it.y / maxValue < 0.2f) {
                it.y = 0.2f * maxValue;
            }

            if (it.z / maxValue < 0.2f) {
                it.z = 0.2f * maxValue;
            }

            return it;
        }

        /// <summary>
        /// Every part, group member, joint end and link target is stored as its index in inParts,
        /// and anything outside the selection is dropped. The shared PartSelection.tempGroups list
        /// is cleared and reused as scratch, so its contents change. inParts must not be empty,
        /// because the place part is read from the first part's robot.
        /// </summary>
        static public RobotData GetCloneData(IList<Part> inParts, ICollection<BuildJoint> inJoints) {
            RobotData outData = new RobotData();
            List<PartGroup> groups = PartSelection.tempGroups;
            groups.Clear();

            outData.parts.Clear();
            for (int i = 0, c = inParts.Count; i < c; i++) {
                outData.parts.Add(inParts[i].GetData());
                if (inParts[i].group != null && !groups.Contains(inParts[i].group)) {
                    groups.Add(inParts[i].group);
                }
            }

            outData.groups.Clear();
            for (int g = 0, c = groups.Count; g < c; g++) {
                var partList = groups[g].parts;
                PartGroupData partGroup = new PartGroupData();
                for (int p = 0, d = partList.Count; p < d; p++) {
                    // Groups keep only those members that are in the selection.
                    int index = inParts.IndexOf(partList[p]);
                    if (index != -1) {
                        partGroup.parts.Add(index);
                    }
                }

                outData.groups.Add(partGroup);
            }

            outData.joints.Clear();
            foreach (var joint in inJoints) {
                int partA = inParts.IndexOf(joint.partA);
                int partB = inParts.IndexOf(joint.partB);
                // Joints are kept only when both ends are selected.
                if (partA != -1 && partB != -1) {
                    JointData jointData = joint.GetData();
                    jointData.partA = partA;
                    jointData.partB = partB;
                    outData.joints.Add(jointData);
                }
            }

            outData.partLinks.partMap.Clear();
            for (int i = 0; i < inParts.Count; i++) {
                // Links become part index → source id → target index. Targets outside the
                // selection are dropped silently; runtime ids the robot cannot find log a warning.
                if (inParts[i].robot.TryGetPartLink(inParts[i].runtimeId, out var linkData)) {
                    outData.partLinks.partMap[i] = new Dictionary<uint, int>();
                    foreach (var pair in linkData) {
                        uint source = pair.Key;
                        uint target = pair.Value;
                        if (inParts[i].robot.partMap.TryGetValue(target, out var linkedPart)) {
                            int index = inParts.IndexOf(linkedPart);
                            if (index != -1) {
                                outData.partLinks.partMap[i][source] = index;
                            }
                        } else {
                            Debug.LogWarningFormat("[RobotUtil] On clone, part link ({0}) was broken or external", target);
                        }
                    }
                }
            }

            // If the robot's place part is not in the selection, the snap zone is marked -1 and no
            // pivot is stored.
            outData.placePart = inParts.IndexOf(inParts[0].robot.placePart);
            if (outData.placePart == -1) {
                outData.placeSnapZone = -1;
                return outData;
            }

            SnapZone zone = inParts[0].robot.placePart.placeSnapZone;
            if (zone != null && zone.placeIndex != -1) {
                outData.placeSnapZone = inParts[0].robot.placePart.placeSnapZone.snapID;
                outData.placePivot = inParts[0].robot.placePart.placeSnapZone.pivots[zone.placeIndex];
            }

            return outData;
        }

        /// <summary>
        /// Positions, rotates and uniformly scales the parent first, so parts spawned under it
        /// inherit that transform. Parts that fail to spawn are skipped, so outParts indices can
        /// differ from inData.parts indices.
        /// </summary>
        static public void SpawnPreviewParts(RobotData inData, Transform inParent, Vector3 pos, Quaternion rot, float scale, List<Part> outParts) {
            inParent.localPosition = pos;
            inParent.localRotation = rot;
            inParent.localScale = new Vector3(scale, scale, scale);

            outParts.Clear();
            Part p;
            for (int i = 0; i < inData.parts.Count; i++) {
                p = SpawnPart(inData.parts[i], 0, inParent);
                if (p != null) {
                    outParts.Add(p);
                }
            }
        }

        /// <summary>
        /// The data is applied before mass is distributed, so DistributeMass works on the
        /// configured part. A failed spawn returns null.
        /// </summary>
        static public Part SpawnPart(IPartData inData, uint inRuntimeId, Transform inParent) {
            var prefab = Singleton<RobotManager>.I.SpawnPart(inData.hashId, inRuntimeId, inParent);
            if (prefab != null) {
                prefab.SetData(inData);

                prefab.DistributeMass(1.0f);
            }

            return prefab;
        }

        /// <summary>
        /// Tries a Robot component on the held object first, then the robot of a RoBit component.
        /// When a robot is found, the part comes from that robot for this hand. Otherwise the part
        /// is a Part component on the held object itself. With nothing held, both outputs are null.
        /// </summary>
        static public void GetHeldRobotAndPart(Hand inHand, out Robot outRobot, out Part outPart) {
            var go = inHand.currentAttachedObject;
            if (go) {
                outRobot = go.GetComponent<Robot>();
                if (!outRobot) {
                    var robit = go.GetComponent<RoBit>();
                    if (robit) {
                        outRobot = robit.robot;
                    }
                }

                if (outRobot) {
                    outPart = outRobot.GetHeldPart(inHand);
                }
                else {
                    outRobot = null;
                    outPart = go.GetComponent<Part>();
                }
            }
            else {
                outRobot = null;
                outPart = null;
            }
        }
    }
}
