/*
 * Generic base for property metadata that pairs a value type with a matching control type. It
 * checks and casts a control before filling its label and tooltip from the localized title and
 * description. It finds a data object's property either through IConfigurableData or by reflecting
 * on a field named by the key. Values pass through the overridable ProcessValueThreadSafe hook,
 * which by default returns them unchanged, and Validate writes the processed value back to the
 * property.
 */
using System;
using System.Reflection;
using BeauUtil;
using TMPro;
using UnityEngine;

namespace Lorbetor
{
    public abstract class PropertyMetadata<ValueT, ControlT> : PropertyMetadata
        where ControlT : PropertyControl<ValueT> 
    {
        
        /// <summary>
        /// Set on the first reflective lookup and then reused for every later data object, whatever
        /// that object's type.
        /// </summary>
        private FieldInfo m_FieldInfo;
        
        public override Type controlType
        {
            get { return typeof(ControlT); }
        }

        public override void ConfigureControl(IPropertyControl inControl)
        {
            // A control of the wrong type throws instead of being skipped.
            if (!(inControl is ControlT))
            {
                throw new InvalidCastException("Cannot cast to property control type.");
            }
            ConfigureControl((ControlT) inControl);
        }

        protected virtual void ConfigureControl(ControlT inControl)
        {
            if (inControl.label != null)
            {
                inControl.label.text = m_LocTitle;
            }

            if (inControl.tooltip != null)
            {
                inControl.tooltip.title = m_LocTitle;
                inControl.tooltip.description = m_LocDescription;
            }
        }

        public override IProperty GetDataProperty(object inDataObject)
        {
            if (inDataObject is IConfigurableData)
            {
                // Configurable data always wins, so reflection is used only for other objects.
                return ((IConfigurableData) inDataObject).GetProperty(m_Key);
            }

            m_FieldInfo = m_FieldInfo ?? inDataObject.GetType()
                .GetField(m_Key, BindingFlags.Instance| BindingFlags.Public | BindingFlags.NonPublic);
            if (m_FieldInfo == null)
            {
                throw new Exception("Unable to get property field " + m_Key);
            }
            return (IProperty) m_FieldInfo.GetValue(inDataObject);
        }

        public override object ProcessObjectThreadSafe(object valueObject, out bool changed)
        {
            // A value of any other type is returned as it is, with changed set to false.
            if (valueObject is ValueT)
            {
                var value = (ValueT) valueObject;
                return ProcessValueThreadSafe(value, out changed);
            }
            else
            {
                changed = false;
                return valueObject;
            }
        }
        
        /// <summary>
        /// Subclasses override this to adjust a value and set changed when they do.
        /// </summary>
        public virtual ValueT ProcessValueThreadSafe(ValueT value, out bool changed)
        {
            changed = false;
            return value;
        }

        public override bool Validate(IProperty inProperty)
        {
            ValueT value;
            var objVal = inProperty.ObjectValue;
            
            if (objVal is ValueT)
            {
                value = (ValueT) objVal;
            }
            else
            {
                Debug.LogError(string.Format("[{0}] Property key in metadata does not match type of property.", GetType()), this);
                return false;
            }

            bool changed;
            // The changed flag is ignored, and the value is written back even when it is
            // unchanged.
            inProperty.ObjectValue = ProcessValueThreadSafe(value, out changed);
            
            return true;
        }
    }
}
