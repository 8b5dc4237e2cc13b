/*
 * Describes objective ranks in two layers. RSObjectiveRankConfig is a shared asset holding an id,
 * colors, icon, visibility and priority. RSObjectiveRankInfo is a per-objective entry that points
 * at one config, adds name and results-text overrides and a score, and falls back to fixed
 * defaults when no config is assigned. Counter and timer subclasses add the threshold at which
 * their rank becomes active.
 */
using BeauUtil;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Shared rank asset whose values are read only through the getter properties below.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Objectives/Rank Configuration")]
    public class RSObjectiveRankConfig : ScriptableObject
    {
        [SerializeField, Tooltip("What ID should be used to identify this rank"), AutoEnum]
        private RSObjectiveRankId m_Id = RSObjectiveRankId.Incomplete;

        [Header("Display")]

        [SerializeField, Tooltip("Text to display under objective description")]
        private LocalizedString m_LocRankName = null;

        [SerializeField, Tooltip("Text and icon tint")]
        private Color m_BaseColor = Color.white;

        [SerializeField, Tooltip("Rank name and counter tint")]
        private Color m_AltColor = Color.white;

        [SerializeField, Tooltip("Icon to display next to objective description")]
        private Sprite m_Icon = null;

        [SerializeField, Tooltip("Whether or not to force the objective to hide/show in the objectives list")]
        private RSObjectiveVisibility m_UIVisibility = RSObjectiveVisibility.UseDefault;

        [SerializeField, Tooltip("Whether or not to force the objective to hide/show in the results screen")]
        private RSObjectiveVisibility m_ResultsVisibility = RSObjectiveVisibility.UseDefault;

        [Header("Completion")]

        [SerializeField, Tooltip("When multiple ranks may be chosen, the highest priority objective will be used.")]
        private int m_Priority = 0;

        [SerializeField, Tooltip("If set, this rank indicates that the objective is considered complete.")]
        private bool m_CompletesObjective = true;

        public RSObjectiveRankId Id
        {
            get { return m_Id; }
        }

        #region Display

        public string RankName
        {
            get { return m_LocRankName.ToString(); }
        }

        public Sprite Icon
        {
            get { return m_Icon; }
        }

        public Color BaseColor
        {
            get { return m_BaseColor; }
        }

        public Color AltColor
        {
            get { return m_AltColor; }
        }

        public RSObjectiveVisibility UIVisibility
        {
            get { return m_UIVisibility; }
        }

        public RSObjectiveVisibility ResultsVisibility
        {
            get { return m_ResultsVisibility; }
        }

        #endregion // Display

        #region Completion

        public int Priority
        {
            get { return m_Priority; }
        }

        public bool CompletesObjective
        {
            get { return m_CompletesObjective; }
        }

        #endregion // Completion
    }

    /// <summary>
    /// Per-objective rank entry; each accessor reads the config when one is set and otherwise
    /// returns a fixed default.
    /// </summary>
    [System.Serializable]
    public class RSObjectiveRankInfo
    {
        #region Inspector

        [SerializeField, Tooltip("The rank configuration to pull visual information from")] 
        private RSObjectiveRankConfig m_RankConfig = null;

        [Header("Display")]

        [SerializeField, FormerlySerializedAs("m_Name"), Tooltip("Will be ignored if Loc Name Override is set.")] 
        private string m_NameOverride = null;

        [SerializeField, Tooltip("Set this to change the displayed name of the rank in the UI")]
        private LocalizedString m_LocNameOverride;

        [SerializeField, FormerlySerializedAs("m_ResultsDescription"), Tooltip("Will be ignored if Loc Results Text is set.")]
        private string m_ResultsText = null;

        [SerializeField, Tooltip("Set this to change the displayed text in the results UI")]
        private LocalizedString m_LocResultsText;

        [Header("Scoring")]

        [SerializeField]
        private int m_Score = 0;

        #endregion // Inspector

        /// <summary>
        /// Returns the assigned config, which may be null.
        /// </summary>
        public RSObjectiveRankConfig RankConfig()
        {
            return m_RankConfig;
        }

        #region Display

        /// <summary>
        /// Fallback order is the localized override, then the plain override, then the config's
        /// localized rank name, then the literal "No Config". An empty string at any step moves on
        /// to the next.
        /// </summary>
        public string RankName()
        {
            string locName = m_LocNameOverride != null ? m_LocNameOverride.ToString() : null;
            if (!string.IsNullOrEmpty(locName))
            {
                return locName;
            }

            if (!string.IsNullOrEmpty(m_NameOverride))
            {
                return m_NameOverride;
            }

            if (m_RankConfig != null)
            {
                return m_RankConfig.RankName;
            }

            return "No Config";
        }

        /// <summary>
        /// Follows the same fallback pattern as RankName but ends at the objective's own
        /// description, so inObjectiveInfo must be non-null when neither override yields text.
        /// </summary>
        public string ResultsText(RSObjectiveInfo inObjectiveInfo)
        {
            string locText = m_LocResultsText != null ? m_LocResultsText.ToString() : null;
            if (!string.IsNullOrEmpty(locText))
            {
                return locText;
            }

            if (!string.IsNullOrEmpty(m_ResultsText))
            {
                return m_ResultsText;
            }

            return inObjectiveInfo.Description;
        }

        /// <summary>
        /// The value to display in the objective UI for this rank
        /// </summary>
        public virtual float DisplayValue(RSObjective inObjective)
        {
            // The base rank returns -1 whatever objective is passed. Only the counter subclass
            // overrides this, so timer ranks also return -1.
            return -1;
        }

        #endregion // Display

        public int Score()
        {
            return m_Score;
        }

        /// <summary>
        /// Without a config the rank reports Incomplete, the same as the config field's own default
        /// id.
        /// </summary>
        public RSObjectiveRankId Id()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.Id;
            }

            return RSObjectiveRankId.Incomplete;
        }

        public Sprite Icon()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.Icon;
            }

            return null;
        }

        public Color BaseColor()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.BaseColor;
            }

            return Color.white;
        }

        /// <summary>
        /// Without a config the colors fall back differently: base to white and alt to gray, even
        /// though a config's own alt color defaults to white.
        /// </summary>
        public Color AltColor()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.AltColor;
            }

            return Color.gray;
        }

        public RSObjectiveVisibility UIVisibility()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.UIVisibility;
            }

            return RSObjectiveVisibility.UseDefault;
        }

        public RSObjectiveVisibility ResultsVisibility()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.ResultsVisibility;
            }

            return RSObjectiveVisibility.UseDefault;
        }

        #region Completion

        /// <summary>
        /// Unconfigured ranks report priority 0, the same as a config left at its default.
        /// </summary>
        public int Priority()
        {
            if (m_RankConfig != null)
            {
                return m_RankConfig.Priority;
            }

            return 0;
        }

        /// <summary>
        /// An unassigned config yields false, even though a new config asset's flag defaults to
        /// true.
        /// </summary>
        public bool CompletesObjective()
        {
            return m_RankConfig != null && m_RankConfig.CompletesObjective;
        }

        #endregion // Completion
    }

    /// <summary>
    /// Counter rank whose threshold can also be changed at runtime through the setter.
    /// </summary>
    [System.Serializable]
    public sealed class RSCounterObjectiveRankInfo : RSObjectiveRankInfo
    {
        #region Inspector

        [Header("Counter")]
        [SerializeField, Tooltip("The rank will be activated when the counter is above this threshold")]
        private int m_CounterThreshold = 0;

        #endregion // Inspector

        public int CounterThreshold
        {
            get { return m_CounterThreshold; }
            set { m_CounterThreshold = value; }
        }

        /// <summary>
        /// Displays the threshold itself and ignores the objective passed in; for example, a
        /// threshold of 10 shows 10.
        /// </summary>
        public override float DisplayValue(RSObjective inObjective)
        {
            return m_CounterThreshold;
        }
    }

    /// <summary>
    /// Timer rank with its threshold in seconds. It does not override DisplayValue, so it displays
    /// the base value of -1.
    /// </summary>
    [System.Serializable]
    public sealed class RSTimerObjectiveRankInfo : RSObjectiveRankInfo
    {
        #region Inspector

        [Header("Timer")]
        [SerializeField, Tooltip("The rank will be activated when the timer is above this threshold (seconds)")] 
        private float m_TimerThreshold = 0.0f;

        #endregion // Inspector

        public float TimerThreshold
        {
            get { return m_TimerThreshold; }
            set { m_TimerThreshold = value; }
        }
    }
}
