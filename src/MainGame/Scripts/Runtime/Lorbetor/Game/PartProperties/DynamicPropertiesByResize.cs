/*
 * Rescales the maximum of a part's dynamic float properties from the volume of the part's resizer.
 * Awake subscribes to resizer.onResize. Init clones every dynamic property asset in the part's
 * basic and advanced lists, caches the dynamic metadata, registers for resize-gizmo drag messages,
 * then refreshes without logging. Resize events are ignored while a gizmo drag is under way, and
 * the drag-end message for this part triggers one refresh that writes increases or decreases to
 * the player log. Recycle clears the caches and drops the message registrations, so Init must run
 * again before any refresh has an effect.
 */
using System.Collections.Generic;
using System.Linq;
using BeauCast;
using BeauUtil;
using I2.Loc;
using UnityEngine;

namespace Lorbetor {
    public class DynamicPropertiesByResize : MonoBehaviour {

        [SerializeField] private Part m_Part;
        /// <summary>
        /// Volume range that is mapped linearly onto each property's
        /// LowestDynamicMax..HighestDynamicMax. It is shown read-only in the inspector and is only
        /// read here.
        /// </summary>
        [SerializeField] [ReadOnly] private float m_MinVolume;
        [SerializeField] [ReadOnly] private float m_MaxVolume;
        /// <summary>
        /// Format strings for player-log messages, each formatted with the property title as {0}; a
        /// null string suppresses that message.
        /// </summary>
        [SerializeField] private LocalizedString m_Increased;
        [SerializeField] private LocalizedString m_Decreased;

        private Messenger m_Messenger;
        private List<IDynamicFloatProperty> m_DynamicBasicProperties = new List<IDynamicFloatProperty>();
        private List<IDynamicFloatProperty> m_DynamicAdvancedProperties = new List<IDynamicFloatProperty>();
        /// <summary>
        /// True between the DragStarted and DragEnded messages, so resize events during a drag are
        /// skipped and the drag produces a single refresh at its end.
        /// </summary>
        private bool m_IsResizeGizmoResizing = false;
        /// <summary>
        /// Set by EnsureDynamicProperties and cleared by Recycle; it guards against double
        /// registration, and it makes refreshes and deregistration no-ops before Init.
        /// </summary>
        private bool isInitialized;

        private ResizerBase resizer => m_Part.resizer;

        private void Awake() {
            // The subscription is made once here and never removed, so it outlives Recycle; the
            // listener checks isInitialized itself.
            if (resizer != null) {
                resizer.onResize += OnResizeListener;
            } else {
                Debug.LogError("[DynamicPropertiesByReszie] is not set up properly. Reason: No m_ResizerComp specified");
            }
        }

        private void EnsureDynamicProperties() {
            // Avoid multiple initialization
            if (isInitialized == true) return;

            // Create unique instances
            for (int i = 0; i < m_Part.BasicPropertiesData.Count; i++) {
                // Instantiate clones the shared asset and the clone replaces it in the part's
                // list, so later changes to its max affect only this part.
                var property = m_Part.BasicPropertiesData[i];
                if (property is IDynamicFloatProperty) {
                    var newPropertyMetadata = Instantiate(property);
                    m_Part.BasicPropertiesData[i] = newPropertyMetadata;
                }
            }

            for (int i = 0; i < m_Part.AdvancedPropertiesData.Count; i++) {
                var property = m_Part.AdvancedPropertiesData[i];
                if (property is IDynamicFloatProperty) {
                    var newPropertyMetadata = Instantiate(property);
                    m_Part.AdvancedPropertiesData[i] = newPropertyMetadata;
                }
            }

            // Cache dynamic properties
            m_DynamicBasicProperties = m_Part.metadata.basicPropertiesMetadata
                .Where(x => x is IDynamicFloatProperty)
                .Select(x => x as IDynamicFloatProperty)
                .ToList();

            // Both cached lists are read from m_Part.metadata, not from the cloned list entries.
            // RefreshProperties takes only the key and the LowestDynamicMax/HighestDynamicMax
            // range from them, then applies the new max to the part's entry with the same key.
            m_DynamicAdvancedProperties = m_Part.metadata.advancedPropertiesMetadata
                .Where(x => x is IDynamicFloatProperty)
                .Select(x => x as IDynamicFloatProperty)
                .ToList();

            // The messenger survives Recycle, so a second Init reuses it and only re-registers the
            // two handlers.
            if (m_Messenger == null) m_Messenger = Messenger.Require(this);
            m_Messenger.Register(ResizeGizmoControl.Message.DragStarted, OnResizeGizmoStarted)
                       .Register<Part>(ResizeGizmoControl.Message.DragEnded, OnResizeGizmoEnded);

            // Setup
            isInitialized = true;
        }

        /// <summary>
        /// Both parameters are unused; the new size is read from resizer.size inside
        /// RefreshAllProperties.
        /// </summary>
        private void OnResizeListener(Vector3Int a, Vector3Int __) {
            // Not super pretty, as Part will trigger this every time ResizeToRotate is called in RenderState
            // Check picks out unwanted resizes essentially here.
            if (!m_IsResizeGizmoResizing && isInitialized) RefreshAllProperties(false);
        }

        /// <summary>
        /// Must run before any refresh can have an effect. The first refresh passes doLog false, so
        /// setting up a part writes nothing to the player log.
        /// </summary>
        public void Init() {
            EnsureDynamicProperties();
            RefreshAllProperties(false);
        }

        public void Recycle() {
            m_DynamicBasicProperties.Clear();
            m_DynamicAdvancedProperties.Clear();

            // Matches EnsureDynamicProperties, which is the only place the handlers are
            // registered.
            if (isInitialized) {
                m_Messenger.Deregister(ResizeGizmoControl.Message.DragStarted, OnResizeGizmoStarted)
                           .Deregister<Part>(ResizeGizmoControl.Message.DragEnded, OnResizeGizmoEnded);
            }

            isInitialized = false;
        }

        private void OnResizeGizmoStarted() {
            m_IsResizeGizmoResizing = true;
        }

        /// <summary>
        /// A drag end for any part clears the flag, but only the dragged part refreshes, and it
        /// does so with logging on.
        /// </summary>
        private void OnResizeGizmoEnded(Part inPart) {
            m_IsResizeGizmoResizing = false;

            if (inPart == m_Part) {
                RefreshAllProperties();
            }
        }

        public void RefreshAllProperties(bool doLog = true) {
            // Volume is the product of the grid dimensions, e.g. size (2,3,1) gives 6; both
            // property lists are refreshed with this same volume.
            int volume = resizer.size.x * resizer.size.y * resizer.size.z;
            RefreshProperties(volume, m_Part.BasicPropertiesData, m_DynamicBasicProperties, doLog);
            RefreshProperties(volume, m_Part.AdvancedPropertiesData, m_DynamicAdvancedProperties, doLog);
        }

        private void RefreshProperties(int inVolume, List<PropertyMetadata> inPartPropMetas, List<IDynamicFloatProperty> inDynamicPropMetas, bool doLog) {
            if (isInitialized == false) return;

            foreach (IDynamicFloatProperty dynamicProperty in inDynamicPropMetas) {

                var propKey = dynamicProperty.key;
                float newMaxValMin = dynamicProperty.LowestDynamicMax;
                float newMaxValMax = dynamicProperty.HighestDynamicMax;

                // FirstOrDefault returns null when no entry has the key, which leads to the error
                // branch below; with duplicate keys only the first entry is updated.
                PropertyMetadata partPropMeta = inPartPropMetas.Where(x => x.key.Equals(propKey)).FirstOrDefault();
                if (partPropMeta is IDynamicFloatProperty) {
                    IDynamicFloatProperty dynamicFloatPropMeta = partPropMeta as IDynamicFloatProperty;

                    // The result is not clamped. With m_MinVolume 1, m_MaxVolume 9, a range of
                    // 10..40 and volume 5, newMax = (5-1)/(9-1)*30+10 = 25, while volume 12 gives
                    // 51.25.
                    float newMax = LinearRangeConversion(inVolume, m_MinVolume, m_MaxVolume, newMaxValMin, newMaxValMax);
                    Property<float> prop = m_Part.properties.Get<float>(propKey);
                    // Captured before the new max is applied, so the log can tell whether the
                    // current value went up or down.
                    float oldValue = prop.Value;
                    // The mapped max first passes through GetAdjustedFloatValue, and the returned
                    // flag decides whether anything is logged.
                    bool setNewMaxSucceeded = dynamicFloatPropMeta.SetNewMaxFloatValue(dynamicFloatPropMeta.GetAdjustedFloatValue(newMax), prop);

                    PropertiesTabUI propertiesTabUI = PlayerManager.activePlayer?.playerUI?.propertiesUI;
                    // This runs once per dynamic property, so an open tab is hidden and shown
                    // again once for each of them.
                    if (propertiesTabUI != null && propertiesTabUI.gameObject.activeInHierarchy) {
                        propertiesTabUI.SetVisible(false);
                        propertiesTabUI.SetVisible(true);
                    }

                    if (partPropMeta is DynamicMaxFloatSliderPropertyMetadata dynamicMaxFloatSliderPropertyMetadata) {
                        // Slider metadata only ever logs the decreased message, and never when
                        // AutoSnapToMaxOnAdjust is set.
                        if (doLog && setNewMaxSucceeded && dynamicMaxFloatSliderPropertyMetadata.AutoSnapToMaxOnAdjust == false && m_Decreased != null) {
                            PlayerLog.Log(string.Format(m_Decreased.ToString(), partPropMeta.title));
                        }
                    } else {
                        if (doLog && setNewMaxSucceeded == true) {
                            // An unchanged value picks m_Decreased.
                            LocalizedString localizedString = oldValue < prop.Value ? m_Increased : m_Decreased;
                            if (localizedString != null) PlayerLog.Log(string.Format(localizedString.ToString(), partPropMeta.title));
                        }
                    }
                } else {
                    // For example, a key "Power" that no part entry has logs "Specified property
                    // key Power does not exist".
                    Debug.LogError($"[DynamicPropertiesByResize] Specified property key {propKey}{(partPropMeta == null ? " does not exist" : " is not dynamic")}");
                }
            }
        }

        /// <summary>
        /// Maps oldValue from [oldMin, oldMax] onto [newMin, newMax] along a straight line, so
        /// values outside the old range extrapolate past the new one.
        /// </summary>
        private float LinearRangeConversion(float oldValue, float oldMin, float oldMax, float newMin, float newMax) {
            return ((oldValue - oldMin) / (oldMax - oldMin) * (newMax - newMin)) + newMin;
        }
    }
}
