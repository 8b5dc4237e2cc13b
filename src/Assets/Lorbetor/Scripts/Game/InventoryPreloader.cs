/*
 * Preloader at priority 102 that returns InventoryManager's pool-prewarming future as its preload
 * step.
 */
using BeauRoutine;
using BeauUtil;
using Filament.Debugging;
using UnityEngine;

namespace Lorbetor {
	public class InventoryPreloader : MonoBehaviour, IPreloader {
		int IPreloader.preloadPriority => 102;

		Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
			return Singleton<InventoryManager>.I.PrewarmPools(inHost);
		}

	}
}
