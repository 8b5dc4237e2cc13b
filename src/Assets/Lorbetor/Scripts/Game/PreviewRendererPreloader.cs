/*
 * Loads the preview renderer's scene as a priority-0 preloader, starting the routine with this
 * component as host, not inHost, and completing the future with true afterward.
 */
using BeauRoutine;
using System.Collections;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
	public class PreviewRendererPreloader : MonoBehaviour, IPreloader {
		int IPreloader.preloadPriority => 0;

		Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
			return Future.CreateLinked<bool>(PreloadImpl, this);
		}

		private IEnumerator PreloadImpl(Future<bool> inFuture) {
			yield return Singleton<Preview.PreviewRenderer>.I.LoadScene();
			inFuture.Complete(true);
		}
	}
}
