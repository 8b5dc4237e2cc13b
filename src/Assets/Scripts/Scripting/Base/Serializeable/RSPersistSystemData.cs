/*
 * Holds saved per-scene script state: a scene version plus entity data keyed by integer. The one
 * Serialize method both writes and reads these values, and Reset sets the version and empties the
 * map.
 */
using System;
using System.Collections.Generic;
using BeauData;
using BeauUtil;
using RuleScript.Data;
using UnityEngine;

namespace Lorbetor.Scripting
{
    public sealed class RSPersistSystemData : ISerializedObject, ISerializedVersion
    {
        #region State

        public ushort SceneVersion = 1;
        private Dictionary<int, RSPersistEntityData> m_Entities = new Dictionary<int, RSPersistEntityData>();

        public Dictionary<int, RSPersistEntityData> Entities { get { return m_Entities; } }

        /// <summary>
        /// Fixed at 1 as the layout version of this object, separate from the SceneVersion value it
        /// stores.
        /// </summary>
        ushort ISerializedVersion.Version { get { return 1; } }

        #endregion // State

        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("sceneVersion", ref SceneVersion);
            ioSerializer.ObjectMap("entities", ref m_Entities);
        }

        public void Reset(ushort inSceneVersion)
        {
            SceneVersion = inSceneVersion;
            m_Entities.Clear();
        }
    }
}
