/*
 * Completes its preload future immediately with true at priority 1, so on the sorted path it adds
 * no waiting to the preload sequence.
 */
using BeauRoutine;
using Filament.Debugging;
using System.Collections;
using UnityEngine;

namespace Lorbetor {
	public class DebugCommandParser : MonoBehaviour, IPreloader {
		int IPreloader.preloadPriority => 1;

		Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
			Future<bool> future = Future.Create<bool>();
			future.Complete(true);
			return future;
		}

		private IEnumerator PreloadImpl(Future<bool> inFuture) {
			yield return Async.Schedule(Command.Parse);
			inFuture.Complete(true);
		}

	}
}
