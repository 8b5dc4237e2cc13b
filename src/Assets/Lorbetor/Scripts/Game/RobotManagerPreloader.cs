/*
 * Preloads at priority 101 by returning the future from the inspector-assigned RobotManager's pool
 * prewarming, run on the caller's host.
 */
using BeauRoutine;
using BeauUtil;
using Filament.Debugging;
using UnityEngine;

namespace Lorbetor {
	public class RobotManagerPreloader : MonoBehaviour, IPreloader {
		[SerializeField] private RobotManager m_Manager = null;

		int IPreloader.preloadPriority => 101;

		Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
			return m_Manager.PrewarmPools(inHost);
		}
	}
}
