// Replacement of UpdateDispatching's UpdateContract, written from how Lorbetor calls it.
namespace UpdateDispatching
{
	/// <summary>
	/// Registers handlers with the update dispatcher. The static forms register and deregister directly;
	/// a contract (a plain field, default or not) remembers what it registered, so its Try forms may be called any number of times.
	/// </summary>
	public struct UpdateContract
	{
		private bool m_Update;
		private bool m_FixedUpdate;
		private bool m_LateUpdate;
		private bool m_LateFixedUpdate;

		#region Static

		static public void RegisterUpdate(IUpdateHandler inHandler)
		{
			UpdateDispatcher.Get().Updates.Add(inHandler);
		}

		static public void DeregisterUpdate(IUpdateHandler inHandler)
		{
			UpdateDispatcher.Existing?.Updates.Remove(inHandler);
		}

		static public void RegisterFixedUpdate(IFixedUpdateHandler inHandler)
		{
			UpdateDispatcher.Get().FixedUpdates.Add(inHandler);
		}

		static public void DeregisterFixedUpdate(IFixedUpdateHandler inHandler)
		{
			UpdateDispatcher.Existing?.FixedUpdates.Remove(inHandler);
		}

		static public void RegisterLateUpdate(ILateUpdateHandler inHandler)
		{
			UpdateDispatcher.Get().LateUpdates.Add(inHandler);
		}

		static public void DeregisterLateUpdate(ILateUpdateHandler inHandler)
		{
			UpdateDispatcher.Existing?.LateUpdates.Remove(inHandler);
		}

		static public void RegisterLateFixedUpdate(ILateFixedUpdateHandler inHandler)
		{
			UpdateDispatcher.Get().LateFixedUpdates.Add(inHandler);
		}

		static public void DeregisterLateFixedUpdate(ILateFixedUpdateHandler inHandler)
		{
			UpdateDispatcher.Existing?.LateFixedUpdates.Remove(inHandler);
		}

		#endregion // Static

		#region Contract

		/// <summary>
		/// Registers the handler for Update unless this contract already did. Returns if it registered now.
		/// </summary>
		public bool TryRegisterUpdate(IUpdateHandler inHandler)
		{
			if (m_Update)
				return false;
			RegisterUpdate(inHandler);
			m_Update = true;
			return true;
		}

		/// <summary>
		/// Deregisters the handler from Update if this contract registered it. Returns if it deregistered now.
		/// </summary>
		public bool TryDeregisterUpdate(IUpdateHandler inHandler)
		{
			if (!m_Update)
				return false;
			DeregisterUpdate(inHandler);
			m_Update = false;
			return true;
		}

		public bool TryRegisterFixedUpdate(IFixedUpdateHandler inHandler)
		{
			if (m_FixedUpdate)
				return false;
			RegisterFixedUpdate(inHandler);
			m_FixedUpdate = true;
			return true;
		}

		public bool TryDeregisterFixedUpdate(IFixedUpdateHandler inHandler)
		{
			if (!m_FixedUpdate)
				return false;
			DeregisterFixedUpdate(inHandler);
			m_FixedUpdate = false;
			return true;
		}

		public bool TryRegisterLateUpdate(ILateUpdateHandler inHandler)
		{
			if (m_LateUpdate)
				return false;
			RegisterLateUpdate(inHandler);
			m_LateUpdate = true;
			return true;
		}

		public bool TryDeregisterLateUpdate(ILateUpdateHandler inHandler)
		{
			if (!m_LateUpdate)
				return false;
			DeregisterLateUpdate(inHandler);
			m_LateUpdate = false;
			return true;
		}

		public bool TryRegisterLateFixedUpdate(ILateFixedUpdateHandler inHandler)
		{
			if (m_LateFixedUpdate)
				return false;
			RegisterLateFixedUpdate(inHandler);
			m_LateFixedUpdate = true;
			return true;
		}

		public bool TryDeregisterLateFixedUpdate(ILateFixedUpdateHandler inHandler)
		{
			if (!m_LateFixedUpdate)
				return false;
			DeregisterLateFixedUpdate(inHandler);
			m_LateFixedUpdate = false;
			return true;
		}

		#endregion // Contract
	}
}
