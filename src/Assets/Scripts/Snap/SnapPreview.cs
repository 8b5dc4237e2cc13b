/*
 * Builds a ghost of a held robot from pooled copies: one zone preview per group of face zones
 * sharing a parent transform, one volume preview per snap volume, and one collider preview per
 * solid collider. Init fills these lists and leaves the object inactive. The copies report
 * overlaps through the Collider, RodCollider and SnapVolumeTargetPart callbacks, which keep
 * contact lists and set snapPreviewsNeedUpdate. isColliding reads those lists. GetJointConfigs
 * turns shown highlights against snapTarget into joint configs. Clear, run by Init and on return
 * to the pool, frees every copy.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// Ghost of a held robot, placed where it would snap onto another robot.
	/// Holds copies of the robot's snap zones (which find and highlight the zones they would join)
	/// and of its colliders (which tell if the robot would overlap the other one).
	/// </summary>
	public class SnapPreview : MonoBehaviour, IPooledObject<SnapPreview>
	{
		/// <summary>
		/// How a highlight is drawn.
		/// </summary>
		public enum HighlightStatus
		{
			None,
			Tracking,
			Valid
		}

		private struct ColliderContact
		{
			public Collider mine;
			public Collider other;
		}

		private struct RodContact
		{
			public Part part;
			public Collider other;
		}

		private struct PartPair
		{
			public Part mine;
			public Part target;
		}

		private SnapPreviewPool m_Pool;
		private Robot m_Robot;
		private Rigidbody m_SnapTarget;

		/// <summary>
		/// m_AllZonePreviews holds zone and volume previews in part order, so the highlight and
		/// lookup loops cover both kinds. The typed lists decide which pool method frees each copy.
		/// </summary>
		private readonly List<SnapZonePreview> m_ZonePreviews = new List<SnapZonePreview>();
		private readonly List<SnapVolumePreview> m_VolumePreviews = new List<SnapVolumePreview>();
		private readonly List<ISnapZonePreview> m_AllZonePreviews = new List<ISnapZonePreview>();
		private readonly List<ColliderPreview> m_ColliderPreviews = new List<ColliderPreview>();

		/// <summary>
		/// An entry is added per enter and one is removed per exit, so repeated enters need as many
		/// exits.
		/// </summary>
		private readonly List<ColliderContact> m_ColliderContacts = new List<ColliderContact>();
		private readonly List<RodContact> m_RodContacts = new List<RodContact>();
		private readonly List<PartPair> m_VolumeTargets = new List<PartPair>();

		/// <summary>
		/// These are shared by every preview and cleared around each use, so they hold nothing
		/// between calls.
		/// </summary>
		static private readonly List<SnapHighlight> s_TempHighlights = new List<SnapHighlight>();
		static private readonly List<SnapZoneBase> s_TempZones = new List<SnapZoneBase>();

		#region Properties

		/// <summary>
		/// Robot this preview copies.
		/// </summary>
		public Robot robot { get { return m_Robot; } }

		/// <summary>
		/// Body of the robot the preview snaps onto.
		/// </summary>
		public Rigidbody snapTarget
		{
			get { return m_SnapTarget; }
			set
			{
				// Contacts recorded against the old target are dropped and highlights are marked
				// for refresh. Setting the same body again keeps them.
				if (!ReferenceEquals(m_SnapTarget, value))
				{
					m_SnapTarget = value;
					m_ColliderContacts.Clear();
					m_RodContacts.Clear();
					m_VolumeTargets.Clear();
					snapPreviewsNeedUpdate = true;
				}
			}
		}

		/// <summary>
		/// If the highlights must be updated at the next late update.
		/// </summary>
		public bool snapPreviewsNeedUpdate { get; set; }

		/// <summary>
		/// If the preview overlaps the robot it snaps onto (it cannot snap there).
		/// </summary>
		public bool isColliding
		{
			get
			{
				if (m_ColliderContacts.Count > 0)
					return true;

				// A rod overlap is allowed only if the same pair of parts was also entered through
				// a snap volume, meaning the rod passes through that part's volume. A destroyed
				// collider, or one with no part, counts as a collision.
				for (int i = 0; i < m_RodContacts.Count; ++i)
				{
					Part other;
					if (!m_RodContacts[i].other || !Part.TryGetPartFromCollider(m_RodContacts[i].other, out other))
						return true;
					if (!IsVolumeTarget(m_RodContacts[i].part, other))
						return true;
				}

				return false;
			}
		}

		#endregion // Properties

		#region Setup

		/// <summary>
		/// Builds the copies of the robot's zones and colliders.
		/// </summary>
		public void Init(SnapPreviewPool inPool, Robot inRobot)
		{
			Clear();

			m_Pool = inPool;
			m_Robot = inRobot;

			Transform root = transform;
			Transform robotTransform = inRobot.cachedTransform;
			// The root is unparented and given the robot's world pose and lossy scale, so CopyPose
			// can express each copy's scale relative to it.
			root.SetParent(null, false);
			root.SetPositionAndRotation(robotTransform.position, robotTransform.rotation);
			root.localScale = robotTransform.lossyScale;

			IList<Part> parts = inRobot.parts;
			for (int i = 0; i < parts.Count; ++i)
			{
				Part part = parts[i];
				AddZones(part);
				AddColliders(part);
			}

			snapPreviewsNeedUpdate = true;
			// The preview starts hidden even though its copies are built.
			gameObject.SetActive(false);
		}

		private void AddZones(Part inPart)
		{
			SnapZoneBase[] zones = inPart.snapZones;

			// face zones, grouped by the transform they hang from
			for (int i = 0; i < zones.Length; ++i)
			{
				SnapZoneBase zone = zones[i];
				// ContainsZone skips zones already grouped by an earlier zone with the same
				// parent. For the same reason, the inner loop can start at i.
				if (!zone || zone is SnapVolume || ContainsZone(zone))
					continue;

				Transform zoneParent = zone.cachedTransform.parent;
				s_TempZones.Clear();
				for (int j = i; j < zones.Length; ++j)
				{
					if (zones[j] && !(zones[j] is SnapVolume) && zones[j].cachedTransform.parent == zoneParent)
						s_TempZones.Add(zones[j]);
				}
				AddZonePreview(zoneParent, s_TempZones);
			}
			s_TempZones.Clear();

			// volumes
			for (int i = 0; i < zones.Length; ++i)
			{
				SnapVolume volume = zones[i] as SnapVolume;
				if (!volume)
					continue;

				SnapVolumePreview preview = m_Pool.AllocVolume(transform);
				CopyPose(volume.cachedTransform, preview.transform);
				preview.Init(m_Pool, this, volume, volume.gameObject.layer, inPart);
				m_VolumePreviews.Add(preview);
				m_AllZonePreviews.Add(preview);
			}
		}

		private void AddZonePreview(Transform inZoneParent, List<SnapZoneBase> inZones)
		{
			SnapZonePreview preview = m_Pool.AllocZone(transform);
			CopyPose(inZoneParent, preview.transform);

			// one trigger around every face, deep enough to reach the faces it would touch
			Bounds bounds = new Bounds();
			for (int i = 0; i < inZones.Count; ++i)
			{
				Transform zoneTransform = inZones[i].cachedTransform;
				BoxCollider box = inZones[i].boxCollider;
				Vector3 half = box.size * 0.5f;
				for (int c = 0; c < 8; ++c)
				{
					// Bits 0, 1 and 2 of c choose the sign on x, y and z, so c from 0 to 7 visits
					// every corner. For example, c = 5 (binary 101) gives (+x, -y, +z).
					Vector3 corner = box.center + new Vector3((c & 1) != 0 ? half.x : -half.x, (c & 2) != 0 ? half.y : -half.y, (c & 4) != 0 ? half.z : -half.z);
					// Corners go from zone space to the parent's local space, matching the preview
					// transform that copies the parent's pose.
					Vector3 local = inZoneParent.InverseTransformPoint(zoneTransform.TransformPoint(corner));
					if (i == 0 && c == 0)
						bounds = new Bounds(local, Vector3.zero);
					else
						bounds.Encapsulate(local);
				}
			}

			BoxCollider trigger = preview.boxCollider;
			trigger.isTrigger = true;
			trigger.center = bounds.center;
			// The padding is 0.1 per axis, or 0.05 on each side, in the parent's local units.
			trigger.size = bounds.size + new Vector3(0.1f, 0.1f, 0.1f);

			preview.Init(m_Pool, this, inZones);
			m_ZonePreviews.Add(preview);
			m_AllZonePreviews.Add(preview);
		}

		private void AddColliders(Part inPart)
		{
			Collider[] colliders = inPart.colliders;
			for (int i = 0; i < colliders.Length; ++i)
			{
				Collider col = colliders[i];
				// Triggers are skipped: only solid shapes take part in the overlap test. A null
				// copy returned by the pool is not kept.
				if (!col || col.isTrigger)
					continue;

				ColliderPreview preview = m_Pool.AllocCollider(this, col, transform, inPart);
				if (preview != null)
					m_ColliderPreviews.Add(preview);
			}
		}

		/// <summary>
		/// Searches previews from every part built so far, not only the current one.
		/// </summary>
		private bool ContainsZone(SnapZoneBase inZone)
		{
			for (int i = 0; i < m_ZonePreviews.Count; ++i)
			{
				if (m_ZonePreviews[i].GetReferenceTransform(inZone.boxCollider) != null)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Places the copy where the original is, relative to the robot.
		/// </summary>
		private void CopyPose(Transform inOriginal, Transform inCopy)
		{
			inCopy.SetPositionAndRotation(inOriginal.position, inOriginal.rotation);
			Vector3 originalScale = inOriginal.lossyScale;
			Vector3 rootScale = transform.lossyScale;
			// The position and rotation are set in world space. Dividing by the root's lossy scale
			// keeps the copy's world scale under the root: an original of 2 under a root of 4 gets
			// 0.5. A zero root axis keeps the original value rather than dividing by zero.
			inCopy.localScale = new Vector3(
				rootScale.x != 0 ? originalScale.x / rootScale.x : originalScale.x,
				rootScale.y != 0 ? originalScale.y / rootScale.y : originalScale.y,
				rootScale.z != 0 ? originalScale.z / rootScale.z : originalScale.z);
		}

		/// <summary>
		/// Frees every copy.
		/// </summary>
		private void Clear()
		{
			// Highlights are freed before their previews go back to the pool.
			for (int i = 0; i < m_AllZonePreviews.Count; ++i)
				m_AllZonePreviews[i].FreeHighlights();

			// Without a pool (never initialised, or after OnDestroy) the copies are not returned,
			// only forgotten.
			if (m_Pool != null)
			{
				for (int i = 0; i < m_ZonePreviews.Count; ++i)
				{
					if (m_ZonePreviews[i])
						m_Pool.FreeZone(m_ZonePreviews[i]);
				}
				for (int i = 0; i < m_VolumePreviews.Count; ++i)
				{
					if (m_VolumePreviews[i])
						m_Pool.FreeVolume(m_VolumePreviews[i]);
				}
				for (int i = 0; i < m_ColliderPreviews.Count; ++i)
				{
					if (m_ColliderPreviews[i])
						m_Pool.FreeCollider(m_ColliderPreviews[i]);
				}
			}

			m_ZonePreviews.Clear();
			m_VolumePreviews.Clear();
			m_AllZonePreviews.Clear();
			m_ColliderPreviews.Clear();
			m_ColliderContacts.Clear();
			m_RodContacts.Clear();
			m_VolumeTargets.Clear();
			m_SnapTarget = null;
			m_Robot = null;
			snapPreviewsNeedUpdate = false;
		}

		#endregion // Setup

		#region Snapping

		/// <summary>
		/// Where the copy of the given zone collider is in the preview.
		/// </summary>
		public ZoneData? GetTransformForSnap(Collider inSnapCollider)
		{
			// Returns the first preview that knows the collider, or null if none does.
			for (int i = 0; i < m_AllZonePreviews.Count; ++i)
			{
				ZoneData? data = m_AllZonePreviews[i].GetReferenceTransform(inSnapCollider);
				if (data != null)
					return data;
			}
			return null;
		}

		/// <summary>
		/// Updates the highlights of every zone copy.
		/// </summary>
		public void UpdateSnapPreviews()
		{
			// The flag is cleared before updating, so an overlap event raised during the update
			// sets it again.
			snapPreviewsNeedUpdate = false;
			for (int i = 0; i < m_AllZonePreviews.Count; ++i)
				m_AllZonePreviews[i].UpdateHighlights();
		}

		/// <summary>
		/// The joints the shown highlights would make: one per pair of zones that meet.
		/// </summary>
		public void GetJointConfigs(List<BuildJoint.Config> outConfigs)
		{
			// outConfigs is appended to, not cleared. Pairs already in it, including ones the
			// caller added, are skipped.
			s_TempHighlights.Clear();
			for (int i = 0; i < m_AllZonePreviews.Count; ++i)
				m_AllZonePreviews[i].GetHighlights(s_TempHighlights);

			for (int i = 0; i < s_TempHighlights.Count; ++i)
			{
				SnapHighlight highlight = s_TempHighlights[i];
				if (!highlight.snapZone || !highlight.targetZone)
					continue;
				// Only highlights whose snap object is shown, and whose target zone sits on
				// snapTarget's body, become joints.
				if (!highlight.snapHighlight || !highlight.snapHighlight.gameObject.activeSelf)
					continue;
				if (!ReferenceEquals(highlight.targetZone.boxCollider.attachedRigidbody, m_SnapTarget))
					continue;
				if (ContainsConfig(outConfigs, highlight.snapZone, highlight.targetZone))
					continue;

				JointType type;
				JointRelationship relationship;
				GetJointKind(highlight.snapZone, highlight.targetZone, out type, out relationship);
				outConfigs.Add(new BuildJoint.Config(highlight.snapZone, highlight.snapBounds, highlight.targetZone, highlight.targetBounds, type, relationship));
			}
			s_TempHighlights.Clear();
		}

		static private bool ContainsConfig(List<BuildJoint.Config> inConfigs, SnapZoneBase inA, SnapZoneBase inB)
		{
			for (int i = 0; i < inConfigs.Count; ++i)
			{
				// The order of the pair matters: (A, B) and (B, A) count as different configs.
				if (inConfigs[i].snapA == inA && inConfigs[i].snapB == inB)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The type and relationship of a new joint between two zones.
		/// Rods take them from the volume that holds them; a face on a motor's axis is driven by the motor;
		/// other faces of a motor can be welded or turn freely; any other faces may take any type but a motor.
		/// </summary>
		static private void GetJointKind(SnapZoneBase inA, SnapZoneBase inB, out JointType outType, out JointRelationship outRelationship)
		{
			SnapVolume volA = inA as SnapVolume;
			SnapVolume volB = inB as SnapVolume;
			if (volA || volB)
			{
				SnapVolume holder;
				if (volA && volB)
					holder = (volA.part && volA.part.partType == PartType.Rod) ? volB : volA;
				else
					holder = volA ? volA : volB;
				outType = holder.overrideJointType;
				outRelationship = holder.overrideJointRelationship;
				return;
			}

			SnapZoneBase motorZone = null;
			if (inA.part && inA.part.partType == PartType.Motor)
				motorZone = inA;
			else if (inB.part && inB.part.partType == PartType.Motor)
				motorZone = inB;

			if (motorZone != null)
			{
				// The motor's axis is its part's right vector. A zone facing nearly along it,
				// either way (hence Abs), is driven by the motor.
				Vector3 axis = motorZone.part.cachedTransform.right;
				if (Mathf.Abs(Vector3.Dot(motorZone.cachedTransform.forward, axis)) > SnapAlignment.PreviewDotThres)
				{
					outType = JointType.Motor;
					outRelationship = JointRelationship.Perpendicular;
				}
				else
				{
					outType = JointType.Weld;
					outRelationship = JointRelationship.Free;
				}
				return;
			}

			outType = JointType.Weld;
			outRelationship = JointRelationship.Side;
		}

		#endregion // Snapping

		#region Collisions

		/// <summary>
		/// A collider copy started to overlap a collider.
		/// </summary>
		public void OnColliderEnter(Collider inMine, Collider inOther)
		{
			// Overlaps with the held robot's body or this preview's own copies are never recorded.
			if (IsOwnCollider(inOther))
				return;
			m_ColliderContacts.Add(new ColliderContact() { mine = inMine, other = inOther });
			snapPreviewsNeedUpdate = true;
		}

		/// <summary>
		/// A collider copy stopped overlapping a collider.
		/// </summary>
		public void OnColliderExit(Collider inMine, Collider inOther)
		{
			// Removes only the last matching entry, pairing one exit with one enter.
			for (int i = m_ColliderContacts.Count - 1; i >= 0; --i)
			{
				if (m_ColliderContacts[i].mine == inMine && m_ColliderContacts[i].other == inOther)
				{
					m_ColliderContacts.RemoveAt(i);
					snapPreviewsNeedUpdate = true;
					return;
				}
			}
		}

		/// <summary>
		/// A rod copy started to overlap a part (or a part copy a rod).
		/// </summary>
		public void OnRodColliderEnter(Part inPart, Collider inOther)
		{
			if (IsOwnCollider(inOther))
				return;
			m_RodContacts.Add(new RodContact() { part = inPart, other = inOther });
			snapPreviewsNeedUpdate = true;
		}

		/// <summary>
		/// A rod copy stopped overlapping a part.
		/// </summary>
		public void OnRodColliderExit(Part inPart, Collider inOther)
		{
			for (int i = m_RodContacts.Count - 1; i >= 0; --i)
			{
				if (m_RodContacts[i].part == inPart && m_RodContacts[i].other == inOther)
				{
					m_RodContacts.RemoveAt(i);
					snapPreviewsNeedUpdate = true;
					return;
				}
			}
		}

		/// <summary>
		/// A volume copy of the part reached a volume of the target part: a rod passing through it is expected.
		/// </summary>
		public void OnSnapVolumeTargetPartEnter(Part inPart, Part inTarget)
		{
			// Unlike the overlap callbacks, this one has no own-collider filter.
			m_VolumeTargets.Add(new PartPair() { mine = inPart, target = inTarget });
			snapPreviewsNeedUpdate = true;
		}

		/// <summary>
		/// A volume copy of the part left a volume of the target part.
		/// </summary>
		public void OnSnapVolumeTargetPartExit(Part inPart, Part inTarget)
		{
			for (int i = m_VolumeTargets.Count - 1; i >= 0; --i)
			{
				if (m_VolumeTargets[i].mine == inPart && m_VolumeTargets[i].target == inTarget)
				{
					m_VolumeTargets.RemoveAt(i);
					snapPreviewsNeedUpdate = true;
					return;
				}
			}
		}

		private bool IsVolumeTarget(Part inMine, Part inTarget)
		{
			for (int i = 0; i < m_VolumeTargets.Count; ++i)
			{
				if (m_VolumeTargets[i].mine == inMine && m_VolumeTargets[i].target == inTarget)
					return true;
			}
			return false;
		}

		private bool IsOwnCollider(Collider inCollider)
		{
			// A null or destroyed collider is treated as its own, so it is never recorded.
			if (!inCollider)
				return true;
			// ReferenceEquals guards an unassigned robot before Unity's destroyed-object test
			// reads its body.
			if (!ReferenceEquals(m_Robot, null) && m_Robot && ReferenceEquals(inCollider.attachedRigidbody, m_Robot.rigidbody))
				return true;
			return inCollider.transform.IsChildOf(transform);
		}

		#endregion // Collisions

		#region IPooledObject<SnapPreview>

		void IPooledObject<SnapPreview>.OnConstruct(IPool<SnapPreview> inPool)
		{
		}

		void IPooledObject<SnapPreview>.OnDestruct()
		{
		}

		void IPooledObject<SnapPreview>.OnAlloc()
		{
		}

		void IPooledObject<SnapPreview>.OnFree()
		{
			// Returning the preview to the pool frees all its copies and contacts.
			Clear();
		}

		#endregion // IPooledObject<SnapPreview>

		private void OnDestroy()
		{
			// With the pool dropped, a later Clear forgets the copies without freeing them.
			m_Pool = null;
		}
	}
}
