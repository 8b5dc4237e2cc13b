/*
 * A ScriptableObject asset, created from the Lorbetor Materials menu, that pairs a pattern id with
 * a localized display name and exposes both read-only.
 */
using System;
using I2.Loc;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    [CreateAssetMenu(menuName = "Lorbetor Materials/Theme Texture Data", fileName = "ThemeTextureData", order = 0)]
    public class ThemeTextureData : ScriptableObject
    {
        [SerializeField, PatternId] private string m_PatternId = null;
        [SerializeField, Tooltip("Unused at the moment")] private LocalizedString m_DisplayName = null;

        public string PatternID { get { return m_PatternId; } }
        public LocalizedString DisplayName { get { return m_DisplayName; } }
    }
}
