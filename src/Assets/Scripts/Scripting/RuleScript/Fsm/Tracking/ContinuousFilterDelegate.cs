/*
 * Declares the callback that updates a tracked object's filter signal in place, given elapsed
 * time.
 */
using Lorbetor.Scripting.Filters;

namespace Lorbetor.Scripting.Tracking
{
    public delegate void EvaluateContinuousFilterDelegate(TrackedColliderId inObject, int inFilterIndex, ref FilterSignal ioSignal, float inDeltaTime);
}
