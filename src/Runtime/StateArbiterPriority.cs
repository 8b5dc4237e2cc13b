/*
 * Holds types shared by the state arbiters; the priority values rise from Highest at 0 to Lowest
 * at 4, so the lower number wins.
 */
namespace Lorbetor
{
    /// <summary>
    /// Shared types of the state arbiters.
    /// </summary>
    static public class StateArbiter
    {
        /// <summary>
        /// Priority of a state. A smaller value wins: Highest beats every other.
        /// </summary>
        public enum Priority
        {
            Highest,
            High,
            Neutral,
            Low,
            Lowest
        }
    }
}
