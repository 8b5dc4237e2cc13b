/*
 * Contract for a robot contact log that records contact with other logs.
 */
namespace Lorbetor.ContactTracing
{
	public interface IRobotContactLog
	{
		bool IsDirty();
		float TimeRemaining();
		void Contact(IRobotContactLog otherLog);
	}
}
