/*
 * Base for all filters. FilterParams holds the Enabled switch and an envelope hook, and
 * FilterParams<T> adds Invert and a typed test. Evaluate(T) wraps the subclass's EvaluateInternal
 * with Enabled and Invert. The signal overload feeds that result into a FilterSignal, using the
 * envelope's attack on pass and decay on fail. The default envelope is all zero, so filters
 * without one snap instantly.
 */
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    public abstract class FilterParams
    {
        [Tooltip("If unset, checks will always pass.")]
        public bool Enabled = false;

        #region Editor

        public virtual void ValidateParams()
        {
        }

        protected virtual FilterEnvelope GetEnvelope()
        {
            return new FilterEnvelope();
        }

        #endregion // Editor
    }

    public abstract class FilterParams<T> : FilterParams
    {
        [Tooltip("If set, the result will be inverted (pass -> fail ; fail -> pass)")]
        public bool Invert = false;

        protected abstract bool EvaluateInternal(T inParameter);

        public void Evaluate(T inParameter, ref FilterSignal ioSignal, float inDeltaTime)
        {
            if (!Enabled)
            {
                // When disabled, the signal snaps to active, or to inactive if Invert is set.
                // Evaluate(T), by contrast, returns true whenever disabled.
                if (Invert) { ioSignal.Deactivate(); } else { ioSignal.Activate(); }
                return;
            }
            
            if (Evaluate(inParameter))
            {
                ioSignal.Activate(GetEnvelope().Attack, inDeltaTime);
            }
            else
            {
                ioSignal.Deactivate(GetEnvelope().Decay, inDeltaTime);
            }
        }

        public bool Evaluate(T inParameter)
        {
            if (!Enabled)
                return true;

            bool bResult = EvaluateInternal(inParameter);
            if (Invert)
            {
                bResult = !bResult;
            }
            return bResult;
        }
    }
}
