/*
 * Stores a theme's color for each slot, each with an enabled bit, plus a pattern id. onChanged
 * fires when a setter asks for it, and materials subscribed through
 * LorbetorMaterial.currentDefinition resync on it. Pattern changes and single-slot sets always
 * notify, bulk copies notify only on request, and writes through the colorSlots array never
 * notify. BeauData serialization stores the slots as two parallel lists and rebuilds them on read.
 */
using System;
using System.Collections.Generic;
using BeauData;
using UnityEngine;

namespace Lorbetor.Materials
{
    /// <summary>
    /// One color slot of a material definition.
    /// </summary>
    [Serializable]
    public struct LorbetorColorSlot
    {
        public Color Color;
        public bool Enabled;

        public LorbetorColorSlot(Color inColor, bool inEnabled)
        {
            Color = inColor;
            Enabled = inEnabled;
        }
    }

    /// <summary>
    /// The colors of a Lorbetor material, one per slot (see LorbetorSlotId), and the pattern drawn with them.
    /// Materials using a definition follow its changes.
    /// </summary>
    [Serializable]
    public class LorbetorMaterialDefinition : ISerializedObject, ISerializedVersion
    {
        /// <summary>
        /// Number of color slots.
        /// </summary>
        public const int SlotCount = (int) LorbetorSlotId.CNST09 + 1;

        /// <summary>
        /// Starts with SlotCount white, disabled slots. Serialized data may hold fewer, which
        /// colorSlots pads.
        /// </summary>
        [SerializeField] private LorbetorColorSlot[] m_ColorSlots = NewSlots();
        [SerializeField, PatternId] private string m_PatternId = string.Empty;

        /// <summary>
        /// Not serialized, so it is created again on first use after loading.
        /// </summary>
        [NonSerialized] private LorbetorMaterial m_DefaultMaterial;

        /// <summary>
        /// Called after colors change, when asked to react.
        /// </summary>
        public event Action<LorbetorMaterialDefinition> onChanged;

        public LorbetorMaterialDefinition() { }

        static private LorbetorColorSlot[] NewSlots()
        {
            LorbetorColorSlot[] slots = new LorbetorColorSlot[SlotCount];
            for (int i = 0; i < slots.Length; ++i)
                slots[i] = new LorbetorColorSlot(Color.white, false);
            return slots;
        }

        /// <summary>
        /// The color slots.
        /// </summary>
        public LorbetorColorSlot[] colorSlots
        {
            get
            {
                // Pads a short or missing array to SlotCount. Array.Resize fills the new entries
                // with default values (transparent black, disabled), not the white of NewSlots.
                // The live array is returned, so writes through it change this definition without
                // firing onChanged.
                if (m_ColorSlots == null || m_ColorSlots.Length < SlotCount)
                    Array.Resize(ref m_ColorSlots, SlotCount);
                return m_ColorSlots;
            }
        }

        /// <summary>
        /// Id of the pattern (see MaterialDatabase).
        /// </summary>
        public string patternID
        {
            get { return m_PatternId; }
            set
            {
                // Notifies only on a real change, so setting the same id fires nothing.
                if (m_PatternId != value)
                {
                    m_PatternId = value;
                    NotifyChanged();
                }
            }
        }

        /// <summary>
        /// A material using this definition.
        /// </summary>
        public LorbetorMaterial defaultMaterial
        {
            get
            {
                // Created lazily and cached, so every call returns the same material, and that
                // material follows this definition.
                if (m_DefaultMaterial == null)
                    m_DefaultMaterial = new LorbetorMaterial(this);
                return m_DefaultMaterial;
            }
        }

        /// <summary>
        /// A copy to change without changing this one.
        /// </summary>
        public LorbetorMaterialDefinition CloneAsOverride()
        {
            // Copies only the slots and the pattern, so the clone starts with no onChanged
            // subscribers and no default material.
            LorbetorMaterialDefinition clone = new LorbetorMaterialDefinition();
            Array.Copy(colorSlots, clone.colorSlots, SlotCount);
            // Set through the field, so the clone fires no change notification.
            clone.m_PatternId = m_PatternId;
            return clone;
        }

        /// <summary>
        /// Takes the colors (and whether they are used) of the slots from start to end, both included.
        /// </summary>
        public void SetColorValuesFrom(LorbetorMaterialDefinition inSource, bool reactToColorChange, int startingSlotIdx, int endingSlotIdx)
        {
            if (inSource == null)
                return;

            LorbetorColorSlot[] mine = colorSlots;
            LorbetorColorSlot[] theirs = inSource.colorSlots;
            // Clamps the range to valid slots. Example: 5 to 99 copies slots 5 through SlotCount -
            // 1, and a start above the end copies nothing.
            int start = Math.Max(0, startingSlotIdx);
            int end = Math.Min(SlotCount - 1, endingSlotIdx);
            for (int i = start; i <= end; ++i)
                mine[i] = theirs[i];

            // Without reactToColorChange, materials using this definition are not resynced by this
            // copy.
            if (reactToColorChange)
                NotifyChanged();
        }

        /// <summary>
        /// Sets the color of a slot, and uses the slot.
        /// </summary>
        public void SetColorSlotToThemeOverrideColor(int inColorIdx, Color inColor)
        {
            // An out-of-range index is ignored and nothing is notified.
            if (inColorIdx < 0 || inColorIdx >= SlotCount)
                return;
            colorSlots[inColorIdx] = new LorbetorColorSlot(inColor, true);
            NotifyChanged();
        }

        /// <summary>
        /// If both hold the same colors and pattern.
        /// </summary>
        public bool DataEquals(LorbetorMaterialDefinition inOther)
        {
            if (inOther == null || m_PatternId != inOther.m_PatternId)
                return false;
            for (int i = 0; i < SlotCount; ++i)
            {
                // Compares the color and the enabled bit of every slot, so a disabled slot with a
                // different color still counts as a difference.
                if (colorSlots[i].Color != inOther.colorSlots[i].Color || colorSlots[i].Enabled != inOther.colorSlots[i].Enabled)
                    return false;
            }
            return true;
        }

        private void NotifyChanged()
        {
            onChanged?.Invoke(this);
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            List<Color> colors = null;
            List<bool> enabled = null;
            // On write, flattens the slots into two lists of SlotCount entries each, colors and
            // enabled bits, in slot order.
            if (ioSerializer.IsWriting)
            {
                colors = new List<Color>(SlotCount);
                enabled = new List<bool>(SlotCount);
                for (int i = 0; i < SlotCount; ++i)
                {
                    colors.Add(colorSlots[i].Color);
                    enabled.Add(colorSlots[i].Enabled);
                }
            }

            ioSerializer.Array("colors", ref colors);
            ioSerializer.Array("enabled", ref enabled);
            ioSerializer.Serialize("pattern", ref m_PatternId, string.Empty);

            if (ioSerializer.IsReading)
            {
                // On read, starts from fresh white, disabled slots and fills them from the lists.
                // Entries the lists lack keep those defaults, and extra entries are ignored.
                // Reading fires no onChanged.
                m_ColorSlots = NewSlots();
                for (int i = 0; i < SlotCount; ++i)
                {
                    if (colors != null && i < colors.Count)
                        m_ColorSlots[i].Color = colors[i];
                    if (enabled != null && i < enabled.Count)
                        m_ColorSlots[i].Enabled = enabled[i];
                }
            }
        }

        #endregion // ISerializedObject
    }
}
