/*
 * Wraps a Unity Quaternion as a serializable object with four named floats, so rotations saved in
 * the older object layout can still be read. Upgrade picks the layout from the owner's version.
 * Below inVersion it goes through a SerializedQuaternion copy and Object. From inVersion on, it
 * serializes the Quaternion directly under the same key. The implicit conversions carry values
 * between the two forms.
 */
using System;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A Quaternion as written by older data versions: an object with x, y, z and w.
    /// </summary>
    [Serializable]
    public struct SerializedQuaternion : ISerializedObject
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public SerializedQuaternion(Quaternion inQuaternion)
        {
            x = inQuaternion.x;
            y = inQuaternion.y;
            z = inQuaternion.z;
            w = inQuaternion.w;
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("x", ref x);
            ioSerializer.Serialize("y", ref y);
            ioSerializer.Serialize("z", ref z);
            ioSerializer.Serialize("w", ref w);
        }

        static public implicit operator Quaternion(SerializedQuaternion inQuaternion)
        {
            return new Quaternion(inQuaternion.x, inQuaternion.y, inQuaternion.z, inQuaternion.w);
        }

        static public implicit operator SerializedQuaternion(Quaternion inQuaternion)
        {
            return new SerializedQuaternion(inQuaternion);
        }

        /// <summary>
        /// Reads or writes a rotation: as an object before the given version of the owner, as a plain quaternion from it on.
        /// </summary>
        static public void Upgrade(Serializer ioSerializer, ushort inVersion, string inKey, ref Quaternion ioValue)
        {
            // Example: with inVersion 3, an owner at version 2 uses the x, y, z, w object, and one
            // at version 3 or later uses the plain quaternion.
            if (ioSerializer.ObjectVersion < inVersion)
            {
                // The current value is copied in first so that a write emits it. On a read the
                // copy is overwritten and only then assigned back.
                SerializedQuaternion old = ioValue;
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
