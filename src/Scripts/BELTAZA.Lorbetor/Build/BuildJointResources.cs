/*
 * Stores the editor-configured presentation data for build joints (colors, icons, names, warnings,
 * tooltip timings and localized hotkey labels) and answers lookups against it. Relationship, type
 * and state metadata live in three separate arrays. Each getter scans one of them linearly and
 * returns the first entry whose key matches. When nothing matches, a fixed fallback is returned:
 * null for sprites and strings, white or black for colors.
 */
using UnityEngine;
using UnityEngine.Serialization;
using I2.Loc;

namespace Lorbetor
{
    [CreateAssetMenu(menuName="Lorbetor/UI/Build Joint Resources", fileName="BuildJointResources")]
    public class BuildJointResources : ScriptableObject
    {
        /// <summary>
        /// Shares its serialized backing field, so callers and the inspector edit the same value.
        /// </summary>
        public Color highlightColor
        {
            get { return m_HighlightColor; }
        }

        /// <summary>
        /// The four hotkey getters rely on the implicit conversion from I2 `LocalizedString` to
        /// `string` to produce their text.
        /// </summary>
        public string hotKeyText
        {
            get { return m_LocHotKeyText; }
        }

        public string prevHotKeyText
        {
            get { return m_LocPrevHotKeyText; }
        }

        public string nextHotKeyText
        {
            get { return m_LocNextHotKeyText; }
        }

        public string disconnectHotKeyText
        {
            get { return m_LocDisconnectHotKeyText; }
        }

        /// <summary>
        /// Seconds of delay before the normal tooltip opens.
        /// </summary>
        public float tooltipDelay
        {
            get { return m_TooltipDelay; }
        }

        /// <summary>
        /// Delay used for warning tooltips; it defaults to 0.2, shorter than the normal 0.5.
        /// </summary>
        public float tooltipWarningDelay
        {
            get { return m_TooltipWarningDelay; }
        }

        /// <summary>
        /// `FormerlySerializedAs` makes data stored under the quoted field name load into this
        /// field, so existing assets keep their entries.
        /// </summary>
        [FormerlySerializedAs("m_JointRelationshipMetadata")] [SerializeField, NonReorderable] public JointRelationshipMetadata[] m_relationshipMetadata;
        [SerializeField, FormerlySerializedAs("m_JointTypeMetadata"), NonReorderable] public JointTypeMetadata[] m_typeMetadata;
        [SerializeField, FormerlySerializedAs("m_JointStateMetadata"), NonReorderable] public JointStateMetadata[] m_StateMetadata;
        [SerializeField, FormerlySerializedAs("m_JointHighlightColor")] public Color m_HighlightColor = Color.yellow;
        [SerializeField] private float m_TooltipDelay = 0.5f;
        [SerializeField] private float m_TooltipWarningDelay = 0.2f;
        [SerializeField] private LocalizedString m_LocHotKeyText;
        [SerializeField] private LocalizedString m_LocPrevHotKeyText;
        [SerializeField] private LocalizedString m_LocNextHotKeyText;
        [SerializeField] private LocalizedString m_LocDisconnectHotKeyText;

        /// <summary>
        /// Always assigns both out sprites. Splitting returns the relationship's `splitIcon` with
        /// no secondary icon, and the joint type is ignored in that case. Otherwise the icon pair
        /// comes from the entry's `icons` list matched by joint type. If a matching relationship
        /// entry has no icon for the type, the outer loop goes on and can still match a later entry
        /// with the same relationship.
        /// </summary>
        public void GetJointIcons(JointRelationship inRelation, JointType inType, BuildJoint.State inState, out Sprite outPrimary, out Sprite outSecondary)
        {
            for(int i = 0, len = m_relationshipMetadata.Length; i < len; ++i)
            {
                if (m_relationshipMetadata[i].relationship == inRelation)
                {
                    if (inState == BuildJoint.State.Splitting)
                    {
                        outPrimary = m_relationshipMetadata[i].splitIcon;
                        outSecondary = null;
                        return;
                    }

                    for(int j = 0, jLen = m_relationshipMetadata[i].icons.Length; j < jLen; ++j)
                    {
                        if (m_relationshipMetadata[i].icons[j].jointType == inType)
                        {
                            outPrimary = m_relationshipMetadata[i].icons[j].icon;
                            outSecondary = m_relationshipMetadata[i].icons[j].secondaryIcon;
                            return;
                        }
                    }
                }
            }

            // Reached when no relationship entry exists, or none has an icon for the type.
            outPrimary = null;
            outSecondary = null;
        }

        /// <summary>
        /// Normal joints are colored by relationship and fall back to white; every other state is
        /// colored by state metadata and falls back to black. For example, an Impeded joint with no
        /// Impeded entry in `m_StateMetadata` comes out black.
        /// </summary>
        public Color GetJointColor(BuildJoint.State inState, JointRelationship inRelationship)
        {
            if (inState == BuildJoint.State.Normal)
            {
                for(int i = 0; i < m_relationshipMetadata.Length; ++i)
                {
                    if (m_relationshipMetadata[i].relationship == inRelationship)
                    {
                        return m_relationshipMetadata[i].color;
                    }
                }

                return Color.white;
            }
            else
            {
                for(int i = 0; i < m_StateMetadata.Length; ++i)
                {
                    if (m_StateMetadata[i].state == inState)
                    {
                        return m_StateMetadata[i].color;
                    }
                }

                return Color.black;
            }
        }

        /// <summary>
        /// Returns null when the relationship has no metadata entry.
        /// </summary>
        public string GetJointRelationshipName(JointRelationship inRelationship)
        {
            for(int i = 0; i < m_relationshipMetadata.Length; ++i)
            {
                if (m_relationshipMetadata[i].relationship == inRelationship)
                {
                    return m_relationshipMetadata[i].name;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on `jointType` only; the overload below first maps command relationships to
        /// their own joint types and then calls this one.
        /// </summary>
        public Sprite GetJointToolIcon(JointType inType)
        {
            for(int i = 0; i < m_typeMetadata.Length; ++i)
            {
                if (m_typeMetadata[i].jointType == inType)
                {
                    return m_typeMetadata[i].toolIcon;
                }
            }

            return null;
        }

        public string GetJointName(JointType inType)
        {
            for(int i = 0; i < m_typeMetadata.Length; ++i)
            {
                if (m_typeMetadata[i].jointType == inType)
                {
                    return m_typeMetadata[i].name;
                }
            }

            return null;
        }

        /// <summary>
        /// For Impeded joints, a type entry wins and its `impededWarning` is returned even when
        /// that value is null. Only when no type entry matches does the search fall through to the
        /// generic per-state warning, which is the only path for all other states.
        /// </summary>
        public string GetJointStateWarning(JointType inType, BuildJoint.State inState)
        {
            if (inState == BuildJoint.State.Impeded)
            {
                for(int i = 0; i < m_typeMetadata.Length; ++i)
                {
                    if (m_typeMetadata[i].jointType == inType)
                    {
                        return m_typeMetadata[i].impededWarning;
                    }
                }
            }

            for (int i = 0; i < m_StateMetadata.Length; ++i)
            {
                if (m_StateMetadata[i].state == inState)
                {
                    return m_StateMetadata[i].warning;
                }
            }

            return null;
        }

        /// <summary>
        /// PreviewCommand and SwitchCommand replace the caller's type with `CommandPreview` or
        /// `CommandSwitch`. Any other relationship uses `inType` unchanged.
        /// </summary>
        public Sprite GetJointToolIcon(JointRelationship inRelationship, JointType inType)
        {
            switch (inRelationship)
            {
                case JointRelationship.PreviewCommand:
                    {
                        inType = JointType.CommandPreview;
                        break;
                    }
                case JointRelationship.SwitchCommand:
                    {
                        inType = JointType.CommandSwitch;
                        break;
                    }
            }

            return GetJointToolIcon(inType);
        }
    }
}
