/*
 * Contract for pooled objects: retrieve one, make it available again, and check availability.
 */
namespace Impact.Utility.ObjectPool
{
	public interface IPoolable
	{
		void Retrieve();
		void MakeAvailable();
		bool IsAvailable();
	}
}
