/*
 * Objective that completes as soon as it begins listening, with nothing to stop.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor {
    public class CompleteTutorialObjective : TutorialObjective
    {
        protected override void OnStartListening()
        {
            Complete();
        }

        protected override void OnStopListening()
        {

        }
    }
}
