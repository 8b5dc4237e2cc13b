/*
 * Describes one editable property: its key, its localized title and description, which control
 * type edits it, and how values are read, processed and validated. The abstract ScriptableObject
 * base supplies the serialized key and text. Subclasses provide the control setup, data property
 * lookup, background processing and validation.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using BeauUtil;

namespace Lorbetor {
    public interface IPropertyMetadata {
        string title { get; }
        string description { get; }
        string key { get; }

        void ConfigureControl(IPropertyControl inControl);

        /// <summary> Returns if this property allows multi-editing. </summary>
        bool allowMultiEditing { get; }

        /// <summary> Fetches the control type associated with the metadata. </summary>
        Type controlType { get; }

        /// <summary>
        /// Fetches an IProperty instance for the given data object.
        /// </summary>
        IProperty GetDataProperty(object inDataObject);

        /// <summary>
        /// Processes a value in a background thread.
        /// </summary>
        object ProcessObjectThreadSafe(object value, out bool changed);

        /// <summary>
        /// Validates the given property.
        /// </summary>
        bool Validate(IProperty inProp);
    }

    public abstract class PropertyMetadata : ScriptableObject, IPropertyMetadata {

        #region Inspector

        /// <summary>
        /// FormerlySerializedAs makes assets saved with an m_Field value load it into m_Key.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("m_Field")] protected string m_Key = "";
        [SerializeField] protected LocalizedString m_LocTitle;
        [SerializeField] protected LocalizedString m_LocDescription;

        #endregion // Inspector

        public string title { get { return m_LocTitle; } }
        public string description { get { return m_LocDescription; } }
        public string key { get { return m_Key; } }

        /// <summary>
        /// Defaults to true; a subclass overrides it to turn off editing several objects at once.
        /// </summary>
        public virtual bool allowMultiEditing { get; } = true;

        public abstract void ConfigureControl(IPropertyControl inControl);
        public abstract IProperty GetDataProperty(object inDataObject);
        public abstract Type controlType { get; }
        public abstract object ProcessObjectThreadSafe(object value, out bool changed);
        public abstract bool Validate(IProperty inProp);
    }
}
