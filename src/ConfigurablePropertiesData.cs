/*
 * Keeps a part's properties as an ordered key list plus a key-to-property map, both built from the
 * inspector entries on first access and never rebuilt. Add, CopyFrom and reading a file all merge
 * into them: an existing key keeps its position and takes a new value only when the value types
 * match, and a new key is appended. Serialize writes the float, bool, string, int and Range
 * properties under "props", then calls SerializeCustom for other kinds, in both directions. Clone
 * builds a fresh instance of the runtime type and copies into it.
 */
using System;
using System.Collections.Generic;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A part's editable properties, by key: floats, bools, strings, ints and ranges.
    /// The prefab's values are edited as a list of entries; at runtime each entry is a property.
    /// Subclasses add properties of other kinds with Add and write them in SerializeCustom.
    /// </summary>
    [Serializable]
    public class ConfigurablePropertiesData : IConfigurableData, ISerializedObject, ISerializedVersion
    {
        /// <summary>
        /// Kind of value of an entry.
        /// </summary>
        public enum ValueKind
        {
            Float,
            Bool,
            String,
            Int,
            Range
        }

        /// <summary>
        /// A property as edited on the prefab.
        /// </summary>
        [Serializable]
        public struct Entry
        {
            /// <summary>
            /// When the property is built, only the field that matches kind is read; the other
            /// value fields are ignored.
            /// </summary>
            public string key;
            public ValueKind kind;
            public float floatValue;
            public bool boolValue;
            public string stringValue;
            public int intValue;
            public Range rangeValue;
        }

        /// <summary>
        /// Edited in the inspector and read only once, by EnsureProperties, so changes made after
        /// the first access are never seen.
        /// </summary>
        [SerializeField]
        private List<Entry> m_Entries = new List<Entry>();

        /// <summary>
        /// m_Keys keeps insertion order and m_Properties gives lookup; every key sits in both
        /// exactly once, and both stay null until EnsureProperties runs.
        /// </summary>
        [NonSerialized] private List<string> m_Keys;
        [NonSerialized] private Dictionary<string, IProperty> m_Properties;

        /// <summary>
        /// A public parameterless constructor is needed because Clone creates the runtime type
        /// through Activator.
        /// </summary>
        public ConfigurablePropertiesData() { }

        #region Access

        /// <summary>
        /// The properties, in order, with their keys.
        /// </summary>
        public IEnumerable<(string key, IProperty property)> pairs
        {
            get
            {
                // Runs when enumeration starts; the loop re-reads the count, so a key added to
                // this same data during enumeration is yielded too.
                EnsureProperties();
                for (int i = 0; i < m_Keys.Count; ++i)
                    yield return (m_Keys[i], m_Properties[m_Keys[i]]);
            }
        }

        /// <summary>
        /// Number of properties.
        /// </summary>
        public int Count
        {
            get
            {
                EnsureProperties();
                return m_Keys.Count;
            }
        }

        /// <summary>
        /// The property with the given key, or null.
        /// </summary>
        public IProperty GetProperty(string inKey)
        {
            // A null key returns null here instead of reaching the dictionary, which throws on
            // null keys.
            if (inKey == null)
                return null;
            EnsureProperties();
            IProperty property;
            m_Properties.TryGetValue(inKey, out property);
            return property;
        }

        /// <summary>
        /// The property with the given key and value type, or null.
        /// </summary>
        public Property<T> GetProperty<T>(string inKey)
        {
            // Null both when the key is missing and when the stored property is not a Property<T>.
            return GetProperty(inKey) as Property<T>;
        }

        /// <summary>
        /// The property with the given key and value type, or null.
        /// </summary>
        public Property<T> Get<T>(string inKey)
        {
            return GetProperty(inKey) as Property<T>;
        }

        /// <summary>
        /// Adds a property under a key, replacing one with the same key.
        /// </summary>
        public void Add(string inKey, IProperty inProperty)
        {
            EnsureProperties();
            // Replacing keeps a key's first position: keys [a, b] after Add(a, x) stay [a, b],
            // with a now holding x.
            if (!m_Properties.ContainsKey(inKey))
                m_Keys.Add(inKey);
            m_Properties[inKey] = inProperty;
        }

        /// <summary>
        /// Takes the values of another data's properties: keys it lacks are added.
        /// </summary>
        public void CopyFrom(IConfigurableData inData)
        {
            // Copying from itself, whether directly or through a sum that wraps this data, does
            // nothing.
            if (inData == null || ReferenceEquals(inData, this))
                return;

            ConfigurablePropertiesDataSum sum = inData as ConfigurablePropertiesDataSum;
            // A ConfigurablePropertiesDataSum is unwrapped to its data; any other type that is not
            // this class copies nothing.
            ConfigurablePropertiesData source = sum != null ? sum.data : inData as ConfigurablePropertiesData;
            if (source == null || ReferenceEquals(source, this))
                return;

            foreach (var (key, property) in source.pairs)
            {
                IProperty mine = GetProperty(key);
                // Missing keys get a cloned property, so the two datas do not share property
                // objects; a key whose value type differs keeps its own value, and keys found only
                // here remain.
                if (mine == null)
                    Add(key, CloneProperty(property));
                else if (mine.ValueType == property.ValueType)
                    mine.ObjectValue = property.ObjectValue;
            }
        }

        /// <summary>
        /// A copy of this data, with properties of its own.
        /// </summary>
        public virtual ConfigurablePropertiesData Clone()
        {
            // The new instance runs its own constructor first, so a subclass's default properties
            // exist before CopyFrom overwrites their values; its inspector entry list starts
            // empty.
            ConfigurablePropertiesData clone = (ConfigurablePropertiesData) Activator.CreateInstance(GetType());
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// If both datas hold the same keys with equal values.
        /// </summary>
        public bool DataEquals(ConfigurablePropertiesData inOther)
        {
            // Keys are unique on both sides, so once the counts match, finding every key of this
            // data in the other means the key sets are equal, in any order.
            if (inOther == null || inOther.Count != Count)
                return false;
            foreach (var (key, property) in pairs)
            {
                IProperty other = inOther.GetProperty(key);
                // Compares the boxed values with object Equals, so a float 1 and an int 1 count as
                // different.
                if (other == null || !Equals(property.ObjectValue, other.ObjectValue))
                    return false;
            }
            return true;
        }

        #endregion // Access

        #region Properties

        private void EnsureProperties()
        {
            if (m_Properties != null)
                return;

            m_Keys = new List<string>();
            m_Properties = new Dictionary<string, IProperty>();
            if (m_Entries == null)
                return;

            for (int i = 0; i < m_Entries.Count; ++i)
            {
                Entry entry = m_Entries[i];
                // Empty keys are skipped and the first entry of a repeated key wins: entries speed
                // 2 then speed 5 give a single speed of 2.
                if (string.IsNullOrEmpty(entry.key) || m_Properties.ContainsKey(entry.key))
                    continue;
                m_Keys.Add(entry.key);
                m_Properties.Add(entry.key, CreateProperty(entry));
            }
        }

        static private IProperty CreateProperty(Entry inEntry)
        {
            switch (inEntry.kind)
            {
                case ValueKind.Float: return new FloatProperty(inEntry.floatValue);
                case ValueKind.Bool: return new BoolProperty(inEntry.boolValue);
                // A null string becomes an empty string.
                case ValueKind.String: return new StringProperty(inEntry.stringValue ?? string.Empty);
                case ValueKind.Int: return new Property<int>(inEntry.intValue);
                case ValueKind.Range: return new RangeProperty(inEntry.rangeValue);
                default: return null;
            }
        }

        /// <summary>
        /// A new property of the same kind holding the same value.
        /// </summary>
        static protected IProperty CloneProperty(IProperty inProperty)
        {
            // Picks the property class from the value type so that the clone matches what
            // CreateProperty would make; int, and any type not listed, use Property<T> built for
            // that type.
            Type valueType = inProperty.ValueType;
            IProperty clone;
            if (valueType == typeof(float))
                clone = new FloatProperty();
            else if (valueType == typeof(bool))
                clone = new BoolProperty();
            else if (valueType == typeof(string))
                clone = new StringProperty();
            else if (valueType == typeof(Range))
                clone = new RangeProperty();
            else
                clone = (IProperty) Activator.CreateInstance(typeof(Property<>).MakeGenericType(valueType));
            clone.ObjectValue = inProperty.ObjectValue;
            return clone;
        }

        /// <summary>
        /// These are the five kinds that Serialize writes; any other value type returns false, and
        /// Serialize skips that property.
        /// </summary>
        static private bool TryGetKind(Type inValueType, out ValueKind outKind)
        {
            if (inValueType == typeof(float)) { outKind = ValueKind.Float; return true; }
            if (inValueType == typeof(bool)) { outKind = ValueKind.Bool; return true; }
            if (inValueType == typeof(string)) { outKind = ValueKind.String; return true; }
            if (inValueType == typeof(int)) { outKind = ValueKind.Int; return true; }
            if (inValueType == typeof(Range)) { outKind = ValueKind.Range; return true; }
            outKind = default(ValueKind);
            return false;
        }

        #endregion // Properties

        #region ISerializedObject

        /// <summary>
        /// A property value as written in a robot file.
        /// </summary>
        private struct SerializedEntry : ISerializedObject
        {
            public string key;
            public ValueKind kind;
            public float floatValue;
            public bool boolValue;
            public string stringValue;
            public int intValue;
            public Range rangeValue;

            public void Serialize(Serializer ioSerializer)
            {
                // The key and kind come before the value, so on reading, kind decides which single
                // field is filled from "value".
                ioSerializer.Serialize("key", ref key);
                ioSerializer.Enum("kind", ref kind);
                switch (kind)
                {
                    case ValueKind.Float: ioSerializer.Serialize("value", ref floatValue); break;
                    case ValueKind.Bool: ioSerializer.Serialize("value", ref boolValue); break;
                    case ValueKind.String: ioSerializer.Serialize("value", ref stringValue); break;
                    case ValueKind.Int: ioSerializer.Serialize("value", ref intValue); break;
                    case ValueKind.Range: ioSerializer.Object("value", ref rangeValue); break;
                }
            }
        }

        public virtual ushort Version { get { return 1; } }

        public virtual void Serialize(Serializer ioSerializer)
        {
            // One list serves both directions: it is built from the properties when writing and
            // filled by ObjectArray when reading.
            List<SerializedEntry> entries = null;
            if (ioSerializer.IsWriting)
            {
                entries = new List<SerializedEntry>();
                foreach (var (key, property) in pairs)
                {
                    ValueKind kind;
                    if (!TryGetKind(property.ValueType, out kind))
                        continue;

                    SerializedEntry entry = new SerializedEntry() { key = key, kind = kind };
                    object value = property.ObjectValue;
                    // kind came from this property's ValueType, so each cast expects the type that
                    // ValueType names.
                    switch (kind)
                    {
                        case ValueKind.Float: entry.floatValue = (float) value; break;
                        case ValueKind.Bool: entry.boolValue = (bool) value; break;
                        case ValueKind.String: entry.stringValue = (string) value; break;
                        case ValueKind.Int: entry.intValue = (int) value; break;
                        case ValueKind.Range: entry.rangeValue = (Range) value; break;
                    }
                    entries.Add(entry);
                }
            }

            ioSerializer.ObjectArray("props", ref entries);

            // Reading merges into the existing properties, which GetProperty first builds from the
            // inspector entries, so defaults remain for keys the file lacks. For example, with a
            // default speed of 2 and a file holding speed 5 and label "x", speed becomes 5 and
            // label is added.
            if (ioSerializer.IsReading && entries != null)
            {
                for (int i = 0; i < entries.Count; ++i)
                {
                    SerializedEntry entry = entries[i];
                    Entry asEntry = new Entry()
                    {
                        key = entry.key,
                        kind = entry.kind,
                        floatValue = entry.floatValue,
                        boolValue = entry.boolValue,
                        stringValue = entry.stringValue,
                        intValue = entry.intValue,
                        rangeValue = entry.rangeValue
                    };
                    IProperty property = GetProperty(entry.key);
                    IProperty read = CreateProperty(asEntry);
                    // If the saved kind's type differs from the current property's type, the
                    // current value stays and the saved value is dropped.
                    if (property == null)
                        Add(entry.key, read);
                    else if (property.ValueType == read.ValueType)
                        property.ObjectValue = read.ObjectValue;
                }
            }

            // Runs after "props" in both directions, so a subclass's own values are always read in
            // the order they were written.
            SerializeCustom(ioSerializer);
        }

        /// <summary>
        /// Reads or writes the properties of kinds this class does not know.
        /// </summary>
        protected virtual void SerializeCustom(Serializer ioSerializer)
        {
        }

        #endregion // ISerializedObject
    }
}
