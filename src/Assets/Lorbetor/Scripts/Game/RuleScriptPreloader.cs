/*
 * Initializes the inspector-assigned rule scripting system at priority 200. The coroutine runs on
 * the caller's host, and the future completes with true only after Initialize's routine finishes.
 */
using BeauRoutine;
using System.Collections;
using BeauUtil;
using Lorbetor.Scripting;
using UnityEngine;

namespace Lorbetor {
	public class RuleScriptPreloader : MonoBehaviour, IPreloader {
		[SerializeField] RSSystem m_ScriptingSystem = null;

		int IPreloader.preloadPriority => 200;

		Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
			return Future.CreateLinked<bool>(PreloadImpl, inHost);
		}

		private IEnumerator PreloadImpl(Future<bool> inFuture) {
			yield return m_ScriptingSystem.Initialize();
			inFuture.Complete(true);
		}
	}
}
