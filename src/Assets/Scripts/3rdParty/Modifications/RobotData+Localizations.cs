/*
 * Swaps strings in loaded robot data that begin with "loc/" for their I2 Localization
 * translations, editing the data in place. Both extension methods return at once unless the data
 * reports it could hold such keys. They share one transmitter pass, covering transmitter and
 * action names. Strings without the prefix, and keys the lookup cannot find, stay unchanged.
 */
using System;
using System.Collections.Generic;
using BeauUtil;
using I2.Loc;

namespace Lorbetor
{
    static public class RobotDataLocalizingExt
    {
        const string PrefixForKeys = "loc/";
        
        /// <summary>
        /// The prefix is stripped before lookup, so "loc/Foo" looks up the term "Foo". A successful
        /// result also has its localization parameters applied. On failure, translation may still
        /// hold whatever the lookup wrote, so callers only use it when true is returned.
        /// </summary>
        static bool TryLocalize(string input, out string translation)
        {
            if (String.IsNullOrEmpty(input)
                || !input.StartsWith(PrefixForKeys))
            {
                translation = null;
                return false;
            }

            string term = input.Substring(PrefixForKeys.Length);
            
            if (LocalizationManager.TryGetTranslation(term, out translation, true, 0, true))
            {
                LocalizationManager.ApplyLocalizationParams(ref translation, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always true, so in practice the only gate is CouldContainLocalizedKeys.
        /// </summary>
        static bool LocalizeKeysOnLoadingDevBots()
        {
            return true;
        }
        
        static void LocalizeTransmitterList(List<TransmitterData> inTransmitters)
        {
            for (int i = 0; i < inTransmitters.Count; i++)
            {
                TransmitterData transmitter = inTransmitters[i];
                if (TryLocalize(transmitter.name, out string translation))
                {
                    // The element is written back so the change holds when TransmitterData is a
                    // value type and the local is a copy. Actions are written back by index for
                    // the same reason.
                    transmitter.name = translation;
                    inTransmitters[i] = transmitter;
                }

                for (int j = 0; j < transmitter.actions.Count; j++)
                {
                    TransmitterActionData action = transmitter.actions[j];
                    if (TryLocalize(action.name, out translation))
                    {
                        action.name = translation;
                        transmitter.actions[j] = action;
                    }
                }
            }
        }

        static public void LocalizeIfRequired(this RobotData inData)
        {
            if (!inData.CouldContainLocalizedKeys || !LocalizeKeysOnLoadingDevBots())
                return;
            
            LocalizeTransmitterList(inData.transmitters);
            
            // Themes are edited through the loop variable with no write-back, so the change lands
            // on the theme objects themselves.
            foreach (PaintTheme theme in inData.userPaintThemes)
            {
                if (TryLocalize(theme.themeName, out string translation))
                {
                    theme.themeName = translation;
                }
            }

            if (TryLocalize(inData.defaultPaintTheme.themeName, out string transl))
            {
                inData.defaultPaintTheme.themeName = transl;
            }

            for (int i = 0; i < inData.parts.Count; i++)
            {
                // Entries that are not PartData, or that have no properties, are skipped.
                var part = inData.parts[i] as PartData;

                if (part == null || part.properties == null)
                    continue;

                foreach (var (_, property) in part.properties.pairs)
                {
                    // Only string-valued properties are checked; other value types pass through
                    // untouched.
                    if (property.ObjectValue is string prefabVal
                        && TryLocalize(prefabVal, out string outputString))
                    {
                        property.ObjectValue = outputString;
                    }
                }
            }
        }

        static public void LocalizeIfRequired(this RobotMetadata inData)
        {
            if (!inData.CouldContainLocalizedKeys || !LocalizeKeysOnLoadingDevBots())
                return;
            
            LocalizeTransmitterList(inData.transmitters);

            if (TryLocalize(inData.description, out string translation))
            {
                inData.description = translation;
            }
        }
    }
}
