/*
 * Reads and writes UnityEngine.Bounds in two layouts. In the older layout, center and size are
 * SerializedVector3 objects; in the newer one, they are plain Vector3 values inside PlainBounds.
 * The implicit conversions let a Bounds pass through the older layout and back. Upgrade picks the
 * layout by comparing the serializer's ObjectVersion with the given version, and it copies the
 * result into ioValue only when reading.
 */
using System;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Bounds as written by older data versions: center and size as vector objects.
    /// </summary>
    [Serializable]
    public struct SerializedBounds : ISerializedObject
    {
        public SerializedVector3 center;
        public SerializedVector3 size;

        public SerializedBounds(Bounds inBounds)
        {
            // Each Vector3 is assigned to a SerializedVector3 field through that type's
            // conversion.
            center = inBounds.center;
            size = inBounds.size;
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Object("center", ref center);
            ioSerializer.Object("size", ref size);
        }

        static public implicit operator Bounds(SerializedBounds inBounds)
        {
            return new Bounds(inBounds.center, inBounds.size);
        }

        static public implicit operator SerializedBounds(Bounds inBounds)
        {
            return new SerializedBounds(inBounds);
        }

        /// <summary>
        /// Bounds as written from the upgrade version on: plain center and size vectors.
        /// </summary>
        private struct PlainBounds : ISerializedObject
        {
            public Vector3 center;
            public Vector3 size;

            public void Serialize(Serializer ioSerializer)
            {
                ioSerializer.Serialize("center", ref center);
                ioSerializer.Serialize("size", ref size);
            }
        }

        /// <summary>
        /// Reads or writes bounds: with vector objects before the given version of the owner, with plain vectors from it on.
        /// </summary>
        static public void Upgrade(Serializer ioSerializer, ushort inVersion, string inKey, ref Bounds ioValue)
        {
            // For example, with inVersion 2, an object at version 1 uses the vector-object layout
            // and an object at version 2 or later uses the plain one.
            if (ioSerializer.ObjectVersion < inVersion)
            {
                SerializedBounds old = ioValue;
                ioSerializer.Object(inKey, ref old);
                if (ioSerializer.IsReading)
                    ioValue = old;
            }
            else
            {
                // Copied into a local because Object needs a ref; it is written back into ioValue
                // only when reading.
                PlainBounds plain = new PlainBounds() { center = ioValue.center, size = ioValue.size };
                ioSerializer.Object(inKey, ref plain);
                if (ioSerializer.IsReading)
                    ioValue = new Bounds(plain.center, plain.size);
            }
        }
    }
}
