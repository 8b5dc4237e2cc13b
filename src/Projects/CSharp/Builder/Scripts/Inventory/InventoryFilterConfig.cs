/*
 * Defines inspector-edited display entries for part and construct filters, and a ScriptableObject
 * that holds one list of each kind. Each entry pairs a flag value with a name, a localized
 * description, two colors and a tag switch, and exposes them read-only through IFilterData. The
 * asset hands both lists out as plain sequences. In the editor, OnValidate re-scans the lists
 * after each change and warns when two entries claim the same flag value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using System.Linq;

namespace Lorbetor{
    [Serializable]
    public struct PartFilterData : IFilterData<PartFilterFlags>
    {
        [SerializeField] private string m_Name;
        [SerializeField] private PartFilterFlags m_Filter;
        [SerializeField] private LocalizedString m_Description;
        [SerializeField] private Color m_PrimaryColor;
        [SerializeField] private Color m_AltColor;
        [SerializeField] private bool m_ShouldShowAsTag;
        public PartFilterData(string m_Name, PartFilterFlags m_Filter, LocalizedString m_Description, Color m_PrimaryColor, Color m_AltColor, bool m_ShouldShowAsTag)
        {
            this.m_Name = m_Name;
            this.m_Filter = m_Filter;
            this.m_Description = m_Description;
            this.m_PrimaryColor = m_PrimaryColor;
            this.m_AltColor = m_AltColor;
            this.m_ShouldShowAsTag = m_ShouldShowAsTag;
        }

        public PartFilterFlags Filter { get { return m_Filter; } }
        public LocalizedString Description { get { return m_Description; } }
        public Color PrimaryColor { get { return m_PrimaryColor; } }
        public Color AltColor { get { return m_AltColor; } }
        public bool ShowAsTag { get { return m_ShouldShowAsTag; } }

        /// <summary>
        /// Returns a copy whose flag set is widened by inFlag. The struct is copied on assignment,
        /// so the entry it is called on keeps its original flags. Example: an entry for RodsOnly
        /// unioned with Experimental yields a new entry that matches both bits and keeps the same
        /// name, text and colors.
        /// </summary>
        public PartFilterData Union(PartFilterFlags inFlag)
        {
            PartFilterData newData = this;
            newData.m_Filter |= inFlag;
            return newData;
        }
    }

    /// <summary>
    /// Same layout as PartFilterData, but for construct flags and without a Union helper.
    /// </summary>
    [Serializable]
    public struct ConstructFilterData : IFilterData<ConstructFilterFlags>
    {
        [SerializeField] private string m_Name;
        [SerializeField] private ConstructFilterFlags m_Filter;
        [SerializeField] private LocalizedString m_Description;
        [SerializeField] private Color m_PrimaryColor;
        [SerializeField] private Color m_AltColor;
        [SerializeField] private bool m_ShouldShowAsTag;
        public ConstructFilterData(string m_Name, ConstructFilterFlags m_Filter, LocalizedString m_Description, Color m_PrimaryColor, Color m_AltColor, bool m_ShouldShowAsTag)
        {
            this.m_Name = m_Name;
            this.m_Filter = m_Filter;
            this.m_Description = m_Description;
            this.m_PrimaryColor = m_PrimaryColor;
            this.m_AltColor = m_AltColor;
            this.m_ShouldShowAsTag = m_ShouldShowAsTag;
        }

        public ConstructFilterFlags Filter { get { return m_Filter; } }
        public LocalizedString Description { get { return m_Description; } }
        public Color PrimaryColor { get { return m_PrimaryColor; } }
        public Color AltColor { get { return m_AltColor; } }
        public bool ShowAsTag { get { return m_ShouldShowAsTag; } }
    }

    [CreateAssetMenu(menuName = "Lorbetor/Filters/FilterData")]
    public class InventoryFilterConfig : ScriptableObject
    {
        /// <summary>
        /// The editor fills these lists. ValidateFilterData calls Count on them directly, so both
        /// must be non-null whenever OnValidate fires.
        /// </summary>
        [SerializeField] private List<PartFilterData> m_PartFilterData = null;
        [SerializeField] private List<ConstructFilterData> m_ConstructFilterData = null;

        public IEnumerable<PartFilterData> partFilterData { get { return m_PartFilterData; } }
        public IEnumerable<ConstructFilterData> constructFilterData { get { return m_ConstructFilterData; } }

        /// <summary>
        /// Unity calls this in the editor when the asset loads or an inspector value changes, so
        /// duplicates are reported as soon as they are entered.
        /// </summary>
        void OnValidate()
        {
            ValidateFilterData();
        }

        private void ValidateFilterData()
        {
            // Every value the enum declares is checked, including any combined values it defines.
            // Matching uses ==, so an entry whose Filter holds two bits counts only against a
            // declared value equal to that exact combination, never against each single bit.
            foreach(PartFilterFlags match in Enum.GetValues(typeof(PartFilterFlags)))
            {
                int count = m_PartFilterData.Count(a => a.Filter == match);
                // Duplicates only produce a warning; the asset keeps and uses both entries.
                if (count > 1)
                {
                    Debug.LogWarning(string.Format("[FilterDataObject] Part Filter Data contains multiple datum with the same filter: {0}", match));
                }
            }

            foreach (ConstructFilterFlags match in Enum.GetValues(typeof(ConstructFilterFlags)))
            {
                int count = m_ConstructFilterData.Count(a => a.Filter == match);
                if (count > 1)
                {
                    Debug.LogWarning(string.Format("[FilterDataObject] Construct Filter Data contains multiple datum with the same filter: {0}", match));
                }
            }
        }
    }
}
