/*
 * A filter with no test of its own. When enabled, it ramps a signal to active over Duration
 * seconds; when disabled, it activates the signal at once. It never deactivates the signal.
 */
using System;
using BeauUtil;
using UnityEngine;
using BeauRoutine.Splines;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public sealed class DurationFilterParams : FilterParams
    {
        [Header("Filter")]
        public float Duration;

        public void Evaluate(ref FilterSignal ioSignal, float inDeltaTime)
        {
            if (!Enabled)
            {
                ioSignal.Activate();
                return;
            }

            ioSignal.Activate(Duration, inDeltaTime);
        }
        
        #region Editor

        public override void ValidateParams()
        {
            // A Duration of zero makes Activate snap the signal straight to full.
            if (Duration < 0)
                Duration = 0;
        }

        #endregion // Editor

    }
}
