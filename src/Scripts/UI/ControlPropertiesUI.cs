/*
 * Builds a property-editing panel for any object. For each metadata entry, it pops a pooled
 * control matching controlType, binds it to the object's property, and parents it under
 * m_ControlRoot. If an edit callback is given, it also attaches one that reports edits. Clear
 * recycles every control and deregisters every handle. The delete button is shown only when a
 * delete callback is supplied. Awake must run before SetEditObject, because the pools are created
 * there.
 */
using System.Collections.Generic;
using UI.PropertySheet;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class ControlPropertiesUI : MonoBehaviour {

        [SerializeField] private Transform m_PoolRoot;          // Pool(UI objects to spawn & despawn entries)
        [SerializeField] private Transform m_ControlRoot;       // Root(position for ui spawn)
        [SerializeField] private Button m_DeleteButton;         // Remove component button

        [Header("Templates")]
        [SerializeField] private PropertyInputField m_FieldTemplate;                // ControlPropertiesUI Field template
        [SerializeField] private InputCodePropertyControl m_KeyCodeControlTemplate; // ControlPropertiesUI Input Code template

        private TemplatePool<PropertyInputField> m_FieldPool;                   // spawned field template object pool
        private TemplatePool<InputCodePropertyControl> m_KeyCodeControlPool;    // spawned Input Code template object pool

        private List<IEditHandle> m_EditHandles = new List<IEditHandle>();
        private System.Action m_OnDelete;

        private void Awake() {
            // Deactivating the pool root keeps recycled template instances hidden.
            m_PoolRoot.gameObject.SetActive(false);
            m_FieldPool = new TemplatePool<PropertyInputField>(m_FieldTemplate, m_PoolRoot);
            m_KeyCodeControlPool = new TemplatePool<InputCodePropertyControl>(m_KeyCodeControlTemplate, m_PoolRoot);

            m_DeleteButton.onClick.AddListener(OnDeleteClick);
        }

        public void SetEditObject<T>(
            T inObject,
            IEnumerable<PropertyMetadata> inMetadata,
            PropertyEditedDelegate<T> inOnEditProp,
            System.Action<T> inOnDelete) {

            // Clearing first makes sure no controls or edit handles from the previously shown
            // object survive. A null object just leaves the panel empty apart from the
            // delete-button setup.
            Clear();
            
            if (inObject != null) {

                foreach (PropertyMetadata meta in inMetadata) {

                    // Null metadata entries are skipped instead of failing.
                    if (meta == null) {
                        continue;
                    }

                    IProperty prop = meta.GetDataProperty(inObject);        // metadata -> 'Properties ( interface )';   ( from the selected list to instantitate a UI element )

                    // Only two control types are built; any other controlType is skipped. The cast
                    // throws an InvalidCastException if the property does not match the expected
                    // property type.
                    if (meta.controlType.Equals(typeof(PropertyInputField))) {
                        BuildControl(inObject, m_FieldPool, (Property<string>)prop, meta, inOnEditProp); // InputField *( string ) 
                    }
                    else if ( meta.controlType.Equals( typeof( InputCodePropertyControl ) ) ) {
                        BuildControl(inObject, m_KeyCodeControlPool, (InputCodeProperty)prop, meta, inOnEditProp); // Input Code *( Property<Int> )
                    }
                }
            }

            if (inOnDelete != null) {
                // The closure captures the object shown at this moment, so a later delete click
                // acts on that object.
                m_OnDelete = delegate () { inOnDelete(inObject); };
                m_DeleteButton.gameObject.SetActive(true);
            } else {
                m_OnDelete = null;
                m_DeleteButton.gameObject.SetActive(false);
            }
        }

        public void Clear() {
            
            ClearEditHandles();
            m_OnDelete = null;
            // Each recycled control's properties are set to null before it goes back to the pool.
            m_FieldPool.RecycleAll((c) => {c.properties = null;});
            m_KeyCodeControlPool.RecycleAll((c) => { c.properties = null; });
        }

        /// <summary>
        /// The constraint makes the control's value type match the property's, so
        /// EditHandle&lt;ValueT&gt; and the callback use one consistent type.
        /// </summary>
        private void BuildControl<ObjectT,ControlT,ValueT>(
            ObjectT inObject,
            TemplatePool<ControlT> inPool,
            Property<ValueT> inProperty,
            PropertyMetadata inMeta,
            PropertyEditedDelegate<ObjectT> inOnEdit) where ControlT : PropertyControl<ValueT> {

            ControlT ui = inPool.Pop();
             
            inMeta.ConfigureControl(ui);
            ui.SetProperty(inProperty);
            // worldPositionStays is false, so the control keeps its local layout values under the
            // new parent.
            ui.transform.SetParent(m_ControlRoot, false);

            if(inOnEdit != null) {
                var handle = new EditHandle<ValueT>(
                    ui,
                    delegate(PropertyControl<ValueT> inControl, IReadOnlyList<ValueT> inOldValues) {

                        // Each control is bound to a single property, so index 0 holds both its
                        // old value and the property. For example, a name edit from "A" to "B"
                        // reports oldValue "A".
                        ValueT oldValue = inOldValues[0];
                        Property<ValueT> property = inControl.properties.all[0];
                        
                        inOnEdit( inObject, property, oldValue, inMeta );
                    }
                );
                m_EditHandles.Add(handle);
            }
        }

        /// <summary>
        /// Handles are deregistered before the list is emptied, so recycled controls stop reporting
        /// edits.
        /// </summary>
        private void ClearEditHandles() {
            for(int i = 0, len = m_EditHandles.Count; i < len; i++) {
                m_EditHandles[i].Deregister();
            }
            m_EditHandles.Clear();
        }

        /// <summary>
        /// A click does nothing when no delete callback is set.
        /// </summary>
        private void OnDeleteClick() {
            if (m_OnDelete != null) {
                m_OnDelete();
            }
        }
    }
}
