/*
 * Shared base for float property metadata whose maximum can be moved at runtime. It holds the
 * bounds for that moving maximum, display settings, and rounding rules. GetAdjustedFloatValue
 * rounds a value in display units and converts it back to stored units. SetNewMaxFloatValue here
 * does nothing and returns false; subclasses apply a new maximum and report whether the property's
 * value changed.
 */
using System;
using EasyInput;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    public abstract class DynamicFloatPropertyMetadata<ValueT, ControlT> : PropertyMetadata<ValueT, ControlT>, IDynamicFloatProperty
        where ControlT : PropertyControl<ValueT>
    {
        /// <summary>
        /// Exposed bounds for the dynamic maximum. Of the classes shown, only the read-only
        /// subclass uses one of them, as an upper cap.
        /// </summary>
        [SerializeField] private Single m_LowestDynamicMax = 0;
        [SerializeField] private Single m_HighestDynamicMax = 100;
        public Single LowestDynamicMax => m_LowestDynamicMax;
        public Single HighestDynamicMax => m_HighestDynamicMax;
        /// <summary>
        /// Tells subclasses, when a new maximum arrives, to set the value to it instead of only
        /// re-clamping the current value.
        /// </summary>
        [SerializeField] private Boolean m_AutoSnapToMaxOnAdjust = false;
        public Boolean AutoSnapToMaxOnAdjust => m_AutoSnapToMaxOnAdjust;

        [SerializeField] private String m_TextFormat = null;
        public String textFormat => m_TextFormat;

        [SerializeField] private Single m_DisplayMultiplier = 1f;
        public Single displayMultiplier => m_DisplayMultiplier;

        [Header("Formula Rounding")]
        [SerializeField, Tooltip("0 is no decimal places, -1 is tens, 1 is to tenths, etc")] private Int32 m_FormulaPrecision = 0;
        public Int32 FormulaPrecision => m_FormulaPrecision;
        [SerializeField] private Boolean m_FormulaToCeil = true;
        public Boolean FormulaToCeil => m_FormulaToCeil;

        public virtual Single GetAdjustedFloatValue(Single inValue)
        {
            // Rounding is done in display units and undone at the end. Example: inValue 0.123,
            // multiplier 100, precision 0 with ceil gives 12.3, then 13, then 0.13.
            Single adjustedNewValue = inValue * m_DisplayMultiplier;

            if (FormulaPrecision > 0)
            {
                // A positive precision keeps that many decimals. For example, 12.345 at precision
                // 1 gives 12.3.
                adjustedNewValue = (Single) Math.Round(adjustedNewValue, FormulaPrecision);
            }
            else if (FormulaPrecision == 0)
            {
                adjustedNewValue = FormulaToCeil ? Mathf.Ceil(adjustedNewValue) : Mathf.Round(adjustedNewValue);
            }
            else
            {
                // A negative precision rounds to a power of ten. Example: 1234 at precision -2
                // gives powMod 100, then 12.34 rounds up to 13, then 1300.
                Int32 powMod = (Int32)Mathf.Pow(10, Mathf.Abs(FormulaPrecision));
                adjustedNewValue = (Int32)((FormulaToCeil ? Mathf.Ceil(adjustedNewValue / powMod) : Mathf.Round(adjustedNewValue / powMod)) * powMod);
            }

            return adjustedNewValue / m_DisplayMultiplier;
        }

        /// <summary>
        /// The base version leaves the property untouched and reports no change.
        /// </summary>
        public virtual Boolean SetNewMaxFloatValue(Single inValue, Property<Single> property)
        {
            return false;
        }
    }
}
