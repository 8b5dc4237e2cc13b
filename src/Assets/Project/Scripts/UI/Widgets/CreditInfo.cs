/*
 * One credits entry: optional header and contributor text, and flags marking a column section's
 * start and end. Its column count and ordering settings are read only from a section's starting
 * entry.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    public class CreditInfo
    {
        public string header;
        public string contributor;
        public bool startsColumnSection;
        public bool useVerticalOrder;
        public bool endsColumnSection;
        public HeaderSize headerSize = HeaderSize.Header3;
        public int numColumns = 3;
    }
}
