/*
 * Stores a group as indices into the robot's part list and writes them under "parts". After
 * reading, a missing array becomes an empty list, so parts is never null. The list has no setter;
 * callers edit it in place, as RobotData does when it renumbers part indices.
 */
using System;
using System.Collections.Generic;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// Saved group of parts: the indices of its parts in the robot's part list.
    /// </summary>
    [Serializable]
    public class PartGroupData : IRuntimeData, ISerializedObject, ISerializedVersion
    {
        private List<int> m_Parts = new List<int>();

        public uint runtimeId { get; set; }

        /// <summary>
        /// Indices of the group's parts in the robot data.
        /// </summary>
        public List<int> parts
        {
            get { return m_Parts; }
        }

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Array("parts", ref m_Parts);
            if (ioSerializer.IsReading && m_Parts == null)
                m_Parts = new List<int>();
        }
    }
}
