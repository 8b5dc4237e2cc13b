/*
 * Holds the saved and editable state of a grabber part: an id hash, its local placement and
 * resizer size, a name, a grip force, a hold-to-grab flag and signal bindings. Serialize adds
 * fields step by step with the record version, so each key is read only from records new enough to
 * contain it, and legacy input lists are turned into signals. The object serves as its own
 * configurable and controllable view, and CopyFrom pushes one grabber's settings into another.
 */
using BeauData;
using BeauUtil;
using System;
using System.Collections.Generic;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor {
    [Serializable]
    public class GrabberData : IPartData, ISerializedObject, ISerializedVersion, IControllableData, IConfigurableData, IEquatable<IPartData> {
        private int m_HashId;

        private StringProperty m_Name = new StringProperty(string.Empty);
        /// <summary>
        /// Starts at 0 and is stored under "force" in every record version.
        /// </summary>
        [SerializeField] private FloatProperty m_Force = new FloatProperty(0f);
        [SerializeField] private BoolProperty m_HoldToGrab = new BoolProperty(false);

        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation;
        /// <summary>
        /// No Serialize branch stores a size for grabbers, so this holds only what is assigned
        /// through resizerSize.
        /// </summary>
        private Vector3Int m_Size;
        private ListProperty<SignalData> m_Signals = new ListProperty<SignalData>();

        #region Data

        public int hashId {
            get { return m_HashId; }
            set { m_HashId = value; }
        }

        public Vector3 position {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion rotation {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3Int resizerSize {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public StringProperty name {
            get { return m_Name; }
        }

        public uint runtimeId { get; }

        public RobotData robot { get; set; }

        #endregion // Data

        #region Runtime Data

        public FloatProperty force {
            get { return m_Force; }
        }

        public BoolProperty holdToGrab {
            get { return m_HoldToGrab; }
        }

        public ListProperty<SignalData> signals {
            get { return m_Signals; }
        }

        #endregion // Runtime Data

        #region IPartData

        public IConfigurableData properties {
            get { return this; }
        }

        public IControllableData controllable {
            get { return this; }
        }

        /// <summary>
        /// Fixed defaults: no paint theme, texture material or mass variant of its own, and
        /// MaterialOverrideData builds a new empty instance on every read.
        /// </summary>
        public string ThemeId {
            get { return Lorbetor.Materials.MaterialDatabase.DefaultPaintThemeGUID; }
        }

        public Guid TextureMaterialId {
            get { return Guid.Empty; }
        }

        public LorbetorMaterialOverrideData MaterialOverrideData {
            get { return new LorbetorMaterialOverrideData(); }
        }

        public MassVariantTag massVariantTag {
            get { return MassVariantTag.None; }
        }

        #endregion // IPartData

        #region ISerializedObject

        public ushort Version { get { return 6; } }

        public void Serialize(Serializer ioSerializer) {
            // From version 6 the hash is stored directly. Older records hold a path string, which
            // is hashed with Animator.StringToHash.
            if (ioSerializer.ObjectVersion >= 6) {
                ioSerializer.Serialize("id", ref m_HashId);
            } else {
                string path = null;
                ioSerializer.Serialize("prefab", ref path);
                m_HashId = Animator.StringToHash(path);
            }

            // The placement upgrade helpers take 4 as their format threshold.
            SerializedVector3.Upgrade(ioSerializer, 4, "pos", ref m_LocalPosition);
            SerializedQuaternion.Upgrade(ioSerializer, 4, "rot", ref m_LocalRotation);
            ioSerializer.FloatProperty("force", m_Force);
            // Records before version 4 keep inputs as InputData entries. These are turned into
            // signal bindings by InputData.Upgrade, which clears m_Signals first.
            if (ioSerializer.ObjectVersion < 4) {
                bool useInputs = false;
                ioSerializer.Serialize("useInputs", ref useInputs);
                List<InputData> inputs = null;
                ioSerializer.ObjectArray("inputs", ref inputs);

                if (ioSerializer.IsReading && inputs != null) {
                    InputData.Upgrade(inputs, m_Signals);
                }
            }

            // Keys appear by version: hold from 2, name from 3 and signals from 5. Example: a
            // version-3 record yields the id from its prefab path, then force, signals converted
            // from inputs, hold and name. A version-4 record has neither inputs nor signals, so
            // m_Signals keeps its current contents.
            if (ioSerializer.ObjectVersion >= 2) {
                ioSerializer.BoolProperty("hold", m_HoldToGrab);
            }

            if (ioSerializer.ObjectVersion >= 3) {
                ioSerializer.StringProperty("name", m_Name);
            }

            if (ioSerializer.ObjectVersion >= 5) {
                // ObjectArray needs a plain List by reference, so the signals are copied out on
                // write, and on read the list that was filled replaces the property's contents.
                List<SignalData> readList = null;
                if (ioSerializer.IsWriting) {
                    readList = new List<SignalData>(m_Signals);
                }
                ioSerializer.ObjectArray("signals", ref readList);
                if (ioSerializer.IsReading) {
                    m_Signals.SetRange(readList);
                }
            }
        }

        #endregion // ISerializedObject

        #region Utils

        public void CopyFrom(GrabberData inData) {
            m_HashId = inData.m_HashId;
            m_LocalPosition = inData.m_LocalPosition;
            m_LocalRotation = inData.m_LocalRotation;
            // An empty source name keeps this grabber's current name.
            if (!string.IsNullOrEmpty(inData.m_Name.Value)) {
                name.Value = inData.name.Value;
            }
            // Force and hold are copied through CopyReadValue, and the signal list is cleared and
            // refilled to match the source exactly.
            force.CopyReadValue(inData.force);
            holdToGrab.CopyReadValue(inData.holdToGrab);
            m_Signals.Clear();
            m_Signals.AddRange(inData.m_Signals);
        }

        #endregion // Utils

        #region IConfigurableData

        /// <summary>
        /// Only name and force are configurable; every other key, including hold, returns null.
        /// </summary>
        IProperty IConfigurableData.GetProperty(string inKey) {
            switch (inKey) {
                case "name": return m_Name;
                case "force": return m_Force;
                default: return null;
            }
        }

        void IConfigurableData.CopyFrom(IConfigurableData inData) {
            // Throws InvalidCastException when it is given data that is not a grabber's.
            CopyFrom((GrabberData) inData);
        }

        #endregion // IConfigurableData

        #region IEquatable

        /// <summary>
        /// Covers identity and placement only, not force, name, hold mode or signals. Unity's
        /// vector and quaternion == operators are tolerance-based.
        /// </summary>
        bool IEquatable<IPartData>.Equals(IPartData inOther) {
            return runtimeId == inOther.runtimeId
                && hashId == inOther.hashId
                && position == inOther.position
                && rotation == inOther.rotation
                && resizerSize == inOther.resizerSize;
        }

        #endregion // IEquatable
    }
}
