// Replacement of UpdateDispatching's handler interfaces, written from how Lorbetor calls them.
namespace UpdateDispatching
{
	/// <summary>Called once a frame, in Update.</summary>
	public interface IUpdateHandler
	{
		void OnUpdate();
	}

	/// <summary>Called at each fixed step, in FixedUpdate.</summary>
	public interface IFixedUpdateHandler
	{
		void OnFixedUpdate();
	}

	/// <summary>Called once a frame, in LateUpdate.</summary>
	public interface ILateUpdateHandler
	{
		void OnLateUpdate();
	}

	/// <summary>Called at each fixed step, after the FixedUpdates and the physics step.</summary>
	public interface ILateFixedUpdateHandler
	{
		void OnLateFixedUpdate();
	}
}
