/*
 * Stores the IDs of parts and constructs that still show a "new" badge, and saves them with
 * BeauData at version 3. The properties always hand back a list, creating one if the field is
 * null.
 */
using System.Collections.Generic;
using BeauData;
namespace Lorbetor.Progression
{
    public class UnlockData : ISerializedObject, ISerializedVersion
    {
        private List<int> m_PartIdsForNewBadges = new List<int>();
        private List<int> m_ConstructIdsForNewBadges = new List<int>();

        /// <summary>
        /// Never returns null: a null field is replaced with a new empty list, which is then kept.
        /// </summary>
        public List<int> PartIdsForNewBadges
        {
            get
            {
                if (m_PartIdsForNewBadges == null)
                {
                    m_PartIdsForNewBadges = new List<int>();
                }
                return m_PartIdsForNewBadges;
            }
        }

        public List<int> ConstructIdsForNewBadges
        {
            get
            {
                if (m_ConstructIdsForNewBadges == null)
                {
                    m_ConstructIdsForNewBadges = new List<int>();
                }
                return m_ConstructIdsForNewBadges;
            }
        }

        public ushort Version
        {
            // Data saved below this version carries an extra "stale_bits" entry, which Serialize
            // handles.
            get { return 3; }
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Array("new_part_badges", ref m_PartIdsForNewBadges);
            ioSerializer.Array("new_construct_badges", ref m_ConstructIdsForNewBadges);
            // For data older than version 3, a value under "stale_bits" is read into a local and
            // thrown away, so only the two badge lists are kept.
            if (ioSerializer.ObjectVersion < 3)
            {
                int bits = 0;
                ioSerializer.Serialize("stale_bits", ref bits);
            }
        }
    }
}
