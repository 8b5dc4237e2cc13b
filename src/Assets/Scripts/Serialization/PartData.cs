/*
 * Holds the saved state of one part and reads and writes it through a BeauData Serializer under
 * short keys. The properties wrap private fields because Serialize passes those fields by ref.
 * There are two comparisons: the IEquatable one matches only identity and placement, including the
 * runtime id, while DataEquals also compares mass, theme, properties, signals and paint but
 * ignores the runtime id. MaterialOverrideData is kept non-null both by its setter and after
 * reading, so comparisons can use it without a check.
 */
using System;
using BeauData;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Saved state of one part of a robot: which part, where, its size, properties, signals and paint.
    /// </summary>
    [Serializable]
    public class PartData : IPartData, IRuntimeData, IEquatable<IPartData>, ISerializedObject, ISerializedVersion
    {
        private int m_HashId;
        private Vector3 m_Position;
        /// <summary>
        /// Starts at identity, since a default Quaternion struct is not a valid rotation.
        /// </summary>
        private Quaternion m_Rotation = Quaternion.identity;
        private Vector3Int m_ResizerSize;
        private uint m_RuntimeId;
        /// <summary>
        /// Stays null for parts without editable properties; DataEquals counts two nulls as equal
        /// and a null against a value as a difference.
        /// </summary>
        private ConfigurablePropertiesDataSum m_Properties;
        private ControllableData m_Controllable;
        private string m_ThemeId;
        /// <summary>
        /// Never null: the setter turns null into a new instance, and Serialize does the same after
        /// reading. DataEquals relies on this when it calls DataEquals on this field without a
        /// check.
        /// </summary>
        private LorbetorMaterialOverrideData m_MaterialOverrideData = new LorbetorMaterialOverrideData();
        /// <summary>
        /// Stays Invalid until it is set or read from a file.
        /// </summary>
        private MassVariantTag m_MassVariantTag = MassVariantTag.Invalid;

        #region IPartData

        public int hashId
        {
            get { return m_HashId; }
            set { m_HashId = value; }
        }

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Quaternion rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        public Vector3Int resizerSize
        {
            get { return m_ResizerSize; }
            set { m_ResizerSize = value; }
        }

        public uint runtimeId
        {
            get { return m_RuntimeId; }
            set { m_RuntimeId = value; }
        }

        /// <summary>
        /// Editable properties, if the part has any.
        /// </summary>
        public ConfigurablePropertiesDataSum properties
        {
            get { return m_Properties; }
            set { m_Properties = value; }
        }

        /// <summary>
        /// Signals, if the part is controllable.
        /// </summary>
        public ControllableData controllable
        {
            get { return m_Controllable; }
            set { m_Controllable = value; }
        }

        /// <summary>
        /// These explicit members hand the same objects to IPartData callers as the interface
        /// types. Code that uses PartData directly gets the concrete types with setters.
        /// </summary>
        IConfigurableData IPartData.properties { get { return m_Properties; } }

        IControllableData IPartData.controllable { get { return m_Controllable; } }

        /// <summary>
        /// Guid of the paint theme on the part.
        /// </summary>
        public string ThemeId
        {
            get { return m_ThemeId; }
            set { m_ThemeId = value; }
        }

        /// <summary>
        /// Colors and pattern painted over the theme.
        /// </summary>
        public LorbetorMaterialOverrideData MaterialOverrideData
        {
            get { return m_MaterialOverrideData; }
            set { m_MaterialOverrideData = value ?? new LorbetorMaterialOverrideData(); }
        }

        public MassVariantTag massVariantTag
        {
            get { return m_MassVariantTag; }
            set { m_MassVariantTag = value; }
        }

        #endregion // IPartData

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("id", ref m_HashId);
            SerializedVector3.Upgrade(ioSerializer, 1, "pos", ref m_Position);
            SerializedQuaternion.Upgrade(ioSerializer, 1, "rot", ref m_Rotation);

            ioSerializer.Serialize("size", ref m_ResizerSize);
            // Properties and signals may be absent for a part, so these may hold null after
            // reading.
            ioSerializer.Object("props", ref m_Properties);
            ioSerializer.Object("ctrl", ref m_Controllable);
            ioSerializer.Serialize("theme", ref m_ThemeId);
            ioSerializer.Object("material", ref m_MaterialOverrideData);
            // Restores the non-null rule when the file has no usable material entry.
            if (m_MaterialOverrideData == null)
                m_MaterialOverrideData = new LorbetorMaterialOverrideData();
            ioSerializer.Enum("mass", ref m_MassVariantTag);
        }

        #endregion // ISerializedObject

        #region IEquatable

        /// <summary>
        /// Checks only the runtime id, the part hash and the placement; properties, signals, theme,
        /// paint and mass are ignored. It is explicit, so it is only reached through an
        /// IEquatable&lt;IPartData&gt; reference.
        /// </summary>
        bool IEquatable<IPartData>.Equals(IPartData inOther)
        {
            return inOther != null
                && runtimeId == inOther.runtimeId
                && hashId == inOther.hashId
                && position == inOther.position
                && rotation == inOther.rotation
                && resizerSize == inOther.resizerSize;
        }

        #endregion // IEquatable

        /// <summary>
        /// If the other data holds the same part in the same state (runtime id aside).
        /// </summary>
        public bool DataEquals(IPartData inOther)
        {
            // The plain fields are compared first, through the interface. ThemeId uses string
            // equality, so two null themes match.
            if (inOther == null || hashId != inOther.hashId || position != inOther.position || rotation != inOther.rotation
                || resizerSize != inOther.resizerSize || massVariantTag != inOther.massVariantTag || ThemeId != inOther.ThemeId)
                return false;

            // When the other object is a different IPartData implementation, only the interface
            // fields above are compared and the result is true.
            PartData other = inOther as PartData;
            if (other == null)
                return true;

            // Both sides must agree on having properties (and signals below) before the nested
            // DataEquals is called. For example, null against a value returns false without any
            // call.
            if ((m_Properties == null) != (other.m_Properties == null) || (m_Properties != null && !m_Properties.DataEquals(other.m_Properties)))
                return false;
            if ((m_Controllable == null) != (other.m_Controllable == null) || (m_Controllable != null && !m_Controllable.DataEquals(other.m_Controllable)))
                return false;
            return m_MaterialOverrideData.DataEquals(other.m_MaterialOverrideData);
        }
    }
}
