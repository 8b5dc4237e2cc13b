/*
 * Tracks every pair of rigidbodies whose snap zones touch as a SnapCase, and decides which case
 * drives a snap preview and, on drop, a merge. Zone triggers call SnapEnter and SnapExit to grow
 * and shrink the pair lists in m_Cases. Each fixed update dismisses stale cases, recomputes the
 * closest aligned pair and positions the preview owned by robot a; the late update then refreshes
 * flagged previews. A RobotDropped message marks the first snappable case for the dropped robot
 * and defers Snap, which moves that robot onto the preview pose and merges it into the other
 * robot. Ignore pairs only set a flag on cases, so those cases stay tracked but are never
 * previewed.
 */
using System;
using System.Collections.Generic;
using BeauCast;
using BeauData;
using BeauPools;
using BeauUtil;
using UnityEngine;
using Debug = UnityEngine.Debug;
using BeauRoutine;
using UpdateDispatching;

namespace Lorbetor
{
	/// <summary>
	/// Holds anything related to snapping and snap cases.
	/// </summary>
	public class SnapArbiter : Singleton<SnapArbiter>,
		IFixedUpdateHandler, ILateUpdateHandler
	{
		/// <summary>
		/// Unordered rigidbody pair kept in the ignore list; IsPair matches either order, so adding
		/// (x, y) also ignores (y, x).
		/// </summary>
		public struct RBPair
		{
			public Rigidbody a;
			public Rigidbody b;

			public bool IsPair(Rigidbody inA, Rigidbody inB)
			{
				return (a == inA && b == inB) || (a == inB && b == inA);
			}
		}

		[SerializeField] private SnapPreviewPool m_PreviewPool = null;

		/// <summary>
		/// Live snap cases; the update loops walk it backward because DismissCase removes entries
		/// mid-loop.
		/// </summary>
		[NonSerialized] private List<SnapCase> m_Cases = new List<SnapCase>();
		[NonSerialized] private List<RBPair> m_IgnorePairs = new List<RBPair>();

		/// <summary>
		/// Scratch lists reused by OnFixedUpdate and cleared at its end: first the held robots that
		/// have an aligned pair, then the closest case chosen for each of them.
		/// </summary>
		[NonSerialized] private List<Robot> m_TmpRobots = new List<Robot>();
		[NonSerialized] private List<SnapCase> m_TmpCases = new List<SnapCase>();

		/// <summary>
		/// First zone of an exit pair; SnapExit expects exit calls to arrive two at a time and
		/// matches the second call against this one.
		/// </summary>
		[NonSerialized] private SnapZoneBase m_LastExitZone = null;

		[NonSerialized] private Messenger m_Messenger;

		public SnapPreviewPool previewPool
		{
			get { return m_PreviewPool; }
		}

		/// <summary>
		/// When true, SnapPreview aligns the preview through the pair's alignment delegate; when
		/// false, it just parents the preview under b at a's current pose.
		/// </summary>
		public bool autoAligns { get; set; } = true;

		#region Interface

		/// <summary>
		/// Whether the Snap Arbiter is only active in the current scene.
		/// </summary>
		protected override bool IsLocalToScene
		{
			get { return true; }
		}

		protected override void Awake()
		{
			base.Awake();

			// OnRobotDropped is what turns a previewed case into an actual merge.
			m_Messenger = Messenger.Require(this).Register<RobotManager.Message.DropArgs>(RobotManager.Message.RobotDropped, OnRobotDropped);
		}

		private void OnEnable()
		{
			UpdateContract.RegisterFixedUpdate(this);
			UpdateContract.RegisterLateUpdate(this);
		}

		private void OnDisable()
		{
			UpdateContract.DeregisterFixedUpdate(this);
			UpdateContract.DeregisterLateUpdate(this);

			// Disable any ACTIVE previews.
			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				SnapCase currentCase = m_Cases[i];
				// A case that is already snapping keeps its preview, since SnapRobot still reads
				// joint configs and pose from it.
				if (currentCase.a.previewActive && !currentCase.isSnapping)
				{
					currentCase.a.GetPreview().gameObject.SetActive(false);
				}
			}
		}

		#endregion

		#region Find, Query

		/// <summary>
		/// Gets the Snap Case with only the provided rigidbody pair.
		/// </summary>
		private SnapCase GetCase(Rigidbody a, Rigidbody b)
		{
			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				SnapCase currentCase = m_Cases[i];
				if (currentCase.HasRigidbodies(a, b))
				{
					return currentCase;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the Snap Case and pair index for the given snap zones.
		/// </summary>
		private int GetCaseIndex(SnapZoneBase zoneA, SnapZoneBase zoneB, out int outPairIndex)
		{
			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				// Cases are matched by the zones' attached rigidbodies, then the pair inside the
				// case by zone instance IDs in either order. Both results are -1 when no case
				// matches; the case index comes back with a pair index of -1 when the case exists
				// but holds no such pair.
				if (m_Cases[i].HasRigidbodies(zoneA.boxCollider.attachedRigidbody, zoneB.boxCollider.attachedRigidbody))
				{
					outPairIndex = m_Cases[i].PairIndex(zoneA, zoneB);
					return i;
				}
			}
			outPairIndex = -1;
			return -1;
		}

		/// <summary>
		/// Gets the case with the shortest distance between its closest pair for a given Robot.
		/// </summary>
		private SnapCase GetClosestCase(Robot inRobot)
		{
			float closest = float.MaxValue;
			SnapCase closestCase = null;

			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				SnapCase currentCase = m_Cases[i];
				// Ignored cases and cases with no aligned pair are skipped; among the rest the
				// smallest squared distance wins (0.04 beats 0.09), and null is returned when none
				// qualify.
				if (!currentCase.ignore && currentCase.closestIndex != -1)
				{
					if (currentCase.a == inRobot || currentCase.b == inRobot)
					{
						if (currentCase.closestDistSq < closest)
						{
							closest = currentCase.closestDistSq;
							closestCase = currentCase;
						}
					}
				}
			}

			return closestCase;
		}

		/// <summary>
		/// Tries to find an existing snap case that pertains to the two given robots.
		/// </summary>
		public SnapCase FindCase(Robot inRobotA, Robot inRobotB)
		{
			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				SnapCase currentCase = m_Cases[i];
				if ((currentCase.a == inRobotA && currentCase.b == inRobotB) || (currentCase.b == inRobotA && currentCase.a == inRobotB))
				{
					return currentCase;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns whether the given robot is snapping to another robot.
		/// </summary>
		public bool IsRobotSnapping(Robot inRobot)
		{
			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				SnapCase currentCase = m_Cases[i];
				if (currentCase.isSnapping)
				{
					if (currentCase.a == inRobot || currentCase.b == inRobot)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the number of snap cases in which the given Robot is involved.
		/// </summary>
		private int GetCaseCount(Robot inRobot)
		{
			int count = 0;

			for (int i = 0, iMax = m_Cases.Count; i < iMax; i++)
			{
				SnapCase currentCase = m_Cases[i];
				if (currentCase.a == inRobot || currentCase.b == inRobot)
				{
					++count;
				}
			}

			return count;
		}

		#endregion

		#region Ignore Rigidbodies

		/// <summary>
		/// Returns whether the rigidbody arbiter will ignore the given rigidbody pair.
		/// </summary>
		public bool HasIgnorePair(Rigidbody inA, Rigidbody inB)
		{
			for (int i = 0; i < m_IgnorePairs.Count; i++)
			{
				if (m_IgnorePairs[i].IsPair(inA, inB))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds a rigidbody pair to the ignore list.
		/// </summary>
		public void AddIgnorePair(Rigidbody inA, Rigidbody inB)
		{
			m_IgnorePairs.Add(new RBPair { a = inA, b = inB });

			// Cases created later read the ignore list in SnapEnter, so only an already existing
			// case needs its flag set here.
			SnapCase snapCase = GetCase(inA, inB);
			if(snapCase != null)
			{
				snapCase.ignore = true;
			}
		}

		/// <summary>
		/// Clears the ignore rigidbody list.
		/// </summary>
		public void ClearIgnorePairs()
		{
			// Every case's flag is cleared, which assumes all ignore flags came from this list.
			for (int i = 0, count = m_Cases.Count; i < count; i++)
			{
				m_Cases[i].ignore = false;
			}

			m_IgnorePairs.Clear();
		}

		#endregion // Ignore Rigidbodies

		#region Snap Events

		/// <summary>
		/// Cancels any Preview snapping on any snap cases the given Robot is involved.
		/// </summary>
		public void CancelSnap(Robot inRobot)
		{
			for (int i = 0; i < m_Cases.Count; i++)
			{
				if (m_Cases[i].a == inRobot || m_Cases[i].b == inRobot)
				{
					// Only cases whose preview is currently aimed at their own b are cancelled,
					// because robot a's single preview may be serving a different case.
					if(m_Cases[i].a.previewExists && m_Cases[i].a.GetPreview().snapTarget == m_Cases[i].b.rigidbody)
					{
						m_Cases[i].isSnapping = false;
						m_Cases[i].a.GetPreview().snapTarget = null;
					}
				}
			}
		}

		/// <summary>
		/// Logs that a collider has entered a snap zone.
		/// </summary>
		public void SnapEnter(SnapZoneBase inZone, Collider inOtherCollider)
		{
			// The case is looked up by rigidbodies, so every zone contact between the same two
			// bodies lands in one case.
			SnapCase snapCase = GetCase(inZone.boxCollider.attachedRigidbody, inOtherCollider.attachedRigidbody);

			// Create new case if we don't have an existing one.
			if (snapCase == null)
			{
                // First contact: the case starts with robot b unknown and with a pair whose zone B
                // is null; both are filled when the matching enter from the other side arrives.
                Robot robot = inZone.part.robot;
                snapCase = new SnapCase(robot.rigidbody, robot, inOtherCollider.attachedRigidbody, null, HasIgnorePair(robot.rigidbody, inOtherCollider.attachedRigidbody));
				snapCase.AddPair(inZone.boxCollider, inZone, inOtherCollider, null);

				m_Cases.Add(snapCase);
				return;
			}

			// Complete existing snap case.
			if (snapCase.b == null)
			{
				snapCase.b = inZone.part.robot;
				// Keeps a as the robot with no more parts than b, since a owns the preview. For
				// example, an a with 5 parts and a b with 2 are swapped, and rbA and rbB swap with
				// them.
				if (snapCase.a.parts.Count > snapCase.b.parts.Count)
				{
					Ref.Swap(ref snapCase.a, ref snapCase.b);
					Ref.Swap(ref snapCase.rbA, ref snapCase.rbB);
				}
			}

			// An enter that completes a half-built pair fills in its missing zone instead of
			// adding a new pair.
			if (snapCase.LastPairIsMissingSnapZone())
			{
				snapCase.SetLastPairMissingSnapZone(inZone);
				return;
			}

			snapCase.AddPair(inZone.boxCollider, inZone, inOtherCollider, null);
		}

		/// <summary>
		/// Logs that a collider has exited a snap zone.
		/// </summary>
		public void SnapExit(SnapZoneBase inZone, Collider inOtherCollider)
		{
			// Save the first exited robot so we can pair it with the second robot.
			if ((object)m_LastExitZone == null)
			{
				// Casting to object compares the plain reference, so a stored zone still counts
				// even if Unity reports it destroyed.
				m_LastExitZone = inZone;
				return;
			}

			// Find the snap zone pair to remove.
			int pairIndex;
			// The second exit is matched against the stored first one; the stored zone is reset
			// below whether or not a pair was found.
			int snapCaseIndex = GetCaseIndex(m_LastExitZone, inZone, out pairIndex);

			if (snapCaseIndex != -1 && pairIndex != -1)
			{
				SnapCase snapCase = m_Cases[snapCaseIndex];
				snapCase.RemovePairAt(pairIndex);

				// A case with no pairs left can no longer snap, so its preview is hidden before
				// the case is dropped.
				if (snapCase.pairs.Count == 0)
				{
					HidePreview(snapCase);
					DismissCase(snapCaseIndex);
				}
			}

			m_LastExitZone = null;
		}

		/// <summary>
		/// Hide the snap case preview.
		/// </summary>
		private void HidePreview(SnapCase inCase)
		{
			// Do not hide if wrong case.
			if (inCase.b && inCase.a.previewExists && inCase.a.GetPreview().snapTarget == inCase.b.rigidbody)
			{
				// Robot a's preview is shared by all of its cases, so it is hidden only when it
				// points at this case's b; a null or destroyed b also skips this.
				inCase.a.GetPreview().gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Removes a snap case as a potential snap from our list.
		/// </summary>
		private void DismissCase(SnapCase inCase)
		{
			int index = m_Cases.IndexOf(inCase);
			if (index != -1)
			{
				DismissCase(index);
			}
		}

		/// <summary>
		/// Removes a snap case as a potential snap from our list.
		/// </summary>
		private void DismissCase(int inCaseIdx)
		{
			if (inCaseIdx < 0 || inCaseIdx >= m_Cases.Count)
			{
				return;
			}

			SnapCase snapCase = m_Cases[inCaseIdx];
			// Clearing snapTarget makes canSnap false for this preview, so a later drop cannot
			// merge against a case that is gone.
			if (snapCase.b && snapCase.a.previewExists && snapCase.a.GetPreview().snapTarget == snapCase.b.rigidbody)
			{
				snapCase.a.GetPreview().snapTarget = null;
			}

			m_Cases.RemoveAt(inCaseIdx);
		}

		/// <summary>
		/// Removes all snap cases involving the given Robot as a potential snap from our list.
		/// </summary>
		public void DismissCases(Robot inRobot, bool forceInvalidatePreview = false)
		{
			// Walks backward so RemoveAt does not skip entries. forceInvalidatePreview invalidates
			// a's preview even when the preview targets another robot.
			for (int i = m_Cases.Count - 1; i >= 0; --i)
			{
				if (m_Cases[i].a == inRobot || m_Cases[i].b == inRobot)
				{
					if ((m_Cases[i].b && m_Cases[i].a.previewExists && m_Cases[i].a.GetPreview().snapTarget == m_Cases[i].b.rigidbody) || forceInvalidatePreview)
					{
						m_Cases[i].a.InvalidatePreview();
					}
					m_Cases.RemoveAt(i);
				}
			}
		}

		private void OnRobotDropped(RobotManager.Message.DropArgs inArgs)
		{
			Robot droppedRobot = inArgs.robot;

			for (int i = m_Cases.Count - 1; i >= 0; --i)
			{
				SnapCase snapCase = m_Cases[i];
				if (snapCase.a == droppedRobot || snapCase.b == droppedRobot)
				{
					// Only the first snappable case found, scanning from the end, is used.
					// isSnapping is set right away so OnFixedUpdate keeps the case even though
					// neither robot is held anymore.
					if (snapCase.canSnap)
					{
						snapCase.isSnapping = true;

						// The snap runs later through Routine.StartCall, so Snap looks the case up
						// again and gives up if it was dismissed in the meantime.
						Routine.StartCall(this, () => Snap(snapCase, droppedRobot));

						return;
					}
				}
			}
		}

		#endregion // Snap Events

		#region Snapping

		private void Snap(SnapCase inCase, Robot inRobot)
		{
			int idx = m_Cases.IndexOf(inCase);
			if(idx != -1)
			{
				SnapRobot(idx, inRobot);
				return;
			}

			Debug.Log("[Snap Arbiter] Case no longer exists for late snap");
		}

		/// <summary>
		/// Snaps the given snap case robots together into a single robot.
		/// </summary>
		private void SnapRobot(int inCaseIdx, Robot inRobot)
		{
			SnapCase snapCase = m_Cases[inCaseIdx];
			SnapPreview preview = snapCase.a.GetPreview();

			// Clearing isSnapping lets OnFixedUpdate treat the case normally again.
			if (inRobot.isHeld)
			{
				snapCase.isSnapping = false;
				Debug.Log("[Snap Arbiter] Cannot snap robot because robot is still being held.");
				return;
			}

			using (var tmp = PooledList<BuildJoint.Config>.Create())
			{
				// Joint configs come from the preview; with none there is nothing to join, so the
				// snap is abandoned and the case stays.
				preview.GetJointConfigs(tmp);
				if (tmp.Count == 0)
				{
					Debug.Log("[Snap Arbiter] Cannot snap robot because there are no visible highlights to create joints.");
					snapCase.isSnapping = false;
					return;
				}

				// The case is removed before merging, which also clears the preview's snapTarget.
				DismissCase(inCaseIdx);

				// If the dropped robot owns the preview, it is simply moved onto the preview pose
				// and merged into b.
				if (snapCase.a == inRobot)
				{
					inRobot.transform.SetPositionAndRotation(preview.transform.position, preview.transform.rotation);
					snapCase.b.Merge(inRobot, tmp);
				}
				else
				{
					// Otherwise the dropped robot is b and must move instead of a. rot maps the
					// preview's frame onto a's real frame, and b is rotated by rot and moved so
					// the preview's position lands on a's. If the preview already sits exactly at
					// a's pose, rot is the identity and b stays where it is.
					Quaternion rot = snapCase.a.transform.rotation * Quaternion.Inverse(preview.transform.rotation);

					inRobot.transform.rotation = rot * inRobot.transform.rotation;
					inRobot.transform.position = rot * (inRobot.transform.position - preview.transform.position) + snapCase.a.transform.position;

					snapCase.a.Merge(inRobot, tmp);
				}
			}
		}

		public void AlignHandForRobot(Transform inHandTransform, Robot inHeldRobot)
		{
			for (int i = 0; i < m_Cases.Count; i++)
			{
				SnapCase currentCase = m_Cases[i];
				if (currentCase.a == inHeldRobot || currentCase.b == inHeldRobot)
				{
					if (currentCase.canSnap)
					{
						// Uses the first snappable case that involves the held robot and returns
						// after it.
						SnapPreview preview = currentCase.a.GetPreview();
						if (currentCase.a == inHeldRobot)
						{
							inHandTransform.SetPositionAndRotation(preview.transform.position, preview.transform.rotation);
						}
						else
						{
							// Uses the same rot as SnapRobot; here the position is offset by the
							// gap between preview and a without being rotated.
							Quaternion rot = currentCase.a.transform.rotation * Quaternion.Inverse(preview.transform.rotation);

							inHandTransform.rotation = rot * inHeldRobot.transform.rotation;
							inHandTransform.position = (inHeldRobot.transform.position - preview.transform.position) + currentCase.a.transform.position;

						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// Positions the preview relative to the given snap case.
		/// The pair index is used for the highlight set.
		/// </summary>
		private void SnapPreview(SnapCase inCase)
		{
			int pairIdx = inCase.closestIndex;

			// pairCount is a float copy of the pair count; closestIndex is -1 when no pair is
			// aligned.
			if (pairIdx == -1 || pairIdx >= inCase.pairCount)
			{
				Debug.Log("[Snap Arbiter] Unable to snap preview. Snap preview closest index is out of bounds.");
				return;
			}

			SnapPreview preview = inCase.a.GetPreview();

			ZoneData? tForSnap = preview.GetTransformForSnap(inCase.pairs[pairIdx].a.collider);

			if (tForSnap == null)
			{
				// Without a snap transform the whole preview is invalidated and nothing is
				// positioned.
				inCase.a.InvalidatePreview();
				Debug.Log("[Snap Arbiter] Unable to snap preview. Transform for snap is null.");
				return;
			}

			// Retargeting hides the preview first, so it is only reactivated below after being
			// placed for the new target.
			if (preview.snapTarget != inCase.b.rigidbody)
			{
				preview.gameObject.SetActive(false);
			}

			preview.snapTarget = inCase.b.rigidbody;

			if (autoAligns)
			{
				inCase.pairs[pairIdx].Align(inCase.a.transform,
						preview.transform,
						tForSnap.Value,
						inCase.pairs[pairIdx].a.pivot,
						inCase.b.transform,
						inCase.pairs[pairIdx].b.collider.transform,
						inCase.pairs[pairIdx].b.pivot,
						true);
			}
			else
			{
				// Parenting with worldPositionStays false, then resetting scale and placing at a's
				// pose, leaves the preview overlaid on a but attached to b.
				preview.transform.SetParent(inCase.b.cachedTransform, false);
				preview.transform.localScale = Vector3.one;

				preview.transform.SetPositionAndRotation(inCase.a.cachedTransform.position, inCase.a.cachedTransform.rotation);
			}

			if(!preview.gameObject.activeSelf)
			{
				preview.gameObject.SetActive(true);
			}

			// Update this last.
			preview.snapPreviewsNeedUpdate = true;
		}

		#endregion // Snapping

		#region IUpdate Handlers

		public void OnLateUpdate()
		{
			// Update all the snap previews.
			for (int i = m_Cases.Count - 1; i >= 0; i--)
			{
				SnapCase snapCase = m_Cases[i];
				if (snapCase.a.previewExists && snapCase.a.GetPreview().snapPreviewsNeedUpdate)
				{
					snapCase.a.GetPreview().UpdateSnapPreviews();
				}
			}
		}

		public void OnFixedUpdate()
		{
			if (m_Cases.Count == 0)
			{
				return;
			}

			// Goes through all snap cases.
			for (int i = m_Cases.Count - 1; i >= 0; --i)
			{
				// Erase snap cases if a rigidbody is null (destroyed) or similar.
				if (!m_Cases[i].b || !m_Cases[i].a || (!m_Cases[i].isHeld && !m_Cases[i].isSnapping))
				{
					// Removes cases whose robot is null or destroyed, and cases where neither
					// robot is held and no snap is pending.
					DismissCase(i);
					continue;
				}

				// Skip if we're ignoring or snapping already.
				if (m_Cases[i].ignore || !m_Cases[i].isHeld || m_Cases[i].isSnapping)
				{
					continue;
				}

				// Recomputes closestIndex and closestDistSq from aligned pairs only.
				m_Cases[i].UpdateClosestPair();
				// When both robots are held, this case wins outright. Every preview owned by a
				// different robot is hidden, this one is shown, and the method returns without
				// handling the remaining cases or the per-robot pass below.
				if (m_Cases[i].a.isHeld && m_Cases[i].b.isHeld && m_Cases[i].closestIndex != -1)
				{
					// Disable any outdated previews!
					for (int y = 0; y < m_Cases.Count; ++y)
					{
						if(y != i && m_Cases[y].a != m_Cases[i].a && m_Cases[y].a.previewExists && m_Cases[y].a.GetPreview().gameObject.activeSelf)
						{
							Debug.Log("[Snap Arbiter] Hide overriden case preview.");
							m_Cases[y].a.GetPreview().gameObject.SetActive(false);
						}
					}

					SnapPreview(m_Cases[i]);
					return;
				}
				else
				{
					// Otherwise each held robot with an aligned pair is queued once, so it can get
					// its best case below.
					if (m_Cases[i].closestIndex != -1 && m_Cases[i].a.isHeld && !m_TmpRobots.Contains(m_Cases[i].a))
					{
						m_TmpRobots.Add(m_Cases[i].a);
					}

					if (m_Cases[i].closestIndex != -1 && m_Cases[i].b.isHeld && !m_TmpRobots.Contains(m_Cases[i].b))
					{
						m_TmpRobots.Add(m_Cases[i].b);
					}

				}

			}

			for (int i = 0; i < m_TmpRobots.Count; ++i)
			{
				// One preview per held robot: the closest case across all of that robot's cases.
				SnapCase closestCase = GetClosestCase(m_TmpRobots[i]);

				if (closestCase != null)
				{
					m_TmpCases.Add(closestCase);
					SnapPreview(closestCase);
				}
				else
				{
					Debug.Log("[Snap Arbiter] Closest case for held robot not found!");
				}
			}

			m_TmpRobots.Clear();


			// Disable all unused previews.
			int snapPreviewCount = m_TmpCases.Count;

			for (int i = 0; i < m_Cases.Count; ++i)
			{
				SnapCase currentCase = m_Cases[i];

				if (!currentCase.a.previewActive || currentCase.isSnapping || currentCase.a.GetPreview().snapTarget != currentCase.b.rigidbody)
					continue;

				// A preview aimed at its own b is hidden unless its case, or another case with the
				// same robot a, was chosen above. For example, with one chosen case whose a is R1,
				// a case whose a is R2 is hidden, while another R1 case keeps the shared preview.
				if (snapPreviewCount == 0
					|| (snapPreviewCount == 2 && m_TmpCases[0] != currentCase && m_TmpCases[1] != currentCase && currentCase.a != m_TmpCases[0].a && currentCase.a != m_TmpCases[1].a)
					|| (snapPreviewCount == 1 && m_TmpCases[0] != currentCase && currentCase.a != m_TmpCases[0].a))
				{
					SnapPreview preview = currentCase.a.GetPreview();
					Debug.Log("[Snap Arbiter] Hide unused preview.");
					preview.gameObject.SetActive(false);
				}
			}

			// Cleared here so the next fixed update starts with an empty list.
			m_TmpCases.Clear();
		}

		#endregion // IUpdate Handlers
	}
}
