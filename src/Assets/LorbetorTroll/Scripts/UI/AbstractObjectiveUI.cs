/*
 * Sorts objective results into required, optional, secret and penalty groups and fills the
 * matching list widgets, then brings each shown item's bit animation in line with its objective's
 * state. PopulateObjectives should run before SetBitAnimStatus, because the latter walks the items
 * that the required and optional lists hold. The three list references are set in the inspector.
 */
using System;
using System.Linq;
using BeauCast;
using BeauPools;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    [Obsolete]
    public abstract class AbstractObjectiveUI : MonoBehaviour
    {
        [SerializeField] protected ObjectiveListUI m_RequiredUI = null;
        [SerializeField] protected ObjectiveListUI m_OptionalUI = null;
        [SerializeField] protected ObjectiveListUI m_SecretsUI = null;

        protected Messenger m_Messenger;

        protected bool PopulateObjectives(ObjectiveResults inArgs)
        {
            // The using declarations return these pooled lists to the pool when the method ends,
            // so none of them may be kept after it returns.
            using var requiredObjectiveList = PooledList<RSObjective>.Create();
            using var optionalObjectiveList = PooledList<RSObjective>.Create();
            using var penaltyList = PooledList<RSObjective>.Create();
            using var secretsList = PooledList<RSObjective>.Create();

            // Filtering
            for (int i = 0; i < inArgs.objectives.Length; i++)
            {
                RSObjective obj = inArgs.objectives[i];
                // Null objectives and those hidden from the UI are dropped, and types outside the
                // three cases below are ignored.
                if (obj && obj.ShouldPopulateInUI())
                {
                    switch(obj.Info.Type)
                    {
                        case RSObjectiveType.Required:
                        {
                            requiredObjectiveList.Add(obj);
                            break;
                        }
                        case RSObjectiveType.Optional:
                        {
                            // Optional objectives flagged as secret go to the secrets widget
                            // instead of the optional one.
                            if (obj.IsSecret())
                            {
                                secretsList.Add(obj);
                            }
                            else
                            {
                                optionalObjectiveList.Add(obj);
                            }
                            break;
                        }
                        case RSObjectiveType.Penalty:
                        {
                            // Penalties are collected and sorted, but no widget is filled with
                            // them, so they only count toward the return value.
                            penaltyList.Add(obj);
                            break;
                        }
                    }
                }
            }

            // Each group is ordered by comparing the objectives' Info values.
            Comparison<RSObjective> sortComparison = (a, b) =>
            {
                return a.Info.CompareTo(b.Info);
            };

            requiredObjectiveList.Sort(sortComparison);
            optionalObjectiveList.Sort(sortComparison);
            penaltyList.Sort(sortComparison);
            secretsList.Sort(sortComparison);

            // A widget is populated only when its group is non-empty, so an empty group leaves
            // that widget as it was.
            if (requiredObjectiveList.Count > 0)
            {
                m_RequiredUI.Populate(requiredObjectiveList);
            }
            
            if (optionalObjectiveList.Count > 0)
            {
                m_OptionalUI.Populate(optionalObjectiveList);
            }
            
            if (secretsList.Count > 0)
            {
                m_SecretsUI.Populate(secretsList);
            }

            // Returns true when any group has an entry; for example, a single penalty and nothing
            // else gives true although no widget was filled.
            return requiredObjectiveList.Any() || optionalObjectiveList.Any() || penaltyList.Any() || secretsList.Any();
        }

        protected virtual void SetBitAnimStatus()
        {
            // Required items come first and optional items second, but Reverse means the last
            // optional item is handled first; secret items are not visited.
            foreach (ObjectiveItem item in m_RequiredUI.items.Concat(m_OptionalUI.items).Reverse())
            {
                // play fills and stuff that we missed
                if (item.Objective.recordedAsComplete)
                {
                    // An objective already recorded as complete has its bit shown empty rather
                    // than filled again.
                    item.bitAnimation.SetEmpty();
                } 
                else
                {
                    if (item.Objective.IsComplete())
                    {
                        item.bitAnimation.CompleteBit();
                    } 
                    else
                    {
                        if (!item.Objective.IsFailed())
                        {
                            item.bitAnimation.ActivateBit();
                        }
                    }
                }
                
                // A failed objective always ends with its bit disabled, whichever branch ran
                // above.
                if (item.Objective.IsFailed())
                {
                    item.bitAnimation.DisableBit();
                }
                
                // Refreshes the item's display only after its bit state has been set.
                item.UpdateDisplay(item.Objective, true);
            }
        }
    }
}
