/*
 * Implements RuleScript's IRSDebugLogger with methods whose bodies are empty, so messages passed
 * to it produce no output.
 */
using RuleScript;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting {
    public sealed class RSLogger : MonoBehaviour, IRSDebugLogger {
        public void Error(string inError) {
        }

        public void Error(string inErrorFormat, params object[] inArgs) {
        }

        public void Log(string inLog) {
        }

        public void Log(string inLogFormat, params object[] inArgs) {
        }

        public void Warn(string inWarning) {
        }

        public void Warn(string inWarningFormat, params object[] inArgs) {
        }
    }
}
