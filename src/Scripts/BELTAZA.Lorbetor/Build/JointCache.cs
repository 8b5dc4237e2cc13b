/*
 * Remembers joint types between pairs of snap points, keyed by two part runtime ids and their snap
 * ids. Each entry is consumed the first time it is read back. The key ignores which side is A and
 * which is B, so a pair stored in one order is found when queried in the other.
 */
using System.Collections.Generic;

namespace Lorbetor
{
    public class JointCache
    {
        /// <summary>
        /// Equality accepts the direct match or the swapped match (A with B). XOR hashing is
        /// order-independent, so swapped keys also hash alike. Example: stored (5,1,9,2) is found
        /// by a lookup for (9,2,5,1).
        /// </summary>
        private struct Key : System.IEquatable<Key>
        {
            public uint A;
            public int ASnapId;
            public uint B;
            public int BSnapId;

            public bool Equals(Key other)
            {
                return (this.A == other.A && this.ASnapId == other.ASnapId && this.B == other.B && this.BSnapId == other.BSnapId)
                    || (this.A == other.B && this.ASnapId == other.BSnapId && this.B == other.A && this.BSnapId == other.ASnapId);
            }

            public override int GetHashCode()
            {
                return this.A.GetHashCode() ^ this.ASnapId.GetHashCode() ^ this.B.GetHashCode() ^ this.BSnapId.GetHashCode();
            }
        }

        private Dictionary<Key, JointType> m_Cache = new Dictionary<Key,JointType>();

        /// <summary>
        /// Auto-configured joints are not stored and return false. Otherwise both snaps and their
        /// parts must be non-null, because their ids are read.
        /// </summary>
        public bool TryCacheJointType(BuildJoint inJoint)
        {
            if (inJoint.isAutoConfigured)
                return false;
            
            CacheJointType(
                inJoint.snapA.part.runtimeId, inJoint.snapA.snapID,
                inJoint.snapB.part.runtimeId, inJoint.snapB.snapID,
                inJoint.jointType
                );
            return true;
        }

        public void CacheJointType(uint inIdA, int inSnapIdA, uint inIdB, int inSnapIdB, JointType inJointType)
        {
            Key key = new Key() { A = inIdA, B = inIdB, ASnapId = inSnapIdA, BSnapId = inSnapIdB } ;
            // A duplicate key (in either order) replaces the earlier type and logs a warning
            // instead of throwing from `Add`.
            if(m_Cache.ContainsKey(key))
            {
                m_Cache.Remove(key);

                UnityEngine.Debug.LogWarning(string.Format("[{0}] Trying to add joint to cache twice.", this.GetType()));
            }
            
            m_Cache.Add(key, inJointType);
        }

        /// <summary>
        /// Read-once: a hit removes the entry, so a second call for the same pair returns false.
        /// </summary>
        public bool RetrieveJointType(uint inIdA, int inSnapIdA, uint inIdB, int inSnapIdB, out JointType outJointType)
        {
            Key key = new Key() { A = inIdA, B = inIdB, ASnapId = inSnapIdA, BSnapId = inSnapIdB };
            bool found = m_Cache.TryGetValue(key, out outJointType);
            if (found)
            {
                m_Cache.Remove(key);
            }
            return found;
        }

        public void Clear()
        {
            m_Cache.Clear();
        }
    }
}
