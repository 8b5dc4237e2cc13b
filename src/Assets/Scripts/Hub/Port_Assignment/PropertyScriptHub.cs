/*
 * Property editor control for ScriptHubData, which pairs port assignment data with a script
 * reference. Awake hooks the port UI and the script UI; each change they report is written back as
 * a new ScriptHubData that keeps the other half as it was. When properties are set, the value is
 * pushed into both sub-UIs and a start-editing message is broadcast with the part last given to
 * RecievePart. When properties are cleared or the control is disabled, a stop-editing message is
 * broadcast instead. RecievePart only stores the part, so it must run before the properties change
 * for the broadcast and the port UI to see the right part.
 */
using System;
using System.Security;
using Algebraic;
using BeauCast;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    public class PropertyScriptHub : PropertyControl<ScriptHubData>, INoseyPropertyControl
    {
        #region Inspector

        [SerializeField] private PortAssignmentUI m_PortUI = null;
        [SerializeField] private ScriptAssignmentUI m_ScriptUI = null;

        #endregion // Inspector

        private Part m_CurrentPart;

        private Messenger m_Messenger;

        protected override void Awake()
        {
            base.Awake();

            m_PortUI.OnPortChange += OnPortChange;
            m_PortUI.RecordPageChange += OnPortPageNumberChange;
            m_ScriptUI.OnScriptChange += OnScriptChange;

            // The messenger is fetched lazily both here and in OnPropertiesChanged, so whichever
            // runs first creates it.
            if (m_Messenger == null)
            {
                m_Messenger = Messenger.Require(this);
            }
        }


        #region Logic

        private void OnDisable()
        {
            m_Messenger.Broadcast(PortAssignmentManager.Message.CMD_StopEditingMicroController);
        }

        private void OnPortPageNumberChange(Int32 inPageNumber)
        {
            OnPortPageNumberChange(properties, inPageNumber);
        }

        /// <summary>
        /// Builds a new value with the updated page number and the existing script data, and
        /// assigns it straight to the properties. Unlike port and script changes, this is not
        /// wrapped in BeginEdit/EndEdit.
        /// </summary>
        private void OnPortPageNumberChange(PropertyArray<ScriptHubData> inProperties, Int32 inPageNumber)
        {
            PortAssignmentData newPortData = inProperties.Value.portData;
            newPortData.PageNumber = inPageNumber;
            inProperties.Value = new ScriptHubData() {portData = newPortData, scriptData = inProperties.Value.scriptData};
        }

        private void OnPortChange(PortAssignmentData ports)
        {
            // The BeginEdit/EndEdit pair surrounds the write so it is treated as one edit; the
            // script data is carried over unchanged.
            BeginEdit();
            properties.Value = new ScriptHubData() { portData = ports, scriptData = properties.Value.scriptData };
            EndEdit();
        }

        private void OnScriptChange(ScriptReferenceData script)
        {
            BeginEdit();
            properties.Value = new ScriptHubData() { portData = properties.Value.portData, scriptData = script };
            EndEdit();
        }

        protected override void OnPropertiesChanged()
        {
            if (m_Messenger == null)
                m_Messenger = Messenger.Require(this);

            // Null properties mean nothing is being edited, so the microcontroller editing stops
            // and the script UI closes its preview.
            if (properties != null)
            {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
                m_Messenger.Broadcast(PortAssignmentManager.Message.CMD_StartEditingMicroController, m_CurrentPart);
            }
            else
            {
                m_Messenger.Broadcast(PortAssignmentManager.Message.CMD_StopEditingMicroController);
                m_ScriptUI.OnClose();
            }
        }

        protected override void OnPropertiesValueChanged(ScriptHubData inData, bool inIsMixed)
        {
            m_ScriptUI.UpdateData(inData.scriptData);
            m_PortUI.UpdateData(inData.portData, m_CurrentPart);
        }

        /// <summary>
        /// Only replaces the stored part; nothing is refreshed until the next properties change.
        /// </summary>
        public void RecievePart(Part part)
        {
            if(part != m_CurrentPart)
                m_CurrentPart = part;
        }

        #endregion // Logic
    }
}
