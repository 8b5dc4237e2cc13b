/*
 * Drives the single tooltip panel belonging to a hand, opening it after a delay for a Tooltip and
 * closing it with a shrink animation. Open, Close and CloseInstant coordinate two BeauRoutine
 * routines, and m_Delaying and isOpen record whether the panel is still waiting or already
 * visible. SetTooltip copies a Tooltip's text into the panel, then clears the stats and raises the
 * tooltip's OnOpen. Listeners can then call DisplayPartMetadata or DisplayConstructMetadata to
 * fill in stats, tags, a guide and a spinning 3D model icon. The icon is borrowed from
 * InventoryManager's model icon cache and handed back whenever the panel closes or shows another
 * icon.
 */
using System;
using System.Collections;
using System.Linq;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using Lorbetor.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Algebraic;
using Lorbetor.GameModes;

namespace Lorbetor
{
    /// <summary>
    /// Tooltip UI.
    /// </summary>
    public class TooltipUI : MonoBehaviour
    {
        public const float DefaultDelay = 0.2f;

        /// <summary>
        /// Scale the holder shrinks to when closed, so the next open grows it from nearly nothing.
        /// </summary>
        private const float k_CloseScale = 0.01f;

        /// <summary>
        /// Distance in panel units between the tooltip's screen point and the panel corner in
        /// desktop mode.
        /// </summary>
        private const float k_DesktopOffset = 40f;

        #region Inspector

        [SerializeField]
        [FormerlySerializedAs("platformMode")]
        private PlatformMode m_PlatformMode;

        [SerializeField]
        [FormerlySerializedAs("holder")]
        private Transform m_Holder;

        [SerializeField]
        [FormerlySerializedAs("tmp_titleText")]
        private TextMeshProUGUI m_TitleText;

        [SerializeField]
        [FormerlySerializedAs("tmp_descriptionText")]
        private TextMeshProUGUI m_DescriptionText;

        [SerializeField]
        [FormerlySerializedAs("warningHolder")]
        private GameObject m_WarningHolder;
        
        [SerializeField]
        [FormerlySerializedAs("tmp_warningText")]
        private TextMeshProUGUI m_WarningText;

        [SerializeField]
        [FormerlySerializedAs("statsHolder")]
        private GameObject m_StatsHolder;
        
        [SerializeField]
        [FormerlySerializedAs("tmp_massText")]
        private TextMeshProUGUI m_MassText;

        [SerializeField]
        [FormerlySerializedAs("tmp_sizeText")]
        private TextMeshProUGUI m_SizeText;

        [SerializeField]
        [FormerlySerializedAs("tmp_costText")]
        private TextMeshProUGUI m_CostText;

        [SerializeField] private TextMeshProUGUI m_CostPerUnitText;
        [SerializeField] private LocalizedString m_CostPerUnitFormatStr;
        [SerializeField] private Animator        m_CostPerUnitAnimator;
        [SerializeField] private string          m_CostAnimBoolParam = "CostPerUnit";

        [SerializeField]
        [FormerlySerializedAs("tmp_powerText")]
        private TextMeshProUGUI m_PowerText;

        [SerializeField]
        [FormerlySerializedAs("iconHolder")]
        private RectTransform m_IconHolder;

        [SerializeField]
        private TooltipGuideUI m_GuideUI;

        [SerializeField]
        private InventoryTagList m_TagList;

        [SerializeField]
        private InventoryFilterConfig m_FilterConfig;

        #endregion // Inspector

        /// <summary>
        /// Read by Tooltip when deciding whether the desktop hand may show tooltips; objects on the
        /// desktop UI layer are allowed even when this is false.
        /// </summary>
        [NonSerialized] public bool useHandEvents = true;

        public bool isOpen { get; private set;  }

        /// <summary>
        /// Overwritten in Awake with the holder's authored x scale; the open animation scales back
        /// to this value.
        /// </summary>
        private float m_OpenScale = 0.8f;

        private Routine m_OpenRoutine;
        private Routine m_CloseRoutine;
        private Routine m_IconRoutine;

        /// <summary>
        /// True while OpenRoutine is waiting out its delay, meaning the panel has not appeared yet.
        /// </summary>
        private bool m_Delaying = false;

        private Tooltip m_CurrentTooltip = null;
        private IModelIcon m_ModelIcon = null;

        private Camera m_DesktopCamera;

        #region Unity Events

        private void Awake()
        {
            // This must run before Start calls CloseInstant, which shrinks the holder and would
            // lose the authored scale.
            m_OpenScale = m_Holder.localScale.x;

            // Construct filters are wrapped with Inr and part filters with Inl into one sum type,
            // so a single tag list can hold both kinds.
            var constructDatas =
                from filter in m_FilterConfig.constructFilterData
                where filter.ShowAsTag
                select new InventoryTagData()
                {
                    flags = SumUtil.Inr<PartFilterFlags, ConstructFilterFlags>(filter.Filter),
                    primaryColor = filter.PrimaryColor,
                    secondaryColor = filter.AltColor,
                    title = (string) filter.Description
                };
            
            var partDatas =
                from filter in m_FilterConfig.partFilterData
                where filter.ShowAsTag
                select new InventoryTagData()
                {
                    flags = SumUtil.Inl<PartFilterFlags, ConstructFilterFlags>(filter.Filter),
                    primaryColor = filter.PrimaryColor,
                    secondaryColor = filter.AltColor,
                    title = (string) filter.Description
                };

            var allDatas = constructDatas.Concat(partDatas);

            m_TagList.Populate(allDatas);
        }

        private void Start()
        {
            // Only desktop mode needs the camera for screen placement and a resize hook to
            // reposition the panel.
            if (m_PlatformMode == PlatformMode.Desktop)
            {
                DesktopPlayer desktop = PlayerManager.desktopPlayer;
                m_DesktopCamera = desktop.cameraController.camera;

                desktop.UI.viewport.onResize += OnViewportResized;
            }

            // Starts hidden and shrunk whatever the prefab's saved state was.
            CloseInstant();
        }

        void OnDestroy()
        {
            ReturnModelIcon();
        }

        #endregion // Unity Events

        public void Open(Tooltip inTip)
        {
            // A panel that is still delaying or closed restarts the open routine; one that is
            // already visible just swaps its content in place.
            if (m_Delaying || !isOpen)
            {
                isOpen = true;
                // The delay is skipped when a close animation is running, so moving straight from
                // one tooltip to the next feels instant, unless forceDelay is set.
                m_OpenRoutine.Replace(this, OpenRoutine(inTip, (m_CloseRoutine.Exists() && !m_Delaying && !inTip.forceDelay) ? 0 : inTip.openDelay)).SetPhase(RoutinePhase.Manual);
            }
            else if (inTip != null)
            {
                SetTooltip(inTip);
            }
        }

        public void Close(Tooltip inTip)
        {
            // The current tooltip is captured first so the close animation can still notify it,
            // even though the reference is cleared below.
            var tempTooltip = m_CurrentTooltip;
            if (m_CurrentTooltip == inTip)
            {
                m_CurrentTooltip = null;
            }

            // If the delay had not finished, the panel was never shown, so there is nothing to
            // animate away.
            if (!m_Delaying && isOpen)
            {
                m_CloseRoutine.Replace(this, CloseRoutine(tempTooltip)).SetPhase(RoutinePhase.Manual);
            }
            m_Delaying = false;
            isOpen = false;
            m_OpenRoutine.Stop();
        }

        public void CloseInstant()
        {
            m_Delaying = false;
            isOpen = false;
            m_OpenRoutine.Stop();
            m_CloseRoutine.Stop();
            // When the holder is nested under another object, that parent is the object toggled;
            // OpenRoutine and CloseRoutine use the same rule.
            if (m_Holder.parent == transform)
            {
                m_Holder.gameObject.SetActive(false);
            }
            else
            {
                m_Holder.parent.gameObject.SetActive(false);
            }
            m_Holder.localScale = new Vector3(k_CloseScale, k_CloseScale, k_CloseScale);
            ReturnModelIcon();
        }

        #region Routines

        private IEnumerator OpenRoutine(Tooltip inTip, float delay)
        {
            if (delay > 0)
            {
                m_Delaying = true;
                // A float yielded to BeauRoutine waits that many seconds; during the wait Close
                // can cancel without animating.
                yield return delay;
                m_Delaying = false;
            }

            // Stops a pending close so it cannot hide the panel after this open has made it
            // visible.
            m_CloseRoutine.Stop();

            if (inTip != null)
            {
                SetTooltip(inTip);
            }

            if (m_Holder.parent == transform)
            {
                m_Holder.gameObject.SetActive(true);
            }
            else
            {
                m_Holder.parent.gameObject.SetActive(true);
            }
            yield return m_Holder.ScaleTo(m_OpenScale, 0.15f, Axis.XYZ).Ease(Curve.BackOut);
        }

        private IEnumerator CloseRoutine(Tooltip inTooltip)
        {
            // Shrinks over DefaultDelay seconds, and only after that hides the panel, returns the
            // icon and tells the tooltip it closed.
            yield return m_Holder.ScaleTo(k_CloseScale, DefaultDelay, Axis.XYZ).Ease(Curve.CubeOut);
            if (m_Holder.parent == transform)
            {
                m_Holder.gameObject.SetActive(false);
            }
            else
            {
                m_Holder.parent.gameObject.SetActive(false);
            }
            ReturnModelIcon();

            if (inTooltip != null)
            {
                inTooltip.OnClose(this);
            }
        }
        
        private void OnViewportResized(RectTransform inTransform)
        {
            if (isOpen && m_CurrentTooltip != null)
            {
                UpdateDesktopPosition();
            }
        }
        
        /// <summary>
        /// Picks the screen quadrant of the tooltip's point and pivots the panel toward the screen
        /// centre: a point at x 300 on a 1920-pixel camera is in the left half, so the pivot x is 0
        /// and the offset is +40, and the panel grows to the right.
        /// </summary>
        private void UpdateDesktopPosition()
        {
            if (m_CurrentTooltip == null)
            {
                return;
            }

            Vector2 anchor;
            Vector2 offset;

            Vector2 tipPosition;
            if (m_CurrentTooltip.transform is RectTransform)
            {
                // UI elements use the overlay screen mapping with no camera; world objects are
                // projected through the desktop camera.
                tipPosition = RectTransformUtility.WorldToScreenPoint(null, m_CurrentTooltip.transform.position);
            }
            else
            {
                tipPosition = m_DesktopCamera.WorldToScreenPoint(m_CurrentTooltip.transform.position);
            }

            if (tipPosition.x < m_DesktopCamera.pixelWidth * 0.5f)
            {
                anchor.x = 0;
                offset.x = k_DesktopOffset;
            }
            else
            {
                anchor.x = 1;
                offset.x = -k_DesktopOffset;
            }

            if (tipPosition.y < m_DesktopCamera.pixelHeight * 0.5f)
            {
                anchor.y = 0;
                offset.y = k_DesktopOffset;
            }
            else
            {
                anchor.y = 1;
                offset.y = -k_DesktopOffset;
            }

            ((RectTransform) m_Holder).pivot = anchor;
            Vector2 localPosition;

            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) transform.parent, tipPosition, null, out localPosition);
            transform.localPosition = localPosition + offset;
        }

        #endregion // Routines

        #region UI

        /// <summary>
        /// HideStats runs before OnOpen so that listeners start from an empty stats area and fill
        /// in only what applies.
        /// </summary>
        private void SetTooltip(Tooltip inTip)
        {
            m_CurrentTooltip = inTip;
            if (Platform.mode == PlatformMode.Desktop)
            {
                UpdateDesktopPosition();
            }

            m_TitleText.text = inTip.title;
            m_DescriptionText.text = inTip.description;
            SetWarning(inTip.warning);
            // The description line is hidden when empty so no blank gap is left in the layout.
            m_DescriptionText.gameObject.SetActive(!string.IsNullOrEmpty(m_DescriptionText.text));
            HideStats();
            m_CurrentTooltip.OnOpen(this);
        }

        public void SetTitle(string inTitle)
        {
            m_TitleText.text = inTitle;
        }

        public void SetDescription(string inDescription)
        {
            m_DescriptionText.text = inDescription;
        }

        public void SetWarning(string inWarning)
        {
            if (!String.IsNullOrEmpty(inWarning))
            {
                m_WarningHolder.SetActive(transform);
                m_WarningText.text = inWarning;
            }
            else
            {
                m_WarningHolder.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the stats area for a part, then shows the tags, icon and guide that belong to it.
        /// </summary>
        public void DisplayPartMetadata(PartMetadata inMetadata)
        {
            m_StatsHolder.SetActive(true);

            PartFilterFlags filters = inMetadata.GetFilter(); 
            
            // Featured and New come from the lock state table instead of the part itself and are
            // added as extra tag flags.
            if (InventoryManager.I.partsLockStateTable.GetState(inMetadata.hashId) == LockState.Featured)
            {
                filters |= PartFilterFlags.Featured;
            }
            if (InventoryManager.I.partsLockStateTable.GetState(inMetadata.hashId) == LockState.New)
            {
                filters |= PartFilterFlags.New;
            }

            foreach (var meta in m_TagList.partTable)
            {
                // A tag is shown when its flags share at least one bit with the part's flags.
                meta.Value.gameObject.SetActive((meta.Key & filters) != 0);
            }

            m_MassText.text = inMetadata.mass.ToString("F", LocalizationManager.CurrentCulture);
            m_MassText.transform.parent.gameObject.SetActive(true);
            m_SizeText.text = inMetadata.dimensions;
            m_SizeText.transform.parent.gameObject.SetActive(true);

            m_CostPerUnitAnimator.SetTrigger("Reset");
            m_CostText.text = CostGameMode.CostFormat((int) inMetadata.cost);
            // Resizable parts also get a per-unit cost: a cost of 120 on a 2 by 3 by 2 size is 12
            // units, which gives 10 per unit.
            if (inMetadata.isResizable && inMetadata.prefab != null && inMetadata.prefab.resizer != null)
            {
                ResizerBase resizer = inMetadata.prefab.resizer;
                float costPerUnit = inMetadata.cost / Mathf.Max(1, resizer.sizeAfterPlacement.x * resizer.sizeAfterPlacement.y * resizer.sizeAfterPlacement.z);
                bool hasSingularUnit = (resizer.sizeAfterPlacement.x * resizer.sizeAfterPlacement.y * resizer.sizeAfterPlacement.z) == 1;
                // For a size of exactly one unit, the main cost line itself switches to the
                // per-unit format and the animator bool stays false.
                if (hasSingularUnit)
                {
                    m_CostText.text = String.Format(m_CostPerUnitFormatStr, CostGameMode.CostFormat(Mathf.RoundToInt(costPerUnit)));
                }
                m_CostPerUnitText.text = string.Format(m_CostPerUnitFormatStr, CostGameMode.CostFormat(Mathf.RoundToInt(costPerUnit)));
                m_CostPerUnitAnimator.SetBool(m_CostAnimBoolParam, !hasSingularUnit);
            }
            else
            {
                m_CostPerUnitAnimator.SetBool(m_CostAnimBoolParam, false);
            }
            // A zero cost hides the whole cost row, including any per-unit text set above.
            m_CostText.transform.parent.gameObject.SetActive(inMetadata.cost != 0);

            m_PowerText.text = inMetadata.prefab.powerDraw.ToString();
            m_PowerText.transform.parent.gameObject.SetActive(inMetadata.prefab.powerDraw != 0);

            CheckoutModelIcon(inMetadata.id, inMetadata);
            m_GuideUI.SetGuide(inMetadata);
        }

        /// <summary>
        /// Constructs show cost and mass only; size and power rows are hidden because constructs do
        /// not fill them.
        /// </summary>
        public void DisplayConstructMetadata(ConstructMetadata inMetadata)
        {
            m_StatsHolder.SetActive(true);
            
            ConstructFilterFlags filters = inMetadata.GetFilter();

            foreach (var meta in m_TagList.constructTable)
            {
                meta.Value.gameObject.SetActive((meta.Key & filters) != 0);
            }

            m_CostText.text = CostGameMode.CostFormat((int) inMetadata.cost);
            m_CostPerUnitAnimator.SetBool(m_CostAnimBoolParam, false);
            m_CostText.transform.parent.gameObject.SetActive(true);
            m_MassText.text = inMetadata.mass.ToString("F", LocalizationManager.CurrentCulture);
            m_MassText.transform.parent.gameObject.SetActive(true);
            m_SizeText.transform.parent.gameObject.SetActive(false);
            m_PowerText.transform.parent.gameObject.SetActive(false);

            CheckoutModelIcon(inMetadata.id, inMetadata);
            m_GuideUI.SetGuide(inMetadata);
        }

        private void HideStats()
        {
            m_StatsHolder.SetActive(false);
            foreach (InventoryTagItem item in m_TagList.items)
            {
                item.gameObject.SetActive(false);
            }
            // Passing null makes the guide UI hide itself.
            m_GuideUI.SetGuide(null);
        }

        /// <summary>
        /// Any previous icon is returned first so the panel never holds more than one cached icon.
        /// </summary>
        private void CheckoutModelIcon(string inModelKey, IIconProperties inMetadata)
        {
            ReturnModelIcon();

            // The rotation is reset because IconRoutine keeps spinning the holder.
            m_IconHolder.localRotation = Quaternion.identity;
            m_ModelIcon = InventoryManager.I.modelIconCache.Checkout(inModelKey, m_IconHolder);
            if (m_ModelIcon == null)
            {
                return;
            }

            m_ModelIcon.SetPlatformMode(m_PlatformMode);
            if (m_ModelIcon is PartModelIcon)
            {
                (m_ModelIcon as PartModelIcon).SetProperties(inMetadata);
            }
            else if (m_ModelIcon is ConstructModelIcon)
            {
                (m_ModelIcon as ConstructModelIcon).SetProperties(inMetadata);
            }

            // Fits the model's largest side to the holder width: a 200-unit-wide holder and bounds
            // of 4 by 2 by 1 give 50 per world unit, and an iconScale of 1.2 makes the scale 60.
            float widthInPixels = m_IconHolder.rect.width;
            Vector3 modelBounds = m_ModelIcon.bounds.size;
            float largestDimension = Mathf.Max(modelBounds.x, modelBounds.y, modelBounds.z);
            float pixelsPerWorldUnit = widthInPixels / largestDimension;
            float scale = pixelsPerWorldUnit * inMetadata.iconScale;
            m_ModelIcon.model.transform.localScale = new Vector3(scale, scale, scale);

            Quaternion rotation = Quaternion.Euler(inMetadata.iconRotation);
            // Moves the rotated bounds centre to the origin, then adds iconOffset converted to
            // holder units.
            Vector3 position = rotation * m_ModelIcon.bounds.center * -scale + inMetadata.iconOffset * pixelsPerWorldUnit;
            m_ModelIcon.model.transform.localPosition = position;
            m_ModelIcon.model.transform.localRotation = rotation;

            m_IconRoutine.Replace(this, IconRoutine());
        }

        private void ReturnModelIcon()
        {
            // Checks InventoryManager.Exists before touching InventoryManager.I, and stops the
            // spin before the icon goes back to the cache.
            if (m_ModelIcon != null && InventoryManager.Exists)
            {
                m_IconRoutine.Stop();
                InventoryManager.I.modelIconCache.Return(m_ModelIcon);
                m_ModelIcon = null;
            }
        }

        private IEnumerator IconRoutine()
        {
            // Spins the holder one full turn about Y every 5 seconds, looping until stopped.
            return m_IconHolder.RotateTo(360, 5, Axis.Y, Space.Self, AngleMode.Rotate).Loop();
        }
        #endregion // UI
    }
}
