/*
 * Holds the settings of one motor part: force, velocity, acceleration and braking times, angle
 * limits, flip, oscillate and return flags, and its controlling signals. Most settings are wrapped
 * in property objects, so callers can look them up by name through GetProperty. Serialize reads
 * and writes them under a versioned scheme in which each block depends on ObjectVersion. Older
 * saves are upgraded as they are read: a prefab string becomes a hash id, min and max become a
 * range, input lists become signals and useInputs becomes alwaysOn. CopyFrom takes over another
 * motor's state, and equality compares only identity and placement.
 */
using System;
using System.Collections.Generic;
using BeauData;
using BeauUtil;
using Lorbetor;
using Lorbetor.Materials;
using UnityEngine;
using UnityEngine.Serialization;
 
namespace Lorbetor
{
    /// <summary>
    /// Instance-specific data for motors.
    /// </summary>
    [Serializable]
    public class MotorData : IConfigurableData, IPartData, IRuntimeData, IEquatable<IPartData>, ISerializedObject, ISerializedVersion, IControllableData
    {
        #region Properties

        /// <summary>
        /// The name has no SerializeField attribute; it travels through Serialize under the "name"
        /// key and through CopyFrom.
        /// </summary>
        private StringProperty m_Name = new StringProperty(string.Empty);

        [SerializeField]
        private FloatProperty m_Force = new FloatProperty(0);

        [SerializeField]
        private FloatProperty m_MaxVelocity = new FloatProperty(0);

        /// <summary>
        /// The 0.2 second defaults for acceleration, deceleration and braking remain on a motor
        /// loaded from data older than version 11, because those keys are only read from version 11
        /// on.
        /// </summary>
        [SerializeField]
        private FloatProperty m_AccelerationTime = new FloatProperty(0.2f);

        [SerializeField]
        private FloatProperty m_DecelerationTime = new FloatProperty(0.2f);

        [SerializeField]
        private FloatProperty m_BrakeForce = new FloatProperty(0);

        [SerializeField]
        private FloatProperty m_BrakeTime = new FloatProperty(0.2f);
        
        [SerializeField]
        private BoolProperty m_IsFlipped = new BoolProperty(false);

        [SerializeField]
        private BoolProperty m_ReturnToOrigin = new BoolProperty(false);

        [SerializeField]
        private BoolProperty m_Oscillate = new BoolProperty(false);

        [SerializeField]
        private BoolProperty m_MapInputToAngle = new BoolProperty(false);

        /// <summary>
        /// The default limits span -45 to 45, and m_UseLimits decides whether they apply.
        /// </summary>
        [SerializeField]
        private RangeProperty m_Limits = new RangeProperty(new Range(-45, 45));

        /// <summary>
        /// Starts as true; data older than version 10 sets it to the inverse of the old "useInputs"
        /// flag.
        /// </summary>
        private BoolProperty m_AlwaysOn = new BoolProperty(true);
        /// <summary>
        /// On read, filled either from "signals" or from input lists upgraded out of older data.
        /// </summary>
        private ListProperty<SignalData> m_Signals = new ListProperty<SignalData>();
         
        #endregion // Properties

        /// <summary>
        /// Position
        /// </summary>
        public Vector3 position
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        /// <summary>
        /// Rotation
        /// </summary>
        public Quaternion rotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        /// <summary>
        /// Resizer size.
        /// </summary>
        public Vector3Int resizerSize
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        /// <summary>
        /// From version 13 this is stored directly; for older data Serialize derives it by hashing
        /// the saved prefab string.
        /// </summary>
        private int m_HashId;
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation;
        private Vector3Int m_Size;

        /// <summary>
        /// A plain bool rather than a property object, so GetProperty cannot reach it;
        /// FormerlySerializedAs keeps Unity data that was saved under the field name "useLimits".
        /// </summary>
        [SerializeField, FormerlySerializedAs("useLimits")]
        private bool m_UseLimits;

        #region IPartData

        /// <summary>
        /// Part hash id.
        /// </summary>
        public int hashId
        {
            get { return m_HashId; }
            set { m_HashId = value; }
        }

        /// <summary>
        /// Part name.
        /// </summary>
        public StringProperty name { get { return m_Name; } }

        #endregion // IPartData

        #region IRuntimeData

        /// <summary>
        /// Runtime part id.
        /// </summary>
        public uint runtimeId { get; }

        #endregion // IRuntimeData

        #region Accessors

        /// <summary>
        /// Robot data.
        /// </summary>
        public RobotData robot { get; set; }

        /// <summary>
        /// Motor force strength.
        /// </summary>
        public FloatProperty force { get { return m_Force; } }

        /// <summary>
        /// Max velocity.
        /// </summary>
        public FloatProperty maxVelocity { get { return m_MaxVelocity; } }

        /// <summary>
        /// Acceleration time in seconds.
        /// </summary>
        public FloatProperty accelerationTime { get { return m_AccelerationTime; } }

        /// <summary>
        /// Deceleration time in seconds.
        /// </summary>
        public FloatProperty decelerationTime { get { return m_DecelerationTime; } }

        /// <summary>
        /// Braking force.
        /// </summary>
        public FloatProperty brakeForce { get { return m_BrakeForce; } }

        /// <summary>
        /// Time to spend braking.
        /// </summary>
        public FloatProperty brakeTime { get { return m_BrakeTime; } }
        
        /// <summary>
        /// If this motor is flipped.
        /// </summary>
        public BoolProperty isFlipped { get { return m_IsFlipped; } }

        /// <summary>
        /// If this motor should return to it's origin angle when not in use.
        /// </summary>
        public BoolProperty returnToOrigin { get { return m_ReturnToOrigin; } }

        /// <summary>
        /// Create oscillation behavior between the min and max angles.
        /// </summary>
        public BoolProperty oscillate { get { return m_Oscillate; } }

        /// <summary>
        /// Map input to angle.
        /// </summary>
        public BoolProperty mapInputToAngle { get { return m_MapInputToAngle; } }
         
        /// <summary>
        /// Use angle limits or not.
        /// </summary>
        public bool useLimits { get { return m_UseLimits; } }

        /// <summary>
        /// Angle limits.
        /// </summary>
        public RangeProperty limits { get { return m_Limits; } }

        /// <summary>
        /// If this motor is always on.
        /// </summary>
        public BoolProperty alwaysOn { get { return m_AlwaysOn; } }
        
        /// <summary>
        /// Signals controlling this motor.
        /// </summary>
        public ListProperty<SignalData> signals { get { return m_Signals; } }

        #endregion // Accessors

        #region ISerializedVersion

        /// <summary>
        /// The current save format version; every versioned branch in Serialize compares against
        /// numbers up to this one.
        /// </summary>
        public ushort Version { get { return 13; } }

        #endregion // ISerializedVersion

        #region IConfigurableData

        /// <inheritdoc/>
        public IConfigurableData properties { get { return this; } }

        /// <summary>
        /// Returns this same instance through its IControllableData view.
        /// </summary>
        public IControllableData controllable { get { return this; } }
        /// <inheritdoc/>
        IProperty IConfigurableData.GetProperty(string inKey)
        {
            // The keys are the public accessor names taken through nameof, so renaming an accessor
            // changes the string callers must pass; an unknown key returns null.
            switch (inKey)
            {
                case nameof(name): return m_Name;
                case nameof(force): return m_Force;
                case nameof(maxVelocity): return m_MaxVelocity;
                case nameof(accelerationTime): return m_AccelerationTime;
                case nameof(decelerationTime): return m_DecelerationTime;
                case nameof(brakeForce): return m_BrakeForce;
                case nameof(brakeTime): return m_BrakeTime;
                case nameof(isFlipped): return m_IsFlipped;
                case nameof(returnToOrigin): return m_ReturnToOrigin;
                case nameof(oscillate): return m_Oscillate;
                case nameof(mapInputToAngle): return m_MapInputToAngle;
                case nameof(limits): return m_Limits;
                case nameof(alwaysOn): return m_AlwaysOn;
            }

            return null;
        }

        /// <inheritdoc/>
        void IConfigurableData.CopyFrom(IConfigurableData inData)
        {
            // Only accepts a MotorData; any other implementation fails the cast with an
            // InvalidCastException.
            CopyFrom((MotorData) inData);
        }

        #endregion // IConfigurableData

        #region ISerializable

        public void Serialize(BeauData.Serializer ioSerializer)
        {
            // From version 13 the hash id is saved as "id"; older data stored a prefab string
            // under "prefab" instead.
            if (ioSerializer.ObjectVersion >= 13)
                ioSerializer.Serialize("id", ref m_HashId);
            else
            {
                string prefabId = null;
                ioSerializer.Serialize("prefab", ref prefabId);
                // Animator.StringToHash turns the old prefab string into the same int form that
                // newer data stores under "id".
                m_HashId = UnityEngine.Animator.StringToHash(prefabId);
            }

            // Position and rotation go through Upgrade helpers that change their stored format at
            // version 9.
            SerializedVector3.Upgrade(ioSerializer, 9, "pos", ref m_LocalPosition);
            SerializedQuaternion.Upgrade(ioSerializer, 9, "rot", ref m_LocalRotation);
            ioSerializer.FloatProperty("force", m_Force);
            ioSerializer.FloatProperty("vel", m_MaxVelocity);
            ioSerializer.BoolProperty("flip", m_IsFlipped);

            // Data before version 12 has a "freeSpin" flag, which is read into a local and not
            // kept.
            if (ioSerializer.ObjectVersion < 12)
            {
                bool freeSpin = false;
                ioSerializer.Serialize("freeSpin", ref freeSpin);
            }
            ioSerializer.Serialize("limit", ref m_UseLimits);

            // Before version 8 the limits were two floats, "min" and "max", combined into a Range
            // only when reading; for example, min -30 and max 60 give Range(-30, 60).
            if (ioSerializer.ObjectVersion < 8)
            {
                float min = 0, max = 0;
                ioSerializer.Serialize("min", ref min);
                ioSerializer.Serialize("max", ref max);

                if (ioSerializer.IsReading)
                    m_Limits.Value = new Range(min, max);
            }
            else
                ioSerializer.ObjectProperty("limits", m_Limits);

            // Stepping fields from data before version 7 are read into locals and dropped.
            if (ioSerializer.ObjectVersion < 7)
            {
                bool tmp = false;
                ioSerializer.Serialize("step", ref tmp);
                float incr = 0;
                ioSerializer.Serialize("stepIncr", ref incr);
            }

            // Before version 10, control came from an input list, which InputData.Upgrade turns
            // into entries of m_Signals when reading.
            if (ioSerializer.ObjectVersion < 10)
            {
                List<InputData> inputs = null;
                ioSerializer.ObjectArray("inputs", ref inputs);
                if (ioSerializer.IsReading && inputs != null)
                    InputData.Upgrade(inputs, m_Signals);
            }

            ioSerializer.BoolProperty("return", m_ReturnToOrigin);

            {
                // Keeps the current name so that a missing or empty "name" in the data cannot
                // erase it; a motor named "Arm" that reads version 1 data or an empty string still
                // ends up named "Arm".
                var oldName = m_Name.Value;

                if (ioSerializer.ObjectVersion >= 2)
                    ioSerializer.StringProperty("name", m_Name);

                if (string.IsNullOrEmpty(m_Name.Value))
                    m_Name.Value = oldName;
            }

            // Old data stored "useInputs", which has the opposite sense of alwaysOn: useInputs
            // true gives alwaysOn false, and useInputs false gives alwaysOn true.
            if (ioSerializer.ObjectVersion < 10)
            {
                bool tmp = false;
                ioSerializer.Serialize("useInputs", ref tmp);
                m_AlwaysOn.Value = !tmp;
            }

            // From version 4 the data carries bounds, which are read into a local through a
            // version 9 format upgrade and not stored on the motor.
            if (ioSerializer.ObjectVersion >= 4)
            {
                Bounds bounds = default(Bounds);
                SerializedBounds.Upgrade(ioSerializer, 9, "bounds", ref bounds);
            }

            if (ioSerializer.ObjectVersion >= 5)
                ioSerializer.BoolProperty("mapInputToAngle", m_MapInputToAngle);

            if (ioSerializer.ObjectVersion >= 6)
                ioSerializer.BoolProperty("oscillate", m_Oscillate);

            if (ioSerializer.ObjectVersion >= 10)
            {
                // From version 10 the alwaysOn flag is stored under the key "useSignals", so that
                // key name and the property's meaning differ.
                ioSerializer.BoolProperty("useSignals", m_AlwaysOn);
                List<SignalData> signals = null;
                // The signals are copied into a plain List for writing, because ObjectArray works
                // on a List passed by ref; after reading, SetRange puts the loaded entries back
                // into the property.
                if (ioSerializer.IsWriting)
                    signals = new List<SignalData>(m_Signals);
                ioSerializer.ObjectArray("signals", ref signals);
                if (ioSerializer.IsReading)
                    m_Signals.SetRange(signals);
            }

            // The acceleration, deceleration and braking settings exist only from version 11;
            // older data leaves their defaults in place.
            if (ioSerializer.ObjectVersion >= 11)
            {
                ioSerializer.FloatProperty("accelerationTime", m_AccelerationTime);
                ioSerializer.FloatProperty("decelerationTime", m_DecelerationTime);
                ioSerializer.FloatProperty("brakeForce", m_BrakeForce);
                ioSerializer.FloatProperty("brakeTime", m_BrakeTime);
            }
        }

        #endregion // ISerializable

        /// <summary>
        /// Copies all data from the given MotorData source.
        /// </summary>
        public void CopyFrom(MotorData inData)
        {
            // Identity and placement are assigned directly, while the tuning values below are
            // copied property by property.
            m_HashId = inData.m_HashId;
            m_LocalPosition = inData.m_LocalPosition;
            m_LocalRotation = inData.m_LocalRotation;

            // An empty source name leaves this motor's name unchanged, following the same rule
            // Serialize uses when loading.
            if (!string.IsNullOrEmpty(inData.m_Name.Value))
                m_Name.Value = inData.m_Name.Value;

            m_Force.CopyReadValue(inData.m_Force);
            m_MaxVelocity.CopyReadValue(inData.m_MaxVelocity);
            m_AccelerationTime.CopyReadValue(inData.m_AccelerationTime);
            m_DecelerationTime.CopyReadValue(inData.m_DecelerationTime);
            m_BrakeForce.CopyReadValue(inData.m_BrakeForce);
            m_BrakeTime.CopyReadValue(inData.m_BrakeTime);
            m_IsFlipped.CopyReadValue(inData.m_IsFlipped);
            m_ReturnToOrigin.CopyReadValue(inData.m_ReturnToOrigin);
            m_Oscillate.CopyReadValue(inData.m_Oscillate);
            m_MapInputToAngle.CopyReadValue(inData.m_MapInputToAngle);
            // m_UseLimits is a plain bool, so it is assigned rather than copied through a
            // property.
            m_UseLimits = inData.m_UseLimits;
            m_Limits.CopyReadValue(inData.limits);
            m_AlwaysOn.CopyReadValue(inData.alwaysOn);
            // The list is cleared before refilling, so afterwards it holds exactly the source's
            // signals and none of the earlier ones.
            m_Signals.Clear();
            m_Signals.AddRange(inData.m_Signals);
        }

        #region IEquatable

        /// <inheritdoc/>
        bool IEquatable<IPartData>.Equals(IPartData inOther)
        {
            // Compares runtime id, part hash, position, rotation and resizer size only, so two
            // motors with different force or limits but the same placement compare equal; inOther
            // must also implement IRuntimeData for the cast to succeed.
            return runtimeId == ((IRuntimeData) inOther).runtimeId
                && hashId == inOther.hashId
                && position == inOther.position
                && rotation == inOther.rotation
                && resizerSize == inOther.resizerSize;
        }

        #endregion // IEquatable

        /// <summary>
        /// Fixed values for every motor: all mass variants, the default paint theme, no texture
        /// material (Guid.Empty), and a new empty override object on every read.
        /// </summary>
        public MassVariantTag massVariantTag => MassVariantTag.All;
        public string ThemeId => MaterialDatabase.DefaultPaintThemeGUID;
        public Guid TextureMaterialId => Guid.Empty;
        public LorbetorMaterialOverrideData MaterialOverrideData => new LorbetorMaterialOverrideData();
    }
}
