/*
 * Holds a part's paint in two layers. A shared definition supplies the slot colors and the
 * pattern. Overrides keyed by slot name, stored as ColorOverride pairs, win over the definition.
 * Color reads check the overrides first, then the definition, then fall back to white. The
 * definition's onChanged is forwarded as onSync, but override edits made here fire nothing until
 * SyncChanges is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.Materials
{
    /// <summary>
    /// A color painted over one slot of a material, by slot name ("Color 3").
    /// </summary>
    [Serializable]
    public struct ColorOverride : IEquatable<ColorOverride>
    {
        public string name;
        public Color color;

        public ColorOverride(string inName, Color inColor)
        {
            name = inName;
            color = inColor;
        }

        /// <summary>
        /// Two overrides are equal only when both the slot name and the color match. List.Contains
        /// in LorbetorMaterialOverrideData relies on this.
        /// </summary>
        public bool Equals(ColorOverride other)
        {
            return name == other.name && color == other.color;
        }
    }

    /// <summary>
    /// The paint of a part: a definition (theme colors and pattern), with colors and a pattern painted over it.
    /// Changes reach the renderers when synced.
    /// </summary>
    public class LorbetorMaterial
    {
        private LorbetorMaterialDefinition m_Definition;
        /// <summary>
        /// Never null, because the setter turns null into an empty array.
        /// </summary>
        private ColorOverride[] m_ColorOverrides = Array.Empty<ColorOverride>();
        private string m_PatternOverrideId = string.Empty;

        /// <summary>
        /// Called when changes are synced.
        /// </summary>
        public event Action<LorbetorMaterial> onSync;

        public LorbetorMaterial() { }

        public LorbetorMaterial(LorbetorMaterialDefinition inDefinition)
        {
            currentDefinition = inDefinition;
        }

        /// <summary>
        /// Name of a color slot.
        /// </summary>
        static public string SlotName(int inSlotIdx)
        {
            return "Color " + inSlotIdx.ToString();
        }

        /// <summary>
        /// Index of a named color slot, or -1.
        /// </summary>
        static public int SlotIndex(string inSlotName)
        {
            int index;
            // Parses the number after the six-character "Color " prefix, which is the reverse of
            // SlotName. Example: "Color 3" gives 3, while "Colour 3" or "Color x" gives -1.
            if (inSlotName != null && inSlotName.StartsWith("Color ", StringComparison.Ordinal) && int.TryParse(inSlotName.Substring(6), out index))
                return index;
            return -1;
        }

        /// <summary>
        /// The definition painted; following its changes.
        /// </summary>
        public LorbetorMaterialDefinition currentDefinition
        {
            get { return m_Definition; }
            set
            {
                // Returns on the same definition, so its handler is never subscribed twice.
                if (m_Definition == value)
                    return;
                // Unsubscribes from the old definition, so its later changes no longer sync this
                // material.
                if (m_Definition != null)
                    m_Definition.onChanged -= OnDefinitionChanged;
                m_Definition = value;
                if (m_Definition != null)
                    m_Definition.onChanged += OnDefinitionChanged;
                // Syncs on every change of definition, including a change to null.
                SyncChanges();
            }
        }

        /// <summary>
        /// Colors painted over the definition's.
        /// </summary>
        public ColorOverride[] ColorOverrides
        {
            get { return m_ColorOverrides; }
            // Stores the given array itself, so the caller's later writes to that array show up
            // here.
            set { m_ColorOverrides = value ?? Array.Empty<ColorOverride>(); }
        }

        /// <summary>
        /// Pattern painted over the definition's, or empty.
        /// </summary>
        public string patternOverrideId
        {
            get { return m_PatternOverrideId; }
            set { m_PatternOverrideId = value ?? string.Empty; }
        }

        /// <summary>
        /// Id of the pattern drawn.
        /// </summary>
        public string currentPatternId
        {
            // A non-empty override wins. Otherwise the definition's pattern is used, or null when
            // there is no definition.
            get { return !string.IsNullOrEmpty(m_PatternOverrideId) ? m_PatternOverrideId : m_Definition?.patternID; }
        }

        /// <summary>
        /// The pattern drawn.
        /// </summary>
        public Material currentPattern
        {
            get { return MaterialDatabase.GetPattern(currentPatternId); }
        }

        /// <summary>
        /// The color drawn in a slot.
        /// </summary>
        public Color GetColor(int inSlotIdx)
        {
            string slotName = SlotName(inSlotIdx);
            // Overrides are searched by slot name first. Example: an override named "Color 2"
            // makes GetColor(2) return its color whatever the definition holds.
            for (int i = 0; i < m_ColorOverrides.Length; ++i)
            {
                if (m_ColorOverrides[i].name == slotName)
                    return m_ColorOverrides[i].color;
            }
            // Next comes the definition's slot color, returned even when that slot is not enabled.
            // An out-of-range index or a missing definition falls back to white.
            if (m_Definition != null && inSlotIdx >= 0 && inSlotIdx < m_Definition.colorSlots.Length)
                return m_Definition.colorSlots[inSlotIdx].Color;
            return Color.white;
        }

        /// <summary>
        /// Paints the color over every used slot from low to high, both included.
        /// </summary>
        public void OverrideAllColors(Color inColor, int inLowSlotIdx = (int) LorbetorSlotId.BASE, int inHighSlotIdx = (int) LorbetorSlotId.CNST09)
        {
            // Clamps the range to valid slots. With a definition, only enabled slots get the
            // color; without one, every slot in the range does. Nothing is synced here.
            for (int i = Math.Max(0, inLowSlotIdx); i <= Math.Min(LorbetorMaterialDefinition.SlotCount - 1, inHighSlotIdx); ++i)
            {
                if (m_Definition == null || m_Definition.colorSlots[i].Enabled)
                    OverrideColor(SlotName(i), inColor);
            }
        }

        /// <summary>
        /// Paints the color over the named slot.
        /// </summary>
        public void OverrideColor(string inSlotName, Color inColor)
        {
            // Changes an existing entry in place, so arrays already read through ColorOverrides
            // see the new color.
            for (int i = 0; i < m_ColorOverrides.Length; ++i)
            {
                if (m_ColorOverrides[i].name == inSlotName)
                {
                    m_ColorOverrides[i].color = inColor;
                    return;
                }
            }

            // A new slot name grows the array by one into a fresh copy, and arrays read earlier
            // keep their old length.
            ColorOverride[] overrides = new ColorOverride[m_ColorOverrides.Length + 1];
            Array.Copy(m_ColorOverrides, overrides, m_ColorOverrides.Length);
            overrides[m_ColorOverrides.Length] = new ColorOverride(inSlotName, inColor);
            m_ColorOverrides = overrides;
        }

        /// <summary>
        /// Removes the color painted over the named slot. Returns if there was one.
        /// </summary>
        public bool ClearColorOverride(string inSlotName)
        {
            for (int i = 0; i < m_ColorOverrides.Length; ++i)
            {
                if (m_ColorOverrides[i].name == inSlotName)
                {
                    // Removes only the first entry with that name, building a new array.
                    List<ColorOverride> overrides = new List<ColorOverride>(m_ColorOverrides);
                    overrides.RemoveAt(i);
                    m_ColorOverrides = overrides.ToArray();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every color painted over the definition's.
        /// </summary>
        public void ClearAllColorOverrides()
        {
            // Like the other override edits, this does not sync.
            m_ColorOverrides = Array.Empty<ColorOverride>();
        }

        /// <summary>
        /// Sends the changes to the renderers.
        /// </summary>
        public void SyncChanges()
        {
            onSync?.Invoke(this);
        }

        private void OnDefinitionChanged(LorbetorMaterialDefinition inDefinition)
        {
            SyncChanges();
        }
    }
}
