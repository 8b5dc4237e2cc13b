/*
 * Lets any code reach the live game mode manager through a static delegate. Each instance joins
 * that delegate in Awake and leaves it in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.GameModes
{
	abstract class AbstractGameModeManager : MonoBehaviour
	{
		private static Action<Action<AbstractGameModeManager>> m_RPC;

		public abstract IEnumerable<IGameModeData> GetDisplayData();

		public static void Access(Action<AbstractGameModeManager> task)
		{
			// When no instance is alive, the task is dropped silently.
			m_RPC?.Invoke(task);
		}

		protected abstract void AccessImpl(Action<AbstractGameModeManager> task);

		protected virtual void Awake()
		{
			m_RPC += AccessImpl;
		}

		protected virtual void OnDestroy()
		{
			m_RPC -= AccessImpl;
		}
	}
}
