/*
 * Wraps a Unity Vector3 as a serializable object with x, y and z, so vectors saved in the older
 * object layout can still be read. Upgrade selects the layout by comparing the owner's
 * ObjectVersion with inVersion. Older data goes through a SerializedVector3 copy. Newer data
 * serializes the Vector3 directly under the same key.
 */
using System;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A Vector3 as written by older data versions: an object with x, y and z.
    /// </summary>
    [Serializable]
    public struct SerializedVector3 : ISerializedObject
    {
        public float x;
        public float y;
        public float z;

        public SerializedVector3(Vector3 inVector)
        {
            x = inVector.x;
            y = inVector.y;
            z = inVector.z;
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("x", ref x);
            ioSerializer.Serialize("y", ref y);
            ioSerializer.Serialize("z", ref z);
        }

        static public implicit operator Vector3(SerializedVector3 inVector)
        {
            return new Vector3(inVector.x, inVector.y, inVector.z);
        }

        static public implicit operator SerializedVector3(Vector3 inVector)
        {
            return new SerializedVector3(inVector);
        }

        /// <summary>
        /// Reads or writes a vector: as an object before the given version of the owner, as a plain vector from it on.
        /// </summary>
        static public void Upgrade(Serializer ioSerializer, ushort inVersion, string inKey, ref Vector3 ioValue)
        {
            // Example: with inVersion 2, version 1 data is read as an object of x, y and z, and
            // version 2 data as a plain vector.
            if (ioSerializer.ObjectVersion < inVersion)
            {
                // This copy is written as is, or overwritten by a read and copied back.
                SerializedVector3 old = ioValue;
                ioSerializer.Object(inKey, ref old);
                if (ioSerializer.IsReading)
                    ioValue = old;
            }
            else
            {
                ioSerializer.Serialize(inKey, ref ioValue);
            }
        }
    }
}
