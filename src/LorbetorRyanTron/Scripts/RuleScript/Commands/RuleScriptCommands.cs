/*
 * Offers two debug console commands and static helpers that force rule-script objectives into a
 * finished or unfinished state. autoWin gathers every RSObjective in the scene, keeps those whose
 * Info.Type is Required, and passes each one to Complete. revealSecrets activates every
 * ObjectiveItem, inactive ones included, under each ObjectiveListUI. Complete and UnComplete check
 * the objective's concrete type in order: bool, then tiered, then counter. They do nothing for any
 * other type.
 */
using System;
using System.Linq;
using Filament.Debugging;
using UnityEngine;
using UnityEngine.Scripting;

namespace Lorbetor.Scripting
{

  public class RuleScriptCommands : MonoBehaviour
  {
    #region Debug commands

    [Command("autoWin", "Completes all required objectives")]
    [Preserve]
    static private void DebugCompleteRequiredObjectives()
    {

      var allObjectives = FindObjectsOfType<RSObjective>();

      var reqObjectives = allObjectives.Where((o) => { return o.Info.Type == RSObjectiveType.Required; });

      foreach (var obj in reqObjectives) {
        Complete(obj);
      }
    }

    [Command("revealSecrets", "Reveals all hidden objectives")]
    [Preserve]
    static private void ReveilSecretObjetives()
    {
      var allLists = FindObjectsOfType<ObjectiveListUI>();
      // Passing true makes GetComponentsInChildren include inactive items, which lets hidden
      // entries be found and then switched on.
      var allItems = allLists.SelectMany((l) => { return l.GetComponentsInChildren<ObjectiveItem>(true); });

      foreach (var item in allItems)
      {
        item.gameObject.SetActive(true);
      }
    }

    #endregion // Debug commands

    static public void Complete(RSObjective objective)
    {
      RSBoolObjective boolObjective = objective as RSBoolObjective;
      RSTieredObjective tieredObjective;
      RSCounterObjective counterObjective;

      if (boolObjective != null)
      {
        boolObjective.Complete();
        return;
      }
      else if ((tieredObjective = (objective as RSTieredObjective)) != null)
      {
        tieredObjective.ActivateTier(RSObjectiveRankId.Complete);
        return;
      }
      else if ((counterObjective = (objective as RSCounterObjective)) != null)
      {
        // A single increment completes a penalty counter. Every other counter is pushed to its
        // highest target instead.
        if (counterObjective.Info.Type == RSObjectiveType.Penalty)
        {
          counterObjective.Increment(1);
        }
        else
        {
          // Takes the largest rank threshold, then raises it to MaxValue if that is higher: ranks
          // at 3 and 5 with MaxValue 4 give a count of 5. Max throws if Ranks is empty.
          int threshold = counterObjective.Ranks.Select((a) => { return a.CounterThreshold; }).Max();
          threshold = Math.Max(threshold, counterObjective.MaxValue());

          counterObjective.SetCount(threshold);
        }
        return;
      }
    }

    static public void UnComplete(RSObjective objective)
    {
      RSBoolObjective boolObjective = objective as RSBoolObjective;
      RSTieredObjective tieredObjective;
      RSCounterObjective counterObjective;

      if (boolObjective != null)
      {
        boolObjective.Incomplete();
        return;
      }
      else if ((tieredObjective = (objective as RSTieredObjective)) != null)
      {
        tieredObjective.ActivateTier(RSObjectiveRankId.Incomplete);
        return;
      }
      else if ((counterObjective = (objective as RSCounterObjective)) != null)
      {
        // Counters of every type, penalty ones included, are reset by setting the count to zero.
        counterObjective.SetCount(0);
        return;
      }
    }

    static public void SetCounter(RSCounterObjective inObjective, int inValue)
    {
      inObjective.SetCount(inValue);
    }
  }
}
