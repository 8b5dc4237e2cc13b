/*
 * Shows one objective as a list row and keeps it in step with that objective. Init binds the row,
 * subscribes UpdateDisplay and ResetDisplay to the objective, and draws it at once. ResetDisplay
 * rebuilds everything, including the fill-bar rank markers, while UpdateDisplay applies progress
 * and rank changes with animated colors. Both pick a layout from the objective's display info:
 * description only, a counter, a 'value / max' bar, a percentage bar or a timer bar, hiding every
 * label that has no content. All rank-color changes share one tween routine, and Clear or
 * OnDestroy must unbind the row before it is reused or dropped.
 */
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BeauCast;
using System;
using System.Collections.Generic;
using BeauUtil;
using BeauUtil.Blocks;
using UnityEngine.Events;
using BeauUtil.Debugger;
using BeauPools;
using BeauRoutine;

namespace Lorbetor
{
    public class ObjectiveItem : MonoBehaviour
    {
        [SerializeField] private Image m_IconImage = null;
        [SerializeField] private TextMeshProUGUI m_DescriptionText = null;
        [SerializeField] private BitAnimation m_BitAnimation = null;
        /// <summary>
        /// Tinted with the type color passed to Init; this color is set once per bind and takes no
        /// part in the rank tweens.
        /// </summary>
        [SerializeField] private Graphic[] m_TypeColorGraphics = null;
        /// <summary>
        /// Tinted with the current rank's base color, or with m_BlockedColor while the objective is
        /// blocked.
        /// </summary>
        [SerializeField] private Graphic[] m_RankColorGraphics = null;
        /// <summary>
        /// Tinted with the current rank's alt color, or with m_BlockedAltColor while the objective
        /// is blocked.
        /// </summary>
        [SerializeField] private Graphic[] m_RankAltColorGraphics = null;
        /// <summary>
        /// Palette shown on the rank graphics while the objective is blocked; the rank's own colors
        /// are still recorded meanwhile.
        /// </summary>
        [SerializeField] private Color m_BlockedColor = new Color();
        [SerializeField] private Color m_BlockedAltColor = new Color();

        [Header("Config")]
        [SerializeField] private float m_BarFillHeight = 10;
        [SerializeField] private float m_PercentageBarFillHeight = 37;

        [Header("Additional Info")]
        [SerializeField] private TextMeshProUGUI m_EmbeddedCounterText = null;
        [SerializeField] private TextMeshProUGUI m_TopText = null;
        [SerializeField] private TextMeshProUGUI m_PercentageText = null;
        [SerializeField] private LayoutElement m_FillContainer = null;
        [SerializeField] private FillBar m_FillBar = null;

        [Header("Animation")]
        [SerializeField] private TweenSettings m_ColorAnimSettings = new TweenSettings(0.2f);
        
        public BitAnimation bitAnimation { get { return m_BitAnimation; } }
        public RSObjective Objective { get { return m_Objective; } }

        public event Action OnObjectiveChanged;

        private RSObjective m_Objective;
        /// <summary>
        /// Last rank colors recorded; tweens start from these, and while blocked they hold the
        /// rank's colors rather than the blocked ones on screen.
        /// </summary>
        private Color m_RankBaseColor;
        private Color m_RankAltColor;
        /// <summary>
        /// Single handle for all color tweens, so Replace and Stop ensure only one tween drives the
        /// rank graphics at a time.
        /// </summary>
        private Routine m_RankColorTween;
        /// <summary>
        /// Blocked state at the last reset or update, which UpdateDisplay compares against to
        /// animate only on a change into blocked.
        /// </summary>
        private bool m_IsBlocked;

        /// <summary>
        /// Created on the first Init and kept for the item's lifetime, so reusing a pooled item
        /// does not register its handlers twice.
        /// </summary>
        private Messenger m_Messenger;

        /// <summary>
        /// The type color is applied even when inObjective is null. The old objective's listeners
        /// are removed before the swap, so a reused item never gets callbacks from an objective it
        /// no longer shows.
        /// </summary>
        public void Init(RSObjective inObjective, Color inTypeColor)
        {
            ApplyTypeColor(inTypeColor);

            if (m_Objective != null)
            {
                m_Objective.DeregisterUpdateListener(UpdateDisplay);
                m_Objective.DeregisterResetListener(ResetDisplay);
            }

            m_Objective = inObjective;

            if (m_Objective != null)
            {
                m_Objective.RegisterUpdateListener(UpdateDisplay);
                m_Objective.RegisterResetListener(ResetDisplay);
                // A full reset draws the current state right away instead of waiting for the
                // objective's next update.
                ResetDisplay(inObjective);

                //Tell certain classes that the objective was changed
                OnObjectiveChanged?.Invoke();
            }

            if (!m_Messenger)
            {
                m_Messenger = Messenger.Require(this)
                .Register(Playspace.Message.LiveModeChangedPost, LateResetDisplay)
                .Register(ResultsUI.Message.OnReplayForce, LateResetDisplay);
            }
        }

        private void LateResetDisplay()
        {
            // Unity's overloaded null comparison lets a message that arrives after destruction do
            // nothing.
            if (this != null && gameObject != null)
            {
                // The redraw runs 0.25 seconds later on a routine hosted by this component and
                // reads m_Objective at that moment, so it draws whichever objective is bound then.
                Routine.Start(this, Sequence.Create(Routine.WaitSeconds(.25f)).Then(Routine.Call(() => ResetDisplay(m_Objective))));
            }
        }

        public void Clear()
        {
            //Used before the item reverts to the pool
            if (m_Objective != null)
            {
                //Deregister callbacks
                m_Objective.DeregisterUpdateListener(UpdateDisplay);
                // Nulling m_Objective afterwards makes the next Init skip deregistration and makes
                // OnDestroy do nothing.
                m_Objective.DeregisterResetListener(ResetDisplay);
                m_Objective = null;
            }
        }

        /// <summary>
        /// Does the same unbinding as Clear for items destroyed while still bound, so the objective
        /// keeps no listener aimed at a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (m_Objective != null)
            {
                //Deregister callbacks
                m_Objective.DeregisterUpdateListener(UpdateDisplay);
                m_Objective.DeregisterResetListener(ResetDisplay);
                m_Objective = null;
            }
        }

        /// <summary>
        /// Full redraw used on bind, on reset callbacks and after live-mode or replay messages.
        /// Unlike UpdateDisplay, it applies colors instantly and rebuilds the fill bar and its
        /// markers through Initialize and InitMarkers.
        /// </summary>
        private void ResetDisplay(RSObjective inObjective)
        {
            // The sum holds either structured display info or a string; the string case hides all
            // counters and the bar, leaving only the icon and description.
            Algebraic.Sum<RSObjective.DisplayInfo, string> displayResult = inObjective.TryGetDisplayInfo();
            RSObjectiveRankInfo currentRank = inObjective.CurrentRank;

            TrySetImage(m_IconImage, currentRank.Icon());
            TrySetText(m_DescriptionText, inObjective.Info.Description);

            m_IsBlocked = inObjective.blocked;

            // When blocked, the rank colors are still stored, because they are the start of the
            // blocked tween and of any later tween back to the rank.
            if (m_IsBlocked)
            {
                m_RankBaseColor = currentRank.BaseColor();
                m_RankAltColor = currentRank.AltColor();
                SetColorsToBlocked();
            }
            else
            {   
                ApplyColors(currentRank.BaseColor(), currentRank.AltColor());
            }

            displayResult.Match(
                delegate (RSObjective.DisplayInfo displayInfo)
                {
                    switch (displayInfo.Type)
                    {
                        case RSObjective.DisplayType.Default:
                            TrySetText(m_TopText, null);
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.gameObject.SetActive(false);
                            }

                            break;
                        case RSObjective.DisplayType.Counter:
                            TrySetText(m_TopText, null);
                            // The value is truncated to int first, so 4.9 shows as 4.
                            TrySetText(m_EmbeddedCounterText, LookupTables.ToStringLookup((int)displayInfo.Value));
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.gameObject.SetActive(false);
                            }
                            break;
                        case RSObjective.DisplayType.CounterWithMax:
                            // Example: Value 3.7 and Max 10 give '3 / 10'; the bar uses
                            // displayInfo.Percentage and does not recompute it from these numbers.
                            TrySetText(m_TopText, "{0} / {1}", (int)displayInfo.Value, displayInfo.Max);
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.preferredHeight = m_BarFillHeight;
                                m_FillContainer.gameObject.SetActive(true);
                                m_FillBar.Initialize(displayInfo.Percentage, m_Objective.IsComplete());
                                // Intermediate-rank markers are built only here; UpdateDisplay
                                // just toggles, recolors or clears them.
                                InitMarkers(inObjective, displayInfo.AdditionalRanks, displayInfo.Max, displayInfo.rankDisplayType);
                            }
                            break;
                        case RSObjective.DisplayType.Percentage:
                            TrySetText(m_TopText, null);
                            TrySetText(m_EmbeddedCounterText, null);
                            // The percentage is truncated, so 0.456 shows as '45%' and 0.999 as
                            // '99%'.
                            TrySetText(m_PercentageText, "{0}%", (int)(displayInfo.Percentage * 100f));
                            if (m_FillContainer)
                            {
                                m_FillContainer.preferredHeight = m_PercentageBarFillHeight;
                                m_FillContainer.gameObject.SetActive(true);
                                m_FillBar.Initialize(displayInfo.Percentage, m_Objective.IsComplete());
                                InitMarkers(inObjective, displayInfo.AdditionalRanks, displayInfo.Max, displayInfo.rankDisplayType);
                            }
                            break;
                        case RSObjective.DisplayType.Timer:
                            // A Value of 75.25 seconds shows as '1:15.25'.
                            TrySetText(m_TopText, FormatTime(displayInfo.Value));
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.preferredHeight = m_BarFillHeight;
                                m_FillContainer.gameObject.SetActive(true);
                                m_FillBar.Initialize(displayInfo.Percentage, m_Objective.IsComplete());
                                InitMarkers(inObjective, displayInfo.AdditionalRanks, displayInfo.Max, displayInfo.rankDisplayType);
                            }
                            break;
                    }
                },
                delegate (string DisplayString)
                {
                    TrySetText(m_TopText, null);
                    TrySetText(m_EmbeddedCounterText, null);
                    TrySetText(m_PercentageText, null);
                    if (m_FillContainer)
                    {
                        m_FillContainer.gameObject.SetActive(false);
                    }
                }
            );

            // Visibility is decided last, after every child is set, so a row hidden by
            // ShouldDisplayInUI is already up to date when it reappears.
            gameObject.SetActive(inObjective.ShouldDisplayInUI());
        }

        /// <summary>
        /// Incremental redraw run by the objective's update callback. Rank colors and markers
        /// change only when inbUpdateRankInfo is true, and the fill bar keeps its existing markers
        /// instead of rebuilding them.
        /// </summary>
        public void UpdateDisplay(RSObjective inObjective, bool inbUpdateRankInfo)
        {
            Algebraic.Sum<RSObjective.DisplayInfo, string> displayResult = inObjective.TryGetDisplayInfo();
            RSObjectiveRankInfo currentRank = inObjective.CurrentRank;
            TrySetImage(m_IconImage, currentRank.Icon());

            // The previous blocked state is captured before it is overwritten, so the change can
            // be detected below.
            bool bwasBlocked = m_IsBlocked;
            m_IsBlocked = inObjective.blocked;

            if (inbUpdateRankInfo)
            {
                if (m_IsBlocked)
                {
                    m_RankBaseColor = currentRank.BaseColor();
                    m_RankAltColor = currentRank.AltColor();

                    // The blocked tween starts only on the change into blocked; staying blocked
                    // just refreshes the stored rank colors.
                    if (bwasBlocked != m_IsBlocked)
                    {
                        SetColorsToBlocked();
                    }
                }
                else if (gameObject.activeSelf)
                {
                    // Only a row whose own active flag is set animates, and that flag is read
                    // before this update's SetActive at the end; an inactive row gets the colors
                    // directly.
                    TweenColors(currentRank.BaseColor(), currentRank.AltColor());
                }
                else
                {
                    ApplyColors(currentRank.BaseColor(), currentRank.AltColor());
                }

                // Markers are refreshed against the new rank without being rebuilt.
                UpdateMarkers(inObjective.CurrentRank);
            }

            displayResult.Match(
                delegate (RSObjective.DisplayInfo displayInfo)
                {
                    switch (displayInfo.Type)
                    {
                        case RSObjective.DisplayType.Default:
                            TrySetText(m_TopText, null);
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.gameObject.SetActive(false);
                            }

                            break;
                        case RSObjective.DisplayType.Counter:
                            TrySetText(m_TopText, null);
                            TrySetText(m_EmbeddedCounterText, LookupTables.ToStringLookup((int)displayInfo.Value));
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.gameObject.SetActive(false);
                            }
                            break;
                        case RSObjective.DisplayType.CounterWithMax:
                            TrySetText(m_TopText, "{0} / {1}", (int)displayInfo.Value, displayInfo.Max);
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.preferredHeight = m_BarFillHeight;
                                m_FillContainer.gameObject.SetActive(true);
                                // SetFill only moves the bar; completion is pushed separately
                                // through SetActive, and markers are cleared once complete if the
                                // display info asks to hide ranks.
                                m_FillBar.SetFill(displayInfo.Percentage, false);
                                m_FillBar.SetActive(m_Objective.IsComplete());
                                if (displayInfo.hideRanksOnComplete && m_Objective.IsComplete())
                                {
                                    m_FillBar.ClearMarkers();
                                }
                            }
                            break;
                        case RSObjective.DisplayType.Percentage:
                            TrySetText(m_TopText, null);
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, "{0}%", (int)(displayInfo.Percentage * 100f));
                            if (m_FillContainer)
                            {
                                m_FillContainer.preferredHeight = m_PercentageBarFillHeight;
                                m_FillContainer.gameObject.SetActive(true);
                                m_FillBar.SetFill(displayInfo.Percentage, false);
                                m_FillBar.SetActive(m_Objective.IsComplete());
                                if (displayInfo.hideRanksOnComplete && m_Objective.IsComplete())
                                {
                                    m_FillBar.ClearMarkers();
                                }
                            }
                            break;
                        case RSObjective.DisplayType.Timer:
                            TrySetText(m_TopText, FormatTime(displayInfo.Value));
                            TrySetText(m_EmbeddedCounterText, null);
                            TrySetText(m_PercentageText, null);
                            if (m_FillContainer)
                            {
                                m_FillContainer.preferredHeight = m_BarFillHeight;
                                m_FillContainer.gameObject.SetActive(true);
                                // The timer layout is the only one that passes true as SetFill's
                                // second argument.
                                m_FillBar.SetFill(displayInfo.Percentage, true);
                                m_FillBar.SetActive(m_Objective.IsComplete());
                                if (displayInfo.hideRanksOnComplete && m_Objective.IsComplete())
                                {
                                    m_FillBar.ClearMarkers();
                                }
                            }
                            break;
                    }
                },
                delegate (string DisplayString)
                {
                    TrySetText(m_TopText, null);
                    TrySetText(m_EmbeddedCounterText, null);
                    TrySetText(m_PercentageText, null);
                    if (m_FillContainer)
                    {
                        m_FillContainer.gameObject.SetActive(false);
                    }
                }
            );

            gameObject.SetActive(inObjective.ShouldDisplayInUI());
        }

        /// <summary>
        /// Builds one marker per additional rank inside the bar. A rank's position is its display
        /// value divided by inMax; it is kept only if above 0 and at most 1, and ranks exactly at
        /// inMax are then dropped. Example: inMax 10 with rank values 0, 5, 10 and 12 gives ratios
        /// 0, 0.5, 1 and 1.2, so only the rank at 5 becomes a marker, at 0.5.
        /// </summary>
        private void InitMarkers(RSObjective inObjective, IEnumerable<RSObjectiveRankInfo> inAdditionalRanks, float inMax, RSObjective.RankDisplayType inRankDisplayType)
        {
            if (!m_FillBar)
            {
                return;
            }

            // The pooled list goes back when the using block exits, including through the early
            // return below.
            using (var extras = PooledList<RSObjectiveRankInfo>.Create())
            {
                foreach (var additional in inAdditionalRanks)
                {
                    var ratio = additional.DisplayValue(inObjective) / inMax;
                    if (ratio > 0 & ratio <= 1)
                    {
                        extras.Add(additional);
                    }
                }
                extras.RemoveAll(x => x.DisplayValue(inObjective) == inMax);

                // FillMarkerAndIcon mode shows no intermediate markers, so the bar ends up with
                // zero markers.
                if (inRankDisplayType == RSObjective.RankDisplayType.FillMarkerAndIcon)
                {
                    extras.Clear();
                }

                if (extras.Count == 0)
                {
                    // Allocating zero removes markers left by an objective this pooled item showed
                    // earlier.
                    m_FillBar.AllocMarkers(0);
                    return;
                }

                m_FillBar.AllocMarkers(extras.Count);
                for (int i = 0; i < extras.Count; i++)
                {
                    var info = extras[i];
                    var marker = m_FillBar.GetMarker(i);
                    // Ranks already reached start active, and UserData keeps the rank so
                    // UpdateMarkers can check it again later.
                    marker.Initialize(info.DisplayValue(inObjective) / inMax, info.BaseColor(), m_Objective.HasRank(info.Id()));
                    marker.UserData = info;
                }
            }

        }

        /// <summary>
        /// Refreshes the existing markers without re-creating them. Each one is active only if the
        /// objective holds that marker's rank, and when the rank just reached completes the
        /// objective, all markers take that rank's base color. Each marker's UserData must hold the
        /// RSObjectiveRankInfo stored by InitMarkers.
        /// </summary>
        private void UpdateMarkers(RSObjectiveRankInfo inRankInfo)
        {
            if (!m_FillBar)
            {
                return;
            }

            for (int i = 0; i < m_FillBar.MarkerCount(); i++)
            {
                var marker = m_FillBar.GetMarker(i);
                var info = (RSObjectiveRankInfo)marker.UserData;
                marker.SetActive(m_Objective.HasRank(info.Id()));

                if (inRankInfo.RankConfig().CompletesObjective)
                {
                    marker.SetColor(inRankInfo.RankConfig().BaseColor);
                }
            }
        }

        #region Graphic Helpers

        void ApplyTypeColor(Color inTypeColor) {
            foreach (var graphic in m_TypeColorGraphics) {
                RendererUtil.SetColor(graphic, inTypeColor);
            }
        }

        /// <summary>
        /// Stops any running rank tween first; otherwise its next step would overwrite the colors
        /// set here.
        /// </summary>
        void ApplyColors (Color inBaseColor, Color inAltColor) {
            m_RankColorTween.Stop();
            ApplyColorsInt(inBaseColor, inAltColor);
        }

        /// <summary>
        /// Records the colors as well as drawing them, so whatever is on screen, including
        /// mid-tween values, is where the next tween starts.
        /// </summary>
        void ApplyColorsInt(Color inBaseColor, Color inAltColor) {
            m_RankBaseColor = inBaseColor;
            m_RankAltColor = inAltColor;

            foreach (var graphic in m_RankColorGraphics) {
                TrySetColor(graphic, inBaseColor);
            }
            foreach(var graphic in m_RankAltColorGraphics) {
                TrySetColor(graphic, inAltColor);
            }
        }

        /// <summary>
        /// Lerps from the recorded colors to the targets. Replace stops a tween already running,
        /// and because each step records its value, the new tween picks up where the old one
        /// stopped.
        /// </summary>
        void TweenColors (Color inRankColor, Color inRankAltColor) {
            var currentRankColor = m_RankBaseColor;
            var currentRankAltColor = m_RankAltColor;

            m_RankColorTween.Replace(this, Tween.ZeroToOne(
                (f) => {
                    Color newRankColor = Color.LerpUnclamped(currentRankColor, inRankColor, f);
                    Color newRankAltColor = Color.LerpUnclamped(currentRankAltColor, inRankAltColor, f);
                    ApplyColorsInt(newRankColor, newRankAltColor);
                }, m_ColorAnimSettings));
        }

        /// <summary>
        /// Moves the rank graphics to the blocked palette: instantly when the object is inactive in
        /// the hierarchy, otherwise by tween. Unlike ApplyColorsInt, the local inColor helper
        /// leaves m_RankBaseColor and m_RankAltColor alone, so they keep the rank colors
        /// throughout.
        /// </summary>
        void SetColorsToBlocked() {

            if(!gameObject.activeInHierarchy) {
                inColor(m_BlockedColor, m_BlockedAltColor);
                return;
            }

            var currentRankColor = m_RankBaseColor;
            var currentRankAltColor = m_RankAltColor;

            m_RankColorTween.Replace(this, Tween.ZeroToOne(
                (f) => {
                    Color newRankColor = Color.LerpUnclamped(currentRankColor, m_BlockedColor, f);
                    Color newRankAltColor = Color.LerpUnclamped(currentRankAltColor, m_BlockedAltColor, f);
                    inColor(newRankColor, newRankAltColor);
                }, m_ColorAnimSettings));

            void inColor(Color inBase, Color inAlt) {
                foreach (var graphic in m_RankColorGraphics) {
                    TrySetColor(graphic, inBase);
                }
                foreach (var graphic in m_RankAltColorGraphics) {
                    TrySetColor(graphic, inAlt);
                }
            }
        }

        #endregion //Graphic Helpers

        #region Text and Image Helpers
        static void TrySetColor (Graphic inGraphic, Color inColor) {
            if (inGraphic) {
                RendererUtil.SetColor(inGraphic, inColor);
            }
        }

        /// <summary>
        /// A missing Image component is ignored, and a null sprite hides the image and clears its
        /// sprite instead of showing it empty.
        /// </summary>
        static void TrySetImage (Image inTextGraphic, Sprite inImage) {
            if (inTextGraphic) {
                if (!inImage) {
                    inTextGraphic.gameObject.SetActive(false);
                    inTextGraphic.sprite = null;
                    return;
                }

                inTextGraphic.sprite = inImage;
                inTextGraphic.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Null or empty text hides the label and clears it; each layout passes null this way to
        /// turn off the fields it does not use.
        /// </summary>
        static void TrySetText(TextMeshProUGUI inTextGraphic, string inText) {
            if (inTextGraphic) {
                if (string.IsNullOrEmpty(inText)) {
                    inTextGraphic.gameObject.SetActive(false);
                    inTextGraphic.text = string.Empty;
                    return;
                }

                inTextGraphic.text = inText;
                inTextGraphic.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Only the format string is checked for emptiness, so with a non-empty format the label is
        /// always shown, whatever the arguments produce.
        /// </summary>
        static void TrySetText(TextMeshProUGUI inTextGraphic, string inTextFormat, params object[] inArgs)
        {
            if (inTextGraphic)
            {
                if (string.IsNullOrEmpty(inTextFormat))
                {
                    inTextGraphic.gameObject.SetActive(false);
                    inTextGraphic.text = string.Empty;
                    return;
                }

                inTextGraphic.text = string.Format(inTextFormat, inArgs);
                inTextGraphic.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Minutes, seconds and hundredths, each truncated: 125.5 gives 2, 5 and 50, shown as
        /// '2:05.50'. Minutes are neither padded nor capped, so 3600 shows as '60:00.00'.
        /// </summary>
        private static string FormatTime(float inSeconds)
        {
            return string.Format("{0}:{1:00}.{2:00}", (int)(inSeconds / 60), (int)(inSeconds % 60), (int)((inSeconds % 1) * 100));
        }

        #endregion //Text and Image Helpers
    }
}
