/*
 * Counts colliders entering this volume through a filter supplied by a trigger volume, and hands
 * accepted colliders to that filter for tracking. An entry is counted and tracked only when a
 * filter is assigned and CanTrack accepts the collider. Exits and discarded occupants are
 * untracked through the same filter.
 */
using UnityEngine;
using RuleScript.Data;
using Lorbetor.Scripting.Tracking;
using BeauUtil;

namespace Lorbetor.Scripting
{
  /// <summary>
  /// Component that tracks certain tagged objects entering a volume
  /// and forwards those objects to whatever systems want to track it;
  /// </summary>
  public class FilteredTriggerListener : ColliderProxy
  {

    private RSAbstractTriggerVolume.FilterLambda m_Filter;

    #region Filter

    public void SetFilter(RSAbstractTriggerVolume.FilterLambda inFilter)
    {
      m_Filter = inFilter;
    }

    public void ReleaseFilter()
    {
      m_Filter = default(RSAbstractTriggerVolume.FilterLambda);
    }

    #endregion // Filter

    #region BeauUtil.ColliderProxy

    private void OnTriggerEnter(Collider inCollider)
    {
      TrackedColliderId trackingId;

      // CanTrack supplies the tracking id that Track needs, so these two calls must stay in this
      // order.
      if (m_Filter.isAssigned && m_Filter.CanTrack(inCollider, out trackingId))
      {
        IncrementOccupant(inCollider);
        m_Filter.Track(trackingId);
      }
    }

    private void OnTriggerExit(Collider inCollider)
    {
      if (!DecrementOccupant(inCollider))
        return;

      m_Filter.UnTrack(inCollider);
    }

    protected override void OnOccupantDiscarded(Collider inCollider)
    {
      m_Filter.UnTrack(inCollider);
    }

    #endregion // BeauUtil.ColliderProxy
  }
}
