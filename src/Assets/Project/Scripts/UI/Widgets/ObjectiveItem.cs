/*
 * Helpers for objective lists. PopulateObjectives sorts results into required, optional, secret
 * and penalty groups, fills the matching list UIs, and reports whether any objective qualified.
 * SetBitAnimStatus sets each item's bit animation from its objective's state and refreshes its
 * display.
 */
using UnityEngine;
using TMPro;
using Lorbetor.Scripting;
using BeauPools;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using BeauRoutine;
using System.Linq;
using BeauUtil.Debugger;

namespace Lorbetor
{
	static public class ObjectiveUIMethods
	{
		static public bool PopulateObjectives<T> (ObjectiveResults inArgs, ListUI<T, RSObjective> requiredUI, ListUI<T, RSObjective> optionalUI, ListUI<T, RSObjective> secretsUI = null) where T : Component
		{
			using (var requiredList = PooledList<RSObjective>.Create())
			using (var optionalList = PooledList<RSObjective>.Create())
			using (var penaltyList = PooledList<RSObjective>.Create())
			using (var hiddenList = PooledList<RSObjective>.Create())
			{
				for (int j = 0; j < inArgs.objectives.Length; ++j)
				{
					RSObjective obj = inArgs.objectives[j];
					// Null objectives and those that should not appear are skipped, and types
					// other than the three handled ones are dropped.
					if (obj && obj.ShouldPopulateInUI())
					{
						switch (obj.Info.Type)
						{
							case RSObjectiveType.Required:
								requiredList.Add(obj);
								break;

							case RSObjectiveType.Optional:
								{
									// Secret optional objectives go to their own list so they can
									// be shown in the secrets UI rather than among the optional
									// ones.
									if (obj.IsSecret())
									{
										hiddenList.Add(obj);
									}
									else
									{
										optionalList.Add(obj);
									}

									break;
								}

							case RSObjectiveType.Penalty:
								penaltyList.Add(obj);
								break;
						}
					}
				}

				// Each group is ordered by comparing the objectives' Info values.
				Comparison<RSObjective> sortFunction = (a, b) => a.Info.CompareTo(b.Info);

				requiredList.Sort(sortFunction);
				optionalList.Sort(sortFunction);
				penaltyList.Sort(sortFunction);
				hiddenList.Sort(sortFunction);

				// An empty group or a missing UI leaves that UI untouched. Penalties are collected
				// but never populated into a UI.
				if (requiredList.Count > 0 && requiredUI != null)
				{
					requiredUI.Populate(requiredList);
				}

				if (optionalList.Count > 0 && optionalUI != null)
				{
					optionalUI.Populate(optionalList);
				}

				if (hiddenList.Count > 0 && secretsUI != null)
				{
					secretsUI.Populate(hiddenList);
				}

				// True when any group, penalties included, has an entry, even if no UI received
				// it.
				return requiredList.Any() || optionalList.Any() || penaltyList.Any() || hiddenList.Any();
			}
		}

        static public void SetBitAnimStatus(IEnumerable<ObjectiveItem> allItems)
        {
            //Set the Completed and Failed Animations for the Bits
            //We Have To Do it This Way Because We Overrode the Bit Functions

            foreach (var item in allItems)
            {
                // Only one of empty, complete or active is chosen, in that priority. A failed
                // objective is then also disabled, so one both recorded complete and failed gets
                // SetEmpty followed by DisableBit.
                if (item.Objective.recordedAsComplete)
                {
                    item.bitAnimation.SetEmpty();
                }
                else if (item.Objective.IsComplete())
                {
                    item.bitAnimation.CompleteBit();
                }
                else if (!item.Objective.IsFailed())
                {
                    item.bitAnimation.ActivateBit();
                }

                if (item.Objective.IsFailed())
                {
                    item.bitAnimation.DisableBit();
                }
                item.UpdateDisplay(item.Objective, true);
            }
        }
        static public void SetBitAnimStatus(IEnumerable<ObjectiveItem> required, IEnumerable<ObjectiveItem> optional)
		{
            // Required and optional items are joined and then reversed, so the last optional item
            // is handled first and the first required item last.
            SetBitAnimStatus(required.Concat(optional).Reverse());
        }

    }
}
