/*
 * Holds the contact data for two robots whose snap zones touch. A SnapCase keeps the two
 * rigidbodies and robots plus a list of SnapPairs, one per touching zone pair. UpdateClosestPair
 * finds the aligned pair with the smallest pivot distance and stores its pivots, which SnapArbiter
 * then uses to position the preview. Each SnapPair fetches its alignment delegates from
 * SnapAlignment on first use and caches them inside the struct; the cache only lasts because the
 * pairs are accessed by reference.
 */
using System;
using BeauData;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// The resulting transform from a pivot lookup.
	/// </summary>
	[Serializable]
	public struct SnapPivot
	{
		public Collider collider;
		/// <summary>
		/// Filled by CompareClosestDistanceSq with the closest pivot found on this zone; zero until
		/// then.
		/// </summary>
		public Vector3 pivot;
		public SnapZoneBase zone;

		public SnapPivot(Collider inColl, SnapZoneBase inZone)
		{
			collider = inColl;
			pivot = Vector3.zero;
			zone = inZone;
		}
	}

	/// <summary>
	/// Collection of snap pair data.
	/// </summary>
	[Serializable]
	public struct SnapPair
	{
		public SnapPivot a;
		public SnapPivot b;

		/// <summary>
		/// Looked up from SnapAlignment by zone pair on first use. Because SnapPair is a struct,
		/// the cache persists only when the pair is used through a reference into the array.
		/// </summary>
		private SnapAlignment.AlignDelegate m_AlignDelegate;
		private SnapAlignment.IsAlignedDelegate m_IsAlignedDelegate;

		public bool IsAligned
		{
			get
			{
				SnapZoneBase zoneA = a.zone;
				SnapZoneBase zoneB = b.zone;

				if (m_IsAlignedDelegate == null)
				{
					SnapAlignment.GetDelegates(a.zone, b.zone, out m_IsAlignedDelegate, out m_AlignDelegate);
				}

				// A pair with no alignment delegate is never aligned, so it can never become the
				// closest pair.
				return m_IsAlignedDelegate != null && m_IsAlignedDelegate(zoneA, zoneB);
			}
		}

		public void Align(Transform originalTransform, Transform snapTransform, ZoneData snap, Vector3 snapPivot, Transform anchorTransform, Transform anchor, Vector3 anchorPivot, bool parent)
		{
			if (m_AlignDelegate == null)
			{
				SnapAlignment.GetDelegates(a.zone, b.zone, out m_IsAlignedDelegate, out m_AlignDelegate);
			}

			if (m_AlignDelegate != null)
			{
				// Does nothing when SnapAlignment returns no delegate for these zones.
				m_AlignDelegate(originalTransform, snapTransform, snap.GetAlignmentData(), snapPivot, anchorTransform, anchor, anchorPivot, parent);
			}
		}

		public SnapPair(Collider inA, SnapZoneBase inZoneA, Collider inB, SnapZoneBase inZoneB)
		{
			a = new SnapPivot(inA, inZoneA);
			b = new SnapPivot(inB, inZoneB);

			m_IsAlignedDelegate = null;
			m_AlignDelegate = null;
		}

		/// <summary>
		/// Manually set the Snap Zone A.
		/// </summary>
		public void SetSnapZoneA(SnapZoneBase inZone)
		{
			a.zone = inZone;
		}

		/// <summary>
		/// Manually set the Snap Zone B.
		/// </summary>
		public void SetSnapZoneB(SnapZoneBase inZone)
		{
			b.zone = inZone;
		}
	}

	/// <summary>
	/// The two robots that are attempting to snap.
	/// </summary>
	public class SnapCase
	{
		public Rigidbody rbA;
		public Rigidbody rbB;
		public Robot a;
		public Robot b;

		public bool ignore;
		public bool isSnapping;

		/// <summary>
		/// Index of the closest aligned pair, or -1 when there is none; in that case closestDistSq
		/// stays at float.MaxValue.
		/// </summary>
		public int closestIndex { get; private set; }
		public float closestDistSq { get; private set; }
		/// <summary>
		/// Float mirror of pairs.Count, kept in step only by AddPair and RemovePairAt.
		/// </summary>
		public float pairCount { get; private set; }

		public MutableArray<SnapPair> pairs;

		public SnapCase(Rigidbody inRBA, Robot inA, Rigidbody inRBB, Robot inB, bool inIgnore)
		{
			rbA = inRBA;
			a = inA;
			rbB = inRBB;
			b = inB;
			ignore = inIgnore;

			closestDistSq = float.MaxValue;
			closestIndex = -1;

			pairs = new MutableArray<SnapPair>(8);
		}

		/// <summary>
		/// Updates the closest distance and pair index.
		/// Can be used every update to get the current closest pair.
		/// </summary>
		public void UpdateClosestPair()
		{
			closestDistSq = float.MaxValue;
			closestIndex = -1;

			for (int i = 0, count = pairs.Count; i < count; i++)
			{
				// pairs[i] is passed by reference so the chosen pivots and cached delegates are
				// written back into the array.
				CompareClosestDistanceSq(ref pairs[i], i);
			}
		}

		/// <summary>
		/// Compares the distance between the two pair transforms and sets the
		/// closest distance if the distance is shorter.
		/// </summary>
		private void CompareClosestDistanceSq(ref SnapPair inPair, int inIndex)
		{
			// Only aligned pairs compete, and strict less-than keeps the earlier index on a tie.
			if (inPair.IsAligned)
			{
				Vector3 pivotA, pivotB;
				float distSq = inPair.a.zone.FindClosestPivots(out pivotA, inPair.b.zone, out pivotB);

				if (distSq < closestDistSq)
				{
					inPair.a.pivot = pivotA;
					inPair.b.pivot = pivotB;

					closestDistSq = distSq;
					closestIndex = inIndex;
				}
			}
		}

		/// <summary>
		/// Whether this case has the two given rigidbodies, in either order.
		/// </summary>
		public bool HasRigidbodies(Rigidbody inRbA, Rigidbody inRbB)
		{
			// The object casts compare raw references and skip Unity's destroyed-object equality;
			// the order of the two arguments does not matter.
			return ((object)inRbA == (object)rbA && (object)inRbB == (object)rbB) || ((object)inRbB == (object)rbA && (object)inRbA == (object)rbB);
		}

		/// <summary>
		/// Checks to see if the given snap zones are a pair somewhere
		/// in our list of cases.
		/// </summary>
		/// <returns>The matched pairs index. -1 if not found.</returns>
		public int PairIndex(SnapZoneBase inZoneA, SnapZoneBase inZoneB)
		{
			for (int i = 0, count = pairs.Count; i < count; ++i)
			{
				SnapPair pair = pairs[i];

				// Matched by cached instance IDs in either order.
				if ((pair.a.zone.cachedInstanceID == inZoneA.cachedInstanceID && pair.b.zone.cachedInstanceID == inZoneB.cachedInstanceID)
					|| (pair.a.zone.cachedInstanceID == inZoneB.cachedInstanceID && pair.b.zone.cachedInstanceID == inZoneA.cachedInstanceID))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Adds a new snap pair to the collection.
		/// </summary>
		public void AddPair(Collider inCollA, SnapZoneBase inZoneA, Collider inCollB, SnapZoneBase inZoneB)
		{
			pairs.Add(new SnapPair(inCollA, inZoneA, inCollB, inZoneB));
			pairCount = pairs.Count;
		}

		/// <summary>
		/// Whether the last added snap pair is missing a snap zone.
		/// </summary>
		public bool LastPairIsMissingSnapZone()
		{
			// Requires at least one pair: new cases start with one, and SnapExit dismisses a case
			// as soon as its last pair is removed.
			return ((object)pairs[pairs.Count - 1].b.zone == null);
		}

		/// <summary>
		/// Sets the last added pair's missing snap zone.
		/// </summary>
		public void SetLastPairMissingSnapZone(SnapZoneBase inZone)
		{
			int lastIndex = pairs.Count - 1;
			ref SnapPair pair = ref pairs[lastIndex];

			if ((object)pair.b.zone == null)
			{
				pair.SetSnapZoneB(inZone);
			}

			// Set the first pivot as the one belonging to rbB childs
			if ((object)pair.a.collider.attachedRigidbody == (object)rbB)
			{
				// Swaps so that pair.a's collider is not the one attached to rbB.
				Ref.Swap(ref pair.a, ref pair.b);
			}
		}

		/// <summary>
		/// Removes a snap pair at a given index.
		/// </summary>
		public void RemovePairAt(int inIndex)
		{
			pairs.RemoveAt(inIndex);
			pairCount = pairs.Count;
		}

		/// <summary>
		/// Whether this case is being held.
		/// </summary>
		public bool isHeld
		{
			// True while either robot is held; OnFixedUpdate dismisses cases where this is false
			// and no snap is pending.
			get { return a.isHeld || b.isHeld; }
		}

		/// <summary>
		/// Whether this case can snap.
		/// </summary>
		public bool canSnap
		{
			get
			{
				// Snappable only while a's preview exists, is shown, is not colliding and is aimed
				// at rbB.
				return (a.previewExists && a.GetPreview().gameObject.activeSelf && !a.GetPreview().isColliding && a.GetPreview().snapTarget == rbB);
			}
		}
	}
}
