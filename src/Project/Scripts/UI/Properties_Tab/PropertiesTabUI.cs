/*
 * Builds the editable property panel for the parts selected in a part list, and routes property
 * edits into undo/redo. PropertiesTabUI rebuilds everything whenever the selection or the
 * advanced-properties setting changes. It recycles pooled controls, picks one control per property
 * from the first selected part's metadata, binds it to that property on every selected part, then
 * splits the controls across pages by measured height. PropertyButtonHandler wraps the part list
 * and swaps its selection callback while port assignment mode is active. TogglePropertyBinding
 * keeps a UI toggle and a bool property in sync in both directions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BeauCast;
using BeauPools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UtilityUI;

namespace Lorbetor {
  public class PropertiesTabUI : UIBehaviour {
    #region Data.

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    [Header("Platform"), SerializeField]
    protected PlatformMode m_PlatformMode;

    /// <summary>
    /// Optional tab toggle; when set, SetVisible switches this toggle instead of activating the
    /// GameObject.
    /// </summary>
    [Header("Configurable Parts"), SerializeField]
    protected BadgedToggleItem m_Toggle;
    [SerializeField, FormerlySerializedAs("m_PartsList")]
    private ConfigurablePartListUI m_PartListUIField;

    [Header("Properties"), SerializeField]
    private PagesControl m_PropertyPages = default;
    [SerializeField]
    private VerticalLayoutGroup m_LayoutGroup = default;
    [SerializeField]
    private Toggle m_AdvancedToggle;
    [SerializeField]
    private TextMeshProUGUI m_MessageText;

    [Header("Port Assignment Toggle Color"), SerializeField]
    private ColorBlock m_PartListPortAssignmentColors = ColorBlock.defaultColorBlock;

    [SerializeField]
    private Transform m_HiddenControls = default;

    [Header("Property Control Templates"), SerializeField]
    private PropertyInputField m_FieldTemplate;
    [SerializeField]
    private PropertySlider m_SliderTemplate;
    [SerializeField]
    private PropertyToggle m_ToggleTemplate;
    [SerializeField]
    private FlipPropertyToggle m_FlipToggleTemplate;
    [SerializeField]
    private PropertyAnglesSlider m_AnglesSliderTemplate;
    [SerializeField]
    private PropertyScriptHub m_ScriptHubTemplate;
    [SerializeField]
    private PropertyReadOnlyFloat m_ReadOnlyFloatTemplate;
    [SerializeField]
    private LayoutText m_TitleTemplate = default;

    [Header("Strings"), SerializeField]
    private I2.Loc.LocalizedString m_NoSelectionString;
    [SerializeField]
    private I2.Loc.LocalizedString m_NoMultiEditString;
    [SerializeField]
    private I2.Loc.LocalizedString m_NoPropertiesString;
    [SerializeField]
    private I2.Loc.LocalizedString m_BasicTitleString;
    [SerializeField]
    private I2.Loc.LocalizedString m_AdvancedTitleString;

    /// <summary>
    /// Title and control layout elements in build order; LayoutPropertyControls paginates them in
    /// this sequence.
    /// </summary>
    private List<LayoutElement> m_LayoutElements = new List<LayoutElement>();
    /// <summary>
    /// One handle per built control, deregistered before the controls are recycled.
    /// </summary>
    private List<IEditHandle> m_EditHandles = new List<IEditHandle>();

    private TemplatePool<LayoutText> m_TitlePool;
    private TemplatePool<PropertyInputField> m_FieldPool;
    private TemplatePool<PropertySlider> m_SliderPool;
    private TemplatePool<PropertyAnglesSlider> m_AnglesSliderPool;
    private TemplatePool<PropertyToggle> m_TogglePool;
    private TemplatePool<FlipPropertyToggle> m_FlipTogglePool;
    private TemplatePool<PropertyScriptHub> m_ScriptHubPool;
    private TemplatePool<PropertyReadOnlyFloat> m_ReadOnlyFloatPool;
    /// <summary>
    /// Struct held by value in a field, so Bind and Unbind act on this stored copy.
    /// </summary>
    private TogglePropertyBinding m_AdvancedBinding;

    /// <summary>
    /// Property key to control, used by SetSelection to find the page showing a property; keys must
    /// be unique across both sections because Dictionary.Add throws on a duplicate.
    /// </summary>
    private Dictionary<string, IPropertyControl> m_ActiveControls = new Dictionary<string, IPropertyControl>();

    /// <summary>
    /// Usable height of the layout group's rect, refreshed when its dimensions change.
    /// </summary>
    private float m_ContentHeight;

    private Messenger m_Messenger;

    public PropertyButtonHandler partButtonHandler { get; private set; }

    #endregion // Data

    #region Handlers

    protected override void Awake() {
      base.Awake();

      // Fails early, because the button handler and every selection-driven rebuild depend on the
      // part list.
      if (m_PartListUIField == null) {
        throw new System.NullReferenceException("Properties tab's part list is null.");
      }

      partButtonHandler = new PropertyButtonHandler(this, m_PartListUIField, OnPartSelectionChanged, m_PartListPortAssignmentColors);

      m_HiddenControls.gameObject.SetActive(false);

      m_TitlePool = new TemplatePool<LayoutText>(m_TitleTemplate, m_HiddenControls);
      m_FieldPool = new TemplatePool<PropertyInputField>(m_FieldTemplate, m_HiddenControls);
      m_SliderPool = new TemplatePool<PropertySlider>(m_SliderTemplate, m_HiddenControls);
      m_AnglesSliderPool = new TemplatePool<PropertyAnglesSlider>(m_AnglesSliderTemplate, m_HiddenControls);
      m_TogglePool = new TemplatePool<PropertyToggle>(m_ToggleTemplate, m_HiddenControls);
      m_FlipTogglePool = new TemplatePool<FlipPropertyToggle>(m_FlipToggleTemplate, m_HiddenControls);
      m_ScriptHubPool = new TemplatePool<PropertyScriptHub>(m_ScriptHubTemplate, m_HiddenControls);
      m_ReadOnlyFloatPool = new TemplatePool<PropertyReadOnlyFloat>(m_ReadOnlyFloatTemplate, m_HiddenControls);
    }

    protected override void OnEnable() {
      base.OnEnable();

      partButtonHandler.EnablePartList();

      GameSettingsProperties props = GameSettings.properties;
      // Syncs the toggle to the current setting; the matching Unbind in OnDisable runs only while
      // GameSettings is still available.
      m_AdvancedBinding.Bind(m_AdvancedToggle, props.showAdvancedProperties);
      props.showAdvancedProperties.OnValueChanged += OnShowAdvancedPropertiesChanged;

      // Measured before the first rebuild so pagination uses the current rect height.
      m_ContentHeight = ((RectTransform)m_LayoutGroup.transform).rect.height;
      UpdatePropertiesList();
    }

    protected override void OnDisable() {
      partButtonHandler.DisablePartList();

      if (GameSettings.available) {
        m_AdvancedBinding.Unbind();
        GameSettings.properties.showAdvancedProperties.OnValueChanged -= OnShowAdvancedPropertiesChanged;
      }

      base.OnDisable();
    }

    public void SetVisible(bool inVisible) {
      if (m_Toggle == null) {
        this.gameObject.SetActive(inVisible);
      } else {
        m_Toggle.selectable.isOn = inVisible;
      }
    }

    /// <summary>
    /// Used by undo/redo to reselect the edited parts and turn to the page holding the edited
    /// property's control, found through the control's layout element parent.
    /// </summary>
    private void SetSelection(ICollection<uint> inRuntimeIds, string inPropertyKey) {
      SetVisible(true);
      partButtonHandler.SetSelectedParts(inRuntimeIds);
      IPropertyControl control;
      if (m_ActiveControls.TryGetValue(inPropertyKey, out control)) {
        Transform page = control.layoutElement.transform.parent;
        m_PropertyPages.pageIndex = m_PropertyPages.GetPageIndex(page);
      }
    }

    private void OnShowAdvancedPropertiesChanged(bool inValue) {
      UpdatePropertiesList();
    }

    private void OnPartSelectionChanged() {
      UpdatePropertiesList();
    }

    #endregion // Handlers

    private void ShowMessage(string inMessage) {
      if (m_MessageText == null) {
        Debug.LogWarning("[Properties Tab] Null message text reference.");
        return;
      }

      m_MessageText.gameObject.SetActive(true);
      m_MessageText.text = inMessage;
    }

    /// <summary>
    /// Full rebuild. Edit handles are deregistered before the controls are recycled, and each
    /// control's properties are set to null on recycle so a pooled control no longer points at old
    /// part data.
    /// </summary>
    private void UpdatePropertiesList() {
      if (m_MessageText != null) {
        m_MessageText.gameObject.SetActive(false);
      }

      ClearEditHandles();
      m_ActiveControls.Clear();
      m_LayoutElements.Clear();
      m_TitlePool.RecycleAll();
      m_FieldPool.RecycleAll(field => field.properties = null);
      m_TogglePool.RecycleAll(toggle => toggle.properties = null);
      m_FlipTogglePool.RecycleAll(toggle => toggle.properties = null);
      m_SliderPool.RecycleAll(slider => slider.properties = null);
      m_AnglesSliderPool.RecycleAll(slider => slider.properties = null);
      m_ScriptHubPool.RecycleAll(hub => hub.properties = null);
      m_ReadOnlyFloatPool.RecycleAll(ro => ro.properties = null);

      // Empty selection and a selection that cannot be multi-edited both show a message on a
      // single page instead of building controls.
      if (partButtonHandler.selectedParts().Count == 0) {
        m_PropertyPages.count = 1;
        ShowMessage(m_NoSelectionString);
        return;
      }

      if (partButtonHandler.CanMultiEditSelection() == false) {
        m_PropertyPages.count = 1;
        ShowMessage(m_NoMultiEditString);
        return;
      }

      BuildPropertyControls();
      LayoutPropertyControls();
    }

    /// <summary>
    /// Metadata comes from the first selected part only; the other parts are matched against it per
    /// property. If basic is empty and advanced is hidden, only the basic title is shown.
    /// </summary>
    private void BuildPropertyControls() {
      ReadOnlyCollection<Part> selectedParts = partButtonHandler.selectedParts();

      List<PropertyMetadata> basicProperties = selectedParts[0].BasicPropertiesData;
      List<PropertyMetadata> advancedProperties = selectedParts[0].AdvancedPropertiesData;

      if (basicProperties.Count + advancedProperties.Count == 0) {
        m_PropertyPages.count = 1;
        ShowMessage(m_NoPropertiesString);
        return;
      }

      BuildPropertyControlSection(m_BasicTitleString, basicProperties);

      if (GameSettings.properties.showAdvancedProperties.Value) {
        if (advancedProperties.Count > 0) {
          BuildPropertyControlSection(m_AdvancedTitleString, advancedProperties);
        }
      }
    }

    /// <summary>
    /// Adds a title and then one control for each metadata entry that at least one selected part
    /// carries. Parts without the property are left out of that control. Entries whose control type
    /// matches none of the branches get no control.
    /// </summary>
    private void BuildPropertyControlSection(string title, List<PropertyMetadata> metadata) {
      ReadOnlyCollection<Part> selectedParts = partButtonHandler.selectedParts();

      LayoutText titleText = m_TitlePool.Pop();
      titleText.text.text = title;
      m_LayoutElements.Add(titleText.layoutElement);

      // Both buffers are reused for every property and cleared at the start of each pass. They
      // stay index-aligned: id i belongs to property value i.
      using (PooledList<uint> selectedIdBuffer = PooledList<uint>.Create())
      using (PooledList<IProperty> dataBuffer = PooledList<IProperty>.Create()) {
        for (int i = 0; i < metadata.Count; ++i) {
          PropertyMetadata meta = metadata[i];
          if (meta == null) {
            continue;
          }
          dataBuffer.Clear();
          selectedIdBuffer.Clear();
          for (int j = 0; j < selectedParts.Count; ++j) {
            Part selected = selectedParts[j];
            IProperty data = meta.GetDataProperty(selected.properties.data);
            if (data != null) {
              selectedIdBuffer.Add(selected.runtimeId);
              dataBuffer.Add(data);
            } else {
              Debug.LogFormat("[PropertiesTabUI] Unabled to find property {0}.", meta.key);
            }
          }

          if (dataBuffer.Count > 0) {
            if (meta.controlType.Equals(typeof(PropertyInputField))) {
              BuildControl<PropertyInputField, string>(m_FieldPool, selectedIdBuffer, dataBuffer, meta);
            } else if (meta.controlType.Equals(typeof(PropertySlider))) {
              BuildControl<PropertySlider, float>(m_SliderPool, selectedIdBuffer, dataBuffer, meta);
            } else if (meta.controlType.Equals(typeof(PropertyToggle))) {
              BuildControl<PropertyToggle, bool>(m_TogglePool, selectedIdBuffer, dataBuffer, meta);
            } else if (meta.controlType.Equals(typeof(FlipPropertyToggle))) {
              BuildControl<FlipPropertyToggle, bool>(m_FlipTogglePool, selectedIdBuffer, dataBuffer, meta);
            } else if (meta.controlType.Equals(typeof(PropertyAnglesSlider))) {
              BuildControl<PropertyAnglesSlider, Range>(m_AnglesSliderPool, selectedIdBuffer, dataBuffer, meta);
            } else if (meta.controlType.Equals(typeof(PropertyScriptHub))) {
              BuildControl<PropertyScriptHub, ScriptHubData>(m_ScriptHubPool, selectedIdBuffer, dataBuffer, meta);
            } else if (meta.controlType.Equals(typeof(PropertyReadOnlyFloat))) {
              BuildControl<PropertyReadOnlyFloat, float>(m_ReadOnlyFloatPool, selectedIdBuffer, dataBuffer, meta);
            }
          }
        }
      }
    }

    /// <summary>
    /// Pops a pooled control, configures it from metadata, and binds it to all matched property
    /// values. It registers an edit handle that turns each edit into an undo record.
    /// </summary>
    private void BuildControl<ControlT, ValueT>(TemplatePool<ControlT> inPool, List<uint> inRuntimeIds, List<IProperty> inProperties, PropertyMetadata inMeta) where ControlT : PropertyControl<ValueT> {
      ControlT control = inPool.Pop();
      inMeta.ConfigureControl(control);
      // A single-edit control is given only the first selected part.
      if (control is INoseyPropertyControl inoseyControl && !inMeta.allowMultiEditing) {
        inoseyControl.RecievePart(partButtonHandler.selectedParts().FirstOrDefault());
      }
      control.properties = new PropertyArray<ValueT>(inProperties);

      // Copied because the pooled id buffer is cleared and reused for the next property before any
      // edit fires.
      uint[] idsArray = inRuntimeIds.ToArray();

      m_EditHandles.Add(new EditHandle<ValueT>(control, (inControl, inOldValues) => {
        // Copies the old values so the undo record keeps a snapshot rather than a live sequence.
        ValueT[] oldValues = inOldValues.ToArray();
        OnControlEdited(inControl, idsArray, oldValues, inMeta);
      }));
      m_LayoutElements.Add(control.layoutElement);
      m_ActiveControls.Add(inMeta.key, control);
    }

    /// <summary>
    /// Greedy pagination. Each element adds spacing plus preferred height, and overflowing the
    /// height minus bottom padding starts a new page seeded with top padding plus that element.
    /// Example: height 300, bottom 10, top 10, spacing 5, elements 100 each give 105, 210, then 315
    /// &gt; 290, so the third element opens page 1 at 110.
    /// </summary>
    private void LayoutPropertyControls() {
      // no layouting if haven't layed out yet
      if (m_ContentHeight < 0) {
        return;
      }

      float spacing = m_LayoutGroup.spacing;

      float currentHeight = 0;
      int pageIndex = 0;

      for (int i = 0; i < m_LayoutElements.Count; i++) {
        LayoutElement lastElement = m_LayoutElements[i];
        float LEHeight = spacing + lastElement.preferredHeight;
        currentHeight += LEHeight;

        // if its too long for the container, go to the next page and reset the height counter
        if (currentHeight > (m_ContentHeight - m_LayoutGroup.padding.bottom)) {
          pageIndex++;
          currentHeight = m_LayoutGroup.padding.top + lastElement.preferredHeight;
        }

        // Pages grow on demand and are trimmed afterwards, so the count always equals the pages
        // actually used.
        if (pageIndex >= m_PropertyPages.count) {
          m_PropertyPages.count = pageIndex + 1;
        }

        lastElement.transform.SetParent(m_PropertyPages.GetPage(pageIndex), false);
      }

      int requiredPageCount = pageIndex + 1;
      if (m_PropertyPages.count > requiredPageCount) {
        m_PropertyPages.count = requiredPageCount;
      }
    }

    protected override void OnRectTransformDimensionsChange() {
      float newHeight = ((RectTransform)m_LayoutGroup.transform).rect.height;
      // Ignores zero or negative heights so a collapsed rect never triggers a re-layout.
      if (newHeight != m_ContentHeight && newHeight > 0) {
        m_ContentHeight = newHeight;
        LayoutPropertyControls();
      }
    }

    private void ClearEditHandles() {
      for (int i = 0, cnt = m_EditHandles.Count; i < cnt; ++i) {
        m_EditHandles[i].Deregister();
      }
      m_EditHandles.Clear();
    }

    #region Undo / Redo

    /// <summary>
    /// Captures the control's current values, index-aligned with the part ids. It records an undo
    /// step that calls SetPropertyValues with the arrays swapped, so running it writes the old
    /// values back. Whether the panel is shown again is fixed here from heldCount at edit time.
    /// </summary>
    private void OnControlEdited<ValueT>(PropertyControl<ValueT> inControl, uint[] inRuntimeIds, ValueT[] inOldValues, PropertyMetadata inMeta) {
      ValueT[] values;
      bool showUIOnNextUndo;
      RobotManager rm = RobotManager.I;
      using (PooledList<ValueT> temp = PooledList<ValueT>.Create()) {
        inControl.properties.GetValues(temp);
        values = temp.ToArray();
        showUIOnNextUndo = rm.heldCount == 0;

        rm.RecordUndo(inMeta.title, () => SetPropertyValues(inRuntimeIds, values, inOldValues, inMeta, rm, showUIOnNextUndo));
      }
    }

    /// <summary>
    /// Each call first records the reverse call with a null title, so undo and redo keep
    /// alternating through the same pair of arrays. Parts or properties that no longer exist are
    /// skipped through the null-conditional chain.
    /// </summary>
    private static void SetPropertyValues<ValueT>(uint[] inRuntimeIds, ValueT[] inOldValues, ValueT[] inNewValues, PropertyMetadata inMeta, RobotManager rm, bool inShowUI) {
      rm.RecordUndo(null, () => SetPropertyValues(inRuntimeIds, inNewValues, inOldValues, inMeta, rm, inShowUI));
      for (int i = 0, cnt = inRuntimeIds.Length; i < cnt; ++i) {
        Property<ValueT> prop = rm.FindPart(inRuntimeIds[i], false)?.properties?.Get<ValueT>(inMeta.key);
        if (prop != null) {
          prop.Value = inNewValues[i];
        }
      }
      if (inShowUI) {
        // Reselects through whichever player UI is active, if any.
        PropertiesTabUI propertiesUI = PlayerManager.activePlayer?.playerUI?.propertiesUI;
        if (propertiesUI != null) {
          propertiesUI.SetSelection(inRuntimeIds, inMeta.key);
        }
      }
    }

    #endregion // Undo / Redo
  }

  /// <summary>
  /// Owns the subscriptions to the part list. It forwards selection changes to the tab, and during
  /// port assignment it redirects selections into port assignment commands and later restores the
  /// previous selection.
  /// </summary>
  public class PropertyButtonHandler {
    private ColorBlock m_AssignmentColorBlock;
    private Messenger m_Messenger;

    public ConfigurablePartListUI partListUI { get; private set; }

    public event System.Action OnPartSelectionChanged;

    private List<Part> m_OldSelectionState = new List<Part>(); //for when we enter port selection mode

    public PropertyButtonHandler(MonoBehaviour host, ConfigurablePartListUI inPartListUI, System.Action inOnPartSelectionChanged, ColorBlock assignmentColorBlock) {
      this.partListUI = inPartListUI;
      // The delegate stored in the event is the one subscribed below, so later removals by this
      // name take off that same callback.
      this.OnPartSelectionChanged = inOnPartSelectionChanged;
      partListUI.onSelectionChanged += OnPartSelectionChanged;
      partListUI.onMouseEnter += OnMouseEnterButton;
      partListUI.onMouseExit += OnMouseExitButton;

      m_AssignmentColorBlock = assignmentColorBlock;

      // Port selection begin and end messages from PortAssignmentManager switch the part list
      // between normal selection and port assignment.
      m_Messenger = Messenger.Require(host)
        .Register(PortAssignmentManager.Message.OnPortSelectionBegin, EnterPortSelection)
        .Register(PortAssignmentManager.Message.OnPortSelectionEnd, LeavePortSelection);
    }

    public void EnterPortSelection() {
      // Removes before adding, so a selection made while assigning a port never rebuilds the
      // properties panel.
      partListUI.onSelectionChanged -= OnPartSelectionChanged;
      partListUI.onSelectionChanged += OnPortSelected;

      partListUI.DisablePartSelection();

      //save the old selection state
      m_OldSelectionState.Clear();
      // Snapshot restored by LeavePortSelection.
      m_OldSelectionState.AddRange(partListUI.selectedParts);

      foreach (var item in partListUI.items) {
        item.SetColors(m_AssignmentColorBlock);
      }

    }
    public void OnPortSelected() {
      //handle recording what part whose port was selected.
      foreach (Part selectedPart in partListUI.selectedParts) {
        if (selectedPart.controllable != null) {
          m_Messenger.Broadcast(PortAssignmentManager.Message.CMD_AssignPort, selectedPart.controllable);
          return;
        }
      }
    }
    public void LeavePortSelection() {
      foreach (var item in partListUI.items) {
        item.ResetColors();
      }

      partListUI.UnDisablePartSelection();

      // Restoring the selection may change the list's page, so the page index read beforehand is
      // written back afterwards.
      int pageIndx = partListUI.pagesControl.pageIndex;
      partListUI.SetSelectedParts(m_OldSelectionState);
      partListUI.pagesControl.pageIndex = pageIndx;
      m_OldSelectionState.Clear();

      // Reverses EnterPortSelection's handler swap, returning selection changes to the properties
      // rebuild.
      partListUI.onSelectionChanged -= OnPortSelected;
      partListUI.onSelectionChanged += OnPartSelectionChanged;
    }

    /// <summary>
    /// Hovering a list item broadcasts a port preview for that part, and leaving it broadcasts the
    /// matching un-preview.
    /// </summary>
    private void OnMouseEnterButton(Part item) {
      m_Messenger.Broadcast(PortAssignmentManager.Message.CMD_PreviewPortSelection, item);
    }
    private void OnMouseExitButton(Part item) {
      m_Messenger.Broadcast(PortAssignmentManager.Message.CMD_UnPreviewPortSelection, item);
    }

    public void EnablePartList() {
      partListUI.Enable();
    }

    public void DisablePartList() {
      partListUI.Disable();
    }

    public PartItem FindItem(Part part) {
      return partListUI.FindItem(part);
    }

    public ReadOnlyCollection<Part> selectedParts() {
      return partListUI.selectedParts;
    }

    public bool CanMultiEditSelection() {
      return partListUI.CanMultiEditSelection();
    }

    public void SetSelectedParts(ICollection<uint> inRuntimeIds) {
      partListUI.SetSelectedParts(inRuntimeIds);
    }
  }

  /// <summary>
  /// Two-way sync between a Toggle and a Property&lt;bool&gt;. Handler delegates are cached in
  /// fields so Unbind can remove exactly the instances that were added.
  /// </summary>
  public struct TogglePropertyBinding {
    private bool m_Bound;
    private Toggle m_Toggle;
    private Property<bool> m_Property;
    private UnityEngine.Events.UnityAction<bool> m_ToggleHandler;
    private System.Action<bool> m_PropertyHandler;

    public void Bind(Toggle inToggle, Property<bool> inProperty) {
      // Fields are assigned before the handlers are created, because a delegate to a struct method
      // is bound to a boxed copy taken at that moment.
      m_Toggle = inToggle;
      m_Property = inProperty;
      m_ToggleHandler = OnToggleChanged;
      m_PropertyHandler = OnValueChanged;

      // Sets the initial state without notifying, so binding does not write back into the
      // property.
      m_Toggle.SetIsOnWithoutNotify(m_Property.Value);
      m_Toggle.onValueChanged.AddListener(m_ToggleHandler);

      m_Property.OnValueChanged += m_PropertyHandler.Invoke;
      m_Bound = true;
    }

    public void Unbind() {
      // The Unity object test skips listener removal when the toggle has been destroyed; the
      // fields are cleared either way.
      if (m_Toggle) {
        m_Toggle.onValueChanged.RemoveListener(m_ToggleHandler);
        m_Property.OnValueChanged -= m_PropertyHandler.Invoke;
      }

      m_Toggle = null;
      m_Property = null;
      m_ToggleHandler = null;
      m_PropertyHandler = null;
      m_Bound = false;
    }

    private void OnToggleChanged(bool inVal) {
      m_Property.Value = inVal;
    }

    private void OnValueChanged(bool inVal) {
      m_Toggle.isOn = inVal;
    }
  }
}
