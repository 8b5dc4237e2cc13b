/*
 * Represents one paint theme: a name, a GUID, a base material definition and a pattern id, plus a
 * cache of variant definitions that let the theme's colors reach parts whose pattern or coloring
 * differs. Factory methods build either customizable themes from the material database's default
 * preset or built-in themes from BuiltInPaintThemeData. AssignVariantDefinition picks or creates
 * the definition a part should use, and the color setters push each change into the base
 * definition and every cached variant so parts already assigned stay in step. Serialize reads and
 * writes the persistent fields under version 2, and PaintThemeNameComparer orders themes by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauData;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    public class PaintTheme : ISerializedObject, ISerializedVersion {
        /// <summary>
        /// Dictionary key for the one shared variant used by pattern-valid parts, stored in the
        /// same dictionary as the variants keyed by part pattern id.
        /// </summary>
        private const string keyForPatternValidParts = "ValidPatternPartsKey";

        public string               themeName;

        private string m_guid;

        private LorbetorMaterialDefinition m_Definition;

        /// <summary>
        /// Stays empty until a factory or Serialize sets it; both factories use the default
        /// preset's pattern id.
        /// </summary>
        private string m_ThemePattern = string.Empty;
        
        private bool m_IsBuiltInColorTheme;
        private bool m_IsBuiltInLibraryPreset;

        private bool m_RequiresOnRobotCheck = false;

        /// <summary>
        /// Variant cache filled lazily by AssignVariantDefinition; Serialize does not write it, so
        /// a loaded theme starts with it empty and rebuilds entries as parts are assigned.
        /// </summary>
        public Dictionary<string, LorbetorMaterialDefinition> definitionVariants = new Dictionary<string, LorbetorMaterialDefinition>();

        public LorbetorMaterialDefinition definition
        {
            get
            {
                return m_Definition;
            }
        }

        public string themePatternId {
            get => m_ThemePattern;
            // Besides storing the id, updates the pattern-valid variant if one already exists; a
            // variant created later picks the id up in AssignVariantDefinition instead.
            set {
                m_ThemePattern = value;
                if (definitionVariants.TryGetValue (keyForPatternValidParts, out LorbetorMaterialDefinition definitionForPatternPartsPart)) {
                    definitionForPatternPartsPart.patternID = m_ThemePattern;
                }
            }
        }

        public uint runtimeId { get; private set; }

        public string themeGuid
        {
            get
            {
                return m_guid;
            }
        }

        public bool IsBuiltIn
        {
            get
            {
                return m_IsBuiltInColorTheme || m_IsBuiltInLibraryPreset;
            }
        }

        public bool IsBuiltInLibraryPreset
        {
            get
            {
                return m_IsBuiltInLibraryPreset;
            }
        }

        public bool RequiresOnRobotCheck
        {
            get
            {
                return m_RequiresOnRobotCheck;
            }
            set
            {
                m_RequiresOnRobotCheck = value;
            }
        }

        /// <summary>
        /// Sets the part's current definition in one of three ways: for a pattern-valid part, the
        /// shared variant cloned from the base definition, with its pattern id reset to the theme
        /// pattern on every call; for a custom six-colored part or one whose pattern differs from
        /// the base definition's, a variant keyed by the part's pattern id; otherwise the base
        /// definition itself. Variants are created once and reused, so two parts with the same
        /// pattern P share one P variant.
        /// </summary>
        public void AssignVariantDefinition (Part inPart) {
            LorbetorMaterialDefinition variantDefinition = null;
            if (PaintThemeManager.IsPartPatternValid (inPart)) {
                if (!definitionVariants.TryGetValue (keyForPatternValidParts, out variantDefinition)) {
                    variantDefinition = definition.CloneAsOverride ();
                    definitionVariants.Add (keyForPatternValidParts, variantDefinition);
                }

                variantDefinition.patternID = m_ThemePattern;
            } else if (PaintThemeManager.IsPartCustomSixColored (inPart) || inPart.material.currentDefinition.patternID != definition.patternID) {
                if (!definitionVariants.TryGetValue (inPart.material.currentDefinition.patternID, out variantDefinition)) {
                    // The variant is cloned from the part's current definition rather than the
                    // theme's, and only slots CNST01 to CNST05 are overwritten with the theme's
                    // colors.
                    variantDefinition = inPart.material.currentDefinition.CloneAsOverride ();
                    variantDefinition.SetColorValuesFrom (definition, reactToColorChange: true, startingSlotIdx: (int) LorbetorSlotId.CNST01, endingSlotIdx: (int) LorbetorSlotId.CNST05);
                    definitionVariants.Add (inPart.material.currentDefinition.patternID, variantDefinition);
                }
            }
        
            // Null here means neither branch applied, so the part falls back to the shared base
            // definition.
            variantDefinition = variantDefinition ?? definition;
            inPart.material.currentDefinition = variantDefinition;
        }

        /// <summary>
        /// Applies the override color to the base definition and then to every cached variant, so
        /// parts already pointing at a variant see the change too.
        /// </summary>
        public void SetColorSlotToThemeOverrideColor(int inColorIdx, Color inColor)
        {
            definition.SetColorSlotToThemeOverrideColor(inColorIdx, inColor);

            foreach (LorbetorMaterialDefinition variantMaterialDefinition in definitionVariants.Values)
            {
                variantMaterialDefinition.SetColorSlotToThemeOverrideColor(inColorIdx, inColor);
            }
        }

        public void SetColorValuesFrom(LorbetorMaterialDefinition inLorbetorMaterialDefinition)
        {
            // The base definition takes slots BASE through CNST09, while variants only take CNST01
            // through CNST05 and keep their other slots as they were.
            definition.SetColorValuesFrom(inLorbetorMaterialDefinition, true, (int)LorbetorSlotId.BASE, (int)LorbetorSlotId.CNST09);
            foreach (LorbetorMaterialDefinition variantMaterialDefinition in definitionVariants.Values)
            {
                variantMaterialDefinition.SetColorValuesFrom(inLorbetorMaterialDefinition, true, (int)LorbetorSlotId.CNST01, (int)LorbetorSlotId.CNST05);
            }
        }

        /// <summary>
        /// Builds a customizable theme named with a fixed literal instead of the localized default
        /// name.
        /// </summary>
        public static PaintTheme CreateUnlocalizedDefaultTheme()
        {
            string language = "Main";
            return CreateCustomizableTheme(language);
        }

        public static PaintTheme CreateNewDefaultTheme(PaintResources paintResources) {
            return CreateCustomizableTheme(paintResources.DefaultNameLoc);
        }

        /// <summary>
        /// Each call gets a fresh GUID, so two themes created with the same name are still
        /// distinct; the definition comes from CloneAsOverride on the default preset and the
        /// pattern id from that preset's definition.
        /// </summary>
        public static PaintTheme CreateCustomizableTheme(string inName)
        {
            return new PaintTheme()
            {
                themeName = inName,
                m_Definition = MaterialDatabase.defaultPreset.definition.CloneAsOverride(),
                m_guid = Guid.NewGuid().ToString(),
                m_ThemePattern = MaterialDatabase.defaultPreset.definition.patternID
            };
        }

        /// <summary>
        /// The built-in id becomes the GUID, so the same built-in data always yields the same guid;
        /// the pattern id still comes from the default preset, not from inBuiltIn.Preset.
        /// </summary>
        public static PaintTheme CreateNewBuiltInTheme(BuiltInPaintThemeData inBuiltIn, bool isLibrary = false)
        {
            return new PaintTheme()
            {
                themeName = inBuiltIn.DisplayNameLoc,
                m_Definition = inBuiltIn.Preset.definition.CloneAsOverride(),
                m_guid = inBuiltIn.BuiltInId,
                m_IsBuiltInColorTheme = true,
                m_IsBuiltInLibraryPreset = isLibrary,
                m_ThemePattern = MaterialDatabase.defaultPreset.definition.patternID
            };
        }

        /// <summary>
        /// Version 2 is the first to carry themePattern; Serialize branches on the version of the
        /// data being handled.
        /// </summary>
        public ushort Version
        {
            get { return 2; }
        }

        /// <summary>
        /// Only name, guid, definition and, from version 2, pattern are persisted; the built-in
        /// flags, RequiresOnRobotCheck and the variant cache are not, so they keep their defaults
        /// after a read.
        /// </summary>
        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("themeName", ref themeName);
            ioSerializer.Serialize("themeGuid", ref m_guid);
            ioSerializer.Object("definition", ref m_Definition);

            if (ioSerializer.ObjectVersion >= 2) {
                ioSerializer.Serialize ("themePattern", ref m_ThemePattern);
            } else {
                // Data older than version 2 has no pattern field, so a read assigns the
                // solid-color pattern id; a write does nothing in this branch.
                if (ioSerializer.IsReading) {
                    m_ThemePattern = "LorbetorSolidColor";
                }
            }
        }

        /// <summary>
        /// Compares only slots CNST01 to CNST05, in order, and returns at the first color mismatch;
        /// both definitions need colorSlots reaching index CNST05.
        /// </summary>
        public bool IsColorEquals(LorbetorMaterialDefinition inDefinition)
        {
            for (int i = (int)LorbetorSlotId.CNST01; i <= (int)LorbetorSlotId.CNST05; i++)
            {
                if (definition.colorSlots[i].Color != inDefinition.colorSlots[i].Color)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Equal means same name and same CNST01 to CNST05 colors; guid, pattern and built-in flags
        /// are ignored, so a copy under a new guid still compares equal.
        /// </summary>
        public bool IsValueEquals(PaintTheme inCompareTheme)
        {
            if (themeName != inCompareTheme.themeName)
                return false;

            if (!IsColorEquals(inCompareTheme.definition))
                return false;

            return true;
        }

        /// <summary>
        /// Requires a non-empty name, a non-empty guid and a definition.
        /// </summary>
        public bool IsSerializationValid()
        {
            return themeName.Length > 0 && themeGuid.Length > 0 && m_Definition != null;
        }
    }

    public class PaintThemeNameComparer : IComparer<PaintTheme> {
        /// <summary>
        /// Orders by themeName through string.CompareTo, a culture-sensitive comparison under the
        /// current culture.
        /// </summary>
        public int Compare (PaintTheme x, PaintTheme y) {
            return x.themeName.CompareTo(y.themeName);
        }
    }
}
