/*
 * Keeps a per-entity table of named bool, int, float and string values that scripts read through
 * queries and write through actions. The table is built lazily from the four inspector arrays the
 * first time StartExecuting, a query or an action touches it. StopExecuting throws the table away,
 * so the next run starts again from those arrays. Setters raise the defined and changed triggers
 * on the owning entity only when a value is new or differs. The persistence provider copies the
 * live table into and out of a CustomData snapshot.
 */
using BeauData;
using BeauUtil;
using RuleScript;
using RuleScript.Codegen;
using RuleScript.Data;
using RuleScript.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Logic/RS Variable Table")]
    [RSComponent("var-table")]
    public sealed class RSVariableTable : RSComponent, IRSCustomPersistDataProvider
    {
        /// <summary>
        /// Trigger ids that the actions below raise on the owning entity; both pass the affected
        /// variable name as their string argument.
        /// </summary>
        public static class Triggers
        {
            [RSTrigger("var-table:on-variable-defined", Name = "Logic/Variable Table/On Variable Defined", Description = "Triggers when a new variable is defined", ParameterType = typeof(string), ParameterName = "Variable Name")]
            static public readonly RSTriggerId OnDefined;
            [RSTrigger("var-table:on-variable-changed", Name = "Logic/Variable Table/On Variable Changed", Description = "Triggers when a variable's value is changed", ParameterType = typeof(string), ParameterName = "Variable Name")]
            static public readonly RSTriggerId OnChanged;
        }

        #region Persistence

        /// <summary>
        /// Snapshot of the live variable table used for saving and restoring, serialized as one
        /// object map under the "values" key.
        /// </summary>
        private class CustomData : IRSCustomPersistData, ISerializedObject, ICopyCloneable<IRSCustomPersistData>, ISerializedVersion
        {
            public Dictionary<string, RSValue> Values;

            #region Serialization

            ushort ISerializedVersion.Version { get { return 1; } }

            void ISerializedObject.Serialize(Serializer ioSerializer)
            {
                ioSerializer.ObjectMap("values", ref Values);
            }

            #endregion // Serialization

            #region ICopyCloneable

            /// <summary>
            /// Returns a new CustomData whose map is produced from this one's by CloneUtils.Clone.
            /// </summary>
            IRSCustomPersistData ICopyCloneable<IRSCustomPersistData>.Clone()
            {
                return new CustomData()
                {
                    Values = CloneUtils.Clone(Values)
                };
            }

            /// <summary>
            /// Casts inClone directly, so it must be a CustomData; its map is copied into this
            /// object's field through CloneUtils.CopyFrom.
            /// </summary>
            void ICopyCloneable<IRSCustomPersistData>.CopyFrom(IRSCustomPersistData inClone)
            {
                CustomData cloneData = (CustomData)inClone;
                CloneUtils.CopyFrom(ref Values, cloneData.Values);
            }

            #endregion // ICopyCloneable
        }

        #endregion // Persistence

        [Serializable]
        private struct BoolDecl
        {
            public string Key;
            public bool Value;
        }

        [Serializable]
        private struct IntDecl
        {
            public string Key;
            public int Value;
        }

        [Serializable]
        private struct FloatDecl
        {
            public string Key;
            public float Value;
        }

        [Serializable]
        private struct StringDecl
        {
            public string Key;
            public string Value;
        }

        /// <summary>
        /// Inspector seeds for the table. Keys must be unique across all four arrays, because
        /// PopulateTableWithInitialVars inserts them with Dictionary.Add, which throws on a
        /// duplicate key.
        /// </summary>
        [SerializeField, Tooltip("Boolean variables"), KeyValuePair]
        private BoolDecl[] m_InitialBools = null;

        [SerializeField, Tooltip("Integer variables"), KeyValuePair]
        private IntDecl[] m_InitialInts = null;

        [SerializeField, Tooltip("Float variables"), KeyValuePair]
        private FloatDecl[] m_InitialFloats = null;

        [SerializeField, Tooltip("String variables"), KeyValuePair]
        private StringDecl[] m_InitialStrings = null;

        /// <summary>
        /// Live table. It stays null until GetTable builds it or persisted data is restored into
        /// it, and StopExecuting resets it to null.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, RSValue> m_CurrentValues = null;

        #region ScriptComponent

        public override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Makes sure the table exists once execution starts; it is seeded from the inspector
        /// arrays unless persisted data was restored into it first.
        /// </summary>
        public override void StartExecuting()
        {
            base.StartExecuting();
            GetTable();
        }

        /// <summary>
        /// Drops all runtime values. The next GetTable call rebuilds from the inspector arrays, so
        /// changes made while executing are lost unless GetCustomPersistData captured them
        /// beforehand.
        /// </summary>
        public override void StopExecuting()
        {
            m_CurrentValues.Clear();
            m_CurrentValues = null;

            base.StopExecuting();
        }

        #endregion // ScriptComponent

        /// <summary>
        /// Every query and action goes through this, so the table is created on demand even before
        /// StartExecuting. Once m_CurrentValues is non-null, including after a restore, the
        /// inspector arrays are not applied again.
        /// </summary>
        private Dictionary<string, RSValue> GetTable()
        {
            if (m_CurrentValues == null)
            {
                PopulateTableWithInitialVars();
            }

            return m_CurrentValues;
        }

        /// <summary>
        /// Adds bools, then ints, then floats, then strings, and skips null arrays. A repeated key
        /// makes Add throw partway through, leaving a partly filled table.
        /// </summary>
        private void PopulateTableWithInitialVars()
        {
            // The dictionary is presized to the total seed count; for example, 2 bools and 3
            // strings give a capacity of 5.
            m_CurrentValues = new Dictionary<string, RSValue>(CountInitialVars());

            if (m_InitialBools != null)
            {
                foreach(var var in m_InitialBools)
                {
                    m_CurrentValues.Add(var.Key, RSValue.FromBool(var.Value));
                }
            }

            if (m_InitialInts != null)
            {
                foreach (var var in m_InitialInts)
                {
                    m_CurrentValues.Add(var.Key, RSValue.FromInt(var.Value));
                }
            }

            if (m_InitialFloats != null)
            {
                foreach (var var in m_InitialFloats)
                {
                    m_CurrentValues.Add(var.Key, RSValue.FromFloat(var.Value));
                }
            }

            if (m_InitialStrings != null)
            {
                foreach (var var in m_InitialStrings)
                {
                    m_CurrentValues.Add(var.Key, RSValue.FromString(var.Value));
                }
            }

        }

        private int CountInitialVars()
        {
            int count = 0;
            if (m_InitialBools != null) count += m_InitialBools.Length;
            if (m_InitialInts != null) count += m_InitialInts.Length;
            if (m_InitialFloats != null) count += m_InitialFloats.Length;
            if (m_InitialStrings != null) count += m_InitialStrings.Length;
            return count;
        }

        #region Queries

        [RSQuery("var-table:is-defined", Name = "Logic/Variable Table/Is Variable Defined", Description = "Returns if a variable with the given name is defined")]
        public bool IsDefined([RSParameter("Name")] string inVarName)
        {
            return GetTable().ContainsKey(inVarName);
        }

        /// <summary>
        /// The stored value's type is not checked: a name holding another type is still read
        /// through AsBool. Only a missing name yields the default.
        /// </summary>
        [RSQuery("var-table:get-bool", Name = "Logic/Variable Table/Get Bool", Description = "Returns the boolean variable with the given name, or the default if it doesn't exist")]
        public bool GetBool([RSParameter("Name")] string inVarName, [RSParameter("Default Value")] bool inbDefaultValue = false)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
                return inbDefaultValue;

            return value.AsBool;
        }

        [RSQuery("var-table:get-int", Name = "Logic/Variable Table/Get Int", Description = "Returns the integer variable with the given name, or the default if it doesn't exist")]
        public int GetInt([RSParameter("Name")] string inVarName, [RSParameter("Default Value")] int inDefaultValue = 0)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
                return inDefaultValue;

            return value.AsInt;
        }

        [RSQuery("var-table:get-float", Name = "Logic/Variable Table/Get Float", Description = "Returns the float variable with the given name, or the default if it doesn't exist")]
        public float GetFloat([RSParameter("Name")] string inVarName, [RSParameter("Default Value")] float inDefaultValue = 0)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
                return inDefaultValue;

            return value.AsFloat;
        }

        [RSQuery("var-table:get-string", Name = "Logic/Variable Table/Get String", Description = "Returns the string variable with the given name, or the default if it doesn't exist")]
        public string GetString([RSParameter("Name")] string inVarName, [RSParameter("Default Value")] string inDefaultValue = null)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
                return inDefaultValue;

            return value.AsString;
        }

        #endregion // Queries

        #region Actions

        /// <summary>
        /// Deleting raises only OnChanged, with no separate deletion trigger, and only when the
        /// name was present; deleting an unknown name does nothing.
        /// </summary>
        [RSAction("var-table:delete-var", Name = "Logic/Variable Table/Delete Variable", Description = "Deletes the variable with the given name")]
        public void DeleteVar([RSParameter("Name")] string inVarName)
        {
            if (GetTable().Remove(inVarName))
            {
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
        }

        /// <summary>
        /// A new name raises OnDefined and then OnChanged. An existing name is rewritten, raising
        /// OnChanged, when its stored value is not a bool or holds the other bool; setting the same
        /// bool again raises nothing. SetInt, SetFloat and SetString follow the same pattern.
        /// </summary>
        [RSAction("var-table:set-bool", Name = "Logic/Variable Table/Set Bool", Description = "Sets a boolean variable")]
        public void SetBool([RSParameter("Name")] string inVarName, [RSParameter("Value")] bool inbValue)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
            {
                value = RSValue.FromBool(inbValue);
                // GetTable above has already made m_CurrentValues non-null, so the field is used
                // directly.
                m_CurrentValues.Add(inVarName, value);
                Entity.Trigger(Triggers.OnDefined, inVarName);
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
            else if (value.GetInteropType() != typeof(bool) || value.AsBool != inbValue)
            {
                value = RSValue.FromBool(inbValue);
                m_CurrentValues[inVarName] = value;
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
        }

        /// <summary>
        /// Example: with "hp" holding int 3, SetInt("hp", 3) raises nothing and SetInt("hp", 4)
        /// raises OnChanged. If "hp" held a float instead, it is replaced and raises OnChanged,
        /// because the type test comes first.
        /// </summary>
        [RSAction("var-table:set-int", Name = "Logic/Variable Table/Set Int", Description = "Sets an integer variable")]
        public void SetInt([RSParameter("Name")] string inVarName, [RSParameter("Value")] int inValue)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
            {
                value = RSValue.FromInt(inValue);
                m_CurrentValues.Add(inVarName, value);
                Entity.Trigger(Triggers.OnDefined, inVarName);
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
            else if (value.GetInteropType() != typeof(int) || value.AsInt != inValue)
            {
                value = RSValue.FromInt(inValue);
                m_CurrentValues[inVarName] = value;
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
        }

        [RSAction("var-table:set-float", Name = "Logic/Variable Table/Set Float", Description = "Sets a float variable")]
        public void SetFloat([RSParameter("Name")] string inVarName, [RSParameter("Value")] float inValue)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
            {
                value = RSValue.FromFloat(inValue);
                m_CurrentValues.Add(inVarName, value);
                Entity.Trigger(Triggers.OnDefined, inVarName);
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
            else if (value.GetInteropType() != typeof(float) || value.AsFloat != inValue)
            {
                value = RSValue.FromFloat(inValue);
                m_CurrentValues[inVarName] = value;
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
        }

        [RSAction("var-table:set-string", Name = "Logic/Variable Table/Set String", Description = "Sets a string variable")]
        public void SetString([RSParameter("Name")] string inVarName, [RSParameter("Value")] string inValue)
        {
            if (!GetTable().TryGetValue(inVarName, out RSValue value))
            {
                value = RSValue.FromString(inValue);
                m_CurrentValues.Add(inVarName, value);
                Entity.Trigger(Triggers.OnDefined, inVarName);
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
            else if (value.GetInteropType() != typeof(string) || value.AsString != inValue)
            {
                value = RSValue.FromString(inValue);
                m_CurrentValues[inVarName] = value;
                Entity.Trigger(Triggers.OnChanged, inVarName);
            }
        }

        #endregion // Action

        #region Persistence

        /// <summary>
        /// Reuses the CustomData already held in ioObject when ScriptUtils.CacheObject returns it,
        /// refilling its map in place. Entries are copied, so the snapshot map is a separate
        /// dictionary from the live table. If the table was never built, the snapshot is left as it
        /// was.
        /// </summary>
        void IRSCustomPersistDataProvider.GetCustomPersistData(ref IRSCustomPersistData ioObject, int inFlags)
        {
            CustomData data = ScriptUtils.CacheObject<CustomData, IRSCustomPersistData>(ref ioObject);

            if (m_CurrentValues != null)
            {
                if (data.Values != null)
                {
                    data.Values.Clear();
                    foreach(var val in m_CurrentValues)
                    {
                        data.Values.Add(val.Key, val.Value);
                    }
                }
                else
                {
                    data.Values = new Dictionary<string, RSValue>(m_CurrentValues);
                }
            }
        }

        /// <summary>
        /// inObject must be a CustomData or null; a null object or a null map leaves the live table
        /// untouched. If no table exists yet, a copy of the saved map becomes the table, so
        /// GetTable will not seed inspector values afterwards.
        /// </summary>
        void IRSCustomPersistDataProvider.RestoreCustomPersistData(IRSCustomPersistData inObject, int inFlags, IScriptContext inContext)
        {
            CustomData data = (CustomData) inObject;
            if (data != null && data.Values != null)
            {
                if (m_CurrentValues == null)
                {
                    m_CurrentValues = new Dictionary<string, RSValue>(data.Values);
                    return;
                }

                // Refilling in place keeps the existing dictionary instance while making its
                // contents exactly the saved entries.
                m_CurrentValues.Clear();
                foreach(var val in data.Values)
                {
                    m_CurrentValues.Add(val.Key, val.Value);
                }
            }
        }

        #endregion // Persistence
    }
}
