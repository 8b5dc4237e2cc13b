/*
 * Exposes a rule table's data and, in play mode, registers itself on wake as a table source with
 * the RSTableMgr of its scene's RSSystem, deregistering when destroyed. m_Manager doubles as the
 * registered flag.
 */
using RuleScript;
using RuleScript.Data;
using UnityEngine;

namespace Lorbetor.Scripting {
    [AddComponentMenu("Scripting/RS Rule Table")]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class RSRuleTable : MonoBehaviour, IRSRuleTableSource {
        [SerializeField] private RSRuleTableData m_Table = new RSRuleTableData();

        [SerializeField] private RSTableMgr m_Manager = null;

        /// <summary>
        /// Underlying table data.
        /// </summary>
        public RSRuleTableData TableData {
            get { return m_Table; }
        }

        private void Awake() {
            // The component also runs in edit mode, so registration is limited to play mode.
            if (!Application.IsPlaying(this)) {
                return;
            }

            // Registration needs the scene's RSSystem to be enabled already; otherwise Instance
            // returns null and the table stays unregistered.
            if (m_Manager == null) {
                TryRegister();
            }
        }

        private void OnDestroy() {
            if (m_Manager != null) {
                m_Manager.DeregisterTableSource(this);
                m_Manager = null;
            }
        }

        private void TryRegister() {
            if (!this) {
                return;
            }

            RSSystem system = RSSystem.Instance(this);
            if (system != null && system.Tables != null) {
                // m_Manager is set only when the manager accepts the table, so a refused
                // registration leaves it null.
                if (system.Tables.RegisterTableSource(this)) {
                    m_Manager = system.Tables;
                }
            }
        }

        private void TryDeregister() {
            if (!this) {
                return;
            }

            RSSystem system = RSSystem.Instance(this);
            if (system != null && system.Tables != null) {
                if (system.Tables.DeregisterTableSource(this)) {
                    m_Manager = null;
                }
            }
        }
    }
}
