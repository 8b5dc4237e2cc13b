/*
 * Holds a runtime id and a list of uint part values; the list is created once and handed out by
 * reference, so callers fill or clear it in place.
 */
using System.Collections.Generic;
using BeauData;
using BeauUtil;

namespace Lorbetor
{
    public class RuntimePartGroupData : IRuntimeData
    {
        private List<uint> m_Parts = new List<uint>();
        public List<uint> parts
        {
            get
            {
                return m_Parts;
            }
        }

        public uint runtimeId
        {
            get;
            set;
        }
    }
}
