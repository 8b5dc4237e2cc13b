/*
 * Holds an objective's display data set in the inspector: its type, description, ordering
 * priority, hidden flag and audio flag. The description prefers the localized term when one is
 * set, and instances sort by type first and display priority second.
 */
using BeauUtil;
using I2.Loc;
using System;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [Serializable]
    public sealed class RSObjectiveInfo : IComparable<RSObjectiveInfo>
    {
        #region Inspector

        [SerializeField, Tooltip("Type of objective"), EditModeOnly, AutoEnum] private RSObjectiveType m_Type = RSObjectiveType.Invalid;
        
        [Header("Display")]

        [SerializeField, EditModeOnly, Tooltip("Will be ignored if Loc Description is set.")]
        private string m_Description;

        [SerializeField, EditModeOnly, Tooltip("Description to display in the UI")]
        private LocalizedString m_LocDescription;

        [SerializeField, EditModeOnly, Tooltip("Set this to reorder objectives in the UI")]
        private int m_DisplayPriority = 0;

        [SerializeField, EditModeOnly, Tooltip("If set, this objective will never be displayed in the regular objective UI.")]
        private bool m_Hidden = false;

        [SerializeField, Tooltip("If set, this objective will not play a sound when it is completed")] 
        private bool m_SupressAudioNotification = false;

        #endregion // Inspector

        public RSObjectiveType Type
        {
            get { return m_Type; }
        }

        #region Display

        public string Description
        {
            get
            {
                // A non-empty localization term takes precedence even when the plain m_Description
                // is also filled in.
                if (!string.IsNullOrEmpty(m_LocDescription.mTerm))
                {
                    return m_LocDescription.ToString();
                }
                return m_Description;
            }
        }

        public int DisplayPriority
        {
            get { return m_DisplayPriority; }
        }

        public bool Hidden
        {
            get { return m_Hidden; }
        }

        public bool SupressAudioNotification
        {
            get { return m_SupressAudioNotification; }
        }

        /// <summary>
        /// The audio flag is the only setting changed at runtime, through this method and
        /// UnmuteAudioNotification.
        /// </summary>
        public void MuteAudioNotification()
        {
            m_SupressAudioNotification = true;
        }

        public void UnmuteAudioNotification()
        {
            m_SupressAudioNotification = false;
        }

        #endregion // Display

        public RSObjectiveInfo() { }

        /// <summary>
        /// Copies type, both descriptions, display priority and hidden flag; inOther must be
        /// non-null because its fields are read directly.
        /// </summary>
        public RSObjectiveInfo(RSObjectiveInfo inOther)
        {
            m_Type = inOther.m_Type;
            m_Description = inOther.m_Description;
            m_LocDescription = inOther.m_LocDescription;
            m_DisplayPriority = inOther.m_DisplayPriority;
            m_Hidden = inOther.m_Hidden;
        }

        /// <summary>
        /// Only Optional and Required objectives count as achievable; every other type, including
        /// Invalid, does not.
        /// </summary>
        public bool IsAchievable()
        {
            return Type == RSObjectiveType.Optional || Type == RSObjectiveType.Required;
        }

        /// <summary>
        /// A null other returns -1, so non-null infos sort before null. Otherwise the enum order of
        /// the types decides, and equal types fall back to ascending display priority; for example,
        /// priority 1 sorts before priority 5.
        /// </summary>
        public int CompareTo(RSObjectiveInfo other)
        {
            if (other == null)
            {
                return -1;
            }

            if (m_Type != other.m_Type)
            {
                return m_Type.CompareTo(other.m_Type);
            }

            return m_DisplayPriority.CompareTo(other.m_DisplayPriority);
        }
    }
}
