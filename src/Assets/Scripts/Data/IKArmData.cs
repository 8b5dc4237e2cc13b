/*
 * Holds the saved state of an IK arm part: an id hash, local position, rotation, resizer size, a
 * force value, a signals toggle and a list of signals. Serialize reads and writes all of these
 * through one BeauData serializer, branching on the stored object version so older saves still
 * load. Versions below 4 stored a prefab path that is turned into the hash, and versions below 2
 * stored inputs that are converted into signals. The class returns itself as its controllable data
 * and fixed defaults for theme, material and mass.
 */
using BeauData;
using System;
using System.Collections.Generic;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor {
    [Serializable, Obsolete]
    public class IKArmData : IPartData, ISerializedObject, ISerializedVersion, IControllableData, IEquatable<IPartData> {
        private int m_HashId;

        public string name = string.Empty;
        public float force;
        private BoolProperty m_UseSignals = new BoolProperty(false);
        
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation;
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

        /// <summary>
        /// Get-only with no assignment in this class, so it keeps the default of zero here.
        /// </summary>
        public uint runtimeId { get; }

        public RobotData robot { get; set; }

        #endregion // Data

        #region Runtime Data

        public BoolProperty useSignals {
            get { return m_UseSignals; }
        }

        public ListProperty<SignalData> signals {
            get { return m_Signals; }
        }

        #endregion // Runtime Data

        #region IPartData

        public IConfigurableData properties {
            get { return null; }
        }

        public IControllableData controllable {
            get { return this; }
        }

        public string ThemeId {
            get { return Lorbetor.Materials.MaterialDatabase.DefaultPaintThemeGUID; }
        }

        public Guid TextureMaterialId {
            get { return Guid.Empty; }
        }

        public LorbetorMaterialOverrideData MaterialOverrideData {
            // A new instance is built on every access, so changes made to the returned object are
            // not kept.
            get { return new LorbetorMaterialOverrideData(); }
        }

        public MassVariantTag massVariantTag {
            get { return MassVariantTag.None; }
        }

        #endregion // IPartData

        #region ISerializedObject

        public ushort Version { get { return 4; } }

        public void Serialize(Serializer ioSerializer) {
            // From version 4 the hash is stored directly; older data stored a prefab path, which
            // Animator.StringToHash turns into the same integer form.
            if (ioSerializer.ObjectVersion >= 4) {
                ioSerializer.Serialize("id", ref m_HashId);
            } else {
                string path = null;
                ioSerializer.Serialize("prefab", ref path);
                m_HashId = Animator.StringToHash(path);
            }

            SerializedVector3.Upgrade(ioSerializer, 2, "pos", ref m_LocalPosition);
            SerializedQuaternion.Upgrade(ioSerializer, 2, "rot", ref m_LocalRotation);

            // The bounds go through a local that is then dropped, so saves write a default Bounds
            // and loaded bounds are ignored.
            Bounds bounds = default(Bounds);
            SerializedBounds.Upgrade(ioSerializer, 2, "bounds", ref bounds);

            ioSerializer.Serialize("force", ref force);
            ioSerializer.BoolProperty("useInputs", m_UseSignals);
            if (ioSerializer.ObjectVersion >= 2) {
                // ObjectArray takes a plain List by ref, so on writing the signals are copied into
                // one first.
                List<SignalData> readList = null;
                if (ioSerializer.IsWriting) {
                    readList = new List<SignalData>(m_Signals);
                }
                ioSerializer.ObjectArray("signals", ref readList);
                if (ioSerializer.IsReading) {
                    // On reading, the list that ObjectArray filled is handed back into the signals
                    // property.
                    m_Signals.SetRange(readList);
                }
            } else {
                // Data older than version 2 kept InputData under "inputs"; a missing array leaves
                // the signals untouched.
                List<InputData> inputs = null;
                ioSerializer.ObjectArray("inputs", ref inputs);

                if (ioSerializer.IsReading && inputs != null) {
                    InputData.Upgrade(inputs, m_Signals);
                }
            }
        }

        #endregion // ISerializedObject

        #region IEquatable

        /// <summary>
        /// Only reachable through IEquatable&lt;IPartData&gt;; name, force and signals are not
        /// compared.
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
