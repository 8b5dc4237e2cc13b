/*
 * Part list that includes only parts with a non-null properties object. It also decides whether
 * the current selection can be edited together. Any single selected part qualifies. Several parts
 * qualify only if each one has the same basic and advanced metadata arrays as the first part,
 * entry by entry and in the same order, and if every metadata entry of the first part allows
 * multi-editing.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Finds parts with configurable properties and creates list items with them.
    /// </summary>
    public class ConfigurablePartListUI : PartListUI<PartItem>
    {
        protected override bool Predicate(Part inPart)
        {
            return inPart.properties != null;
        }

        public override bool CanMultiEditSelection()
        {
            var selection = selectedParts;
            
            // An empty selection can never be edited.
            if (selection.Count == 0)
            {
                return false;
            }
            if (selection.Count == 1)
            {
                return true;
            }

            var firstSelection = selectedParts[0];
            var metadata = firstSelection.metadata;

            // Each later part is compared with the first one, so matching the first part means all
            // the parts match each other.
            for (Int32 i = 1; i < selection.Count; i++)
            {
                var otherSelection = selectedParts[i];
                var otherMetadata = otherSelection.metadata;

                // Order matters: the same metadata objects in a different order count as
                // different.
                if (!MetadataArraysEqual(metadata.basicPropertiesMetadata, otherMetadata.basicPropertiesMetadata)
                    || !MetadataArraysEqual(metadata.advancedPropertiesMetadata, otherMetadata.advancedPropertiesMetadata))
                {
                    return false;
                }

                // This check reads only the first part's metadata. Once the arrays match, that
                // stands for every part, so one entry with allowMultiEditing false rules out
                // multi-editing.
                if (!metadata.basicPropertiesMetadata.Any(meta => !meta.allowMultiEditing) &&
                    !metadata.advancedPropertiesMetadata.Any(meta => !meta.allowMultiEditing))
                {
                    continue;
                }

                return false;

            }

            return true;
        }

        /// <summary>
        /// Compares two arrays by length and then object by object with ScriptableObject equality,
        /// not by content.
        /// </summary>
        private bool MetadataArraysEqual(ScriptableObject[] inFirst, ScriptableObject[] inSecond)
        {
            if (inFirst.Length != inSecond.Length)
            {
                return false;
            }

            for (Int32 i = 0; i < inFirst.Length; i++)
            {
                if (inFirst[i] != inSecond[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
