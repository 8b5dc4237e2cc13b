/*
 * Lock states as ordinal values, several paired with aliases of the same value. Only Locked, value
 * 0, hides an asset in the inventory's lock checks.
 */
namespace Lorbetor
{
    /// <summary>
    /// How an inventory asset is offered to the player.
    /// </summary>
    public enum LockState
    {
        /// <summary>
        /// Not offered yet.
        /// </summary>
        Locked = 0,

        /// <summary>
        /// Offered.
        /// </summary>
        Unlocked,

        /// <summary>
        /// Offered, with a "new" badge until seen.
        /// </summary>
        Owned,
        /// <summary>
        /// New is the same value as Owned, 2.
        /// </summary>
        New = Owned,

        /// <summary>
        /// Just unlocked: a gift to open.
        /// </summary>
        GiftLocked,
        NewlyUnlocked = GiftLocked,

        /// <summary>
        /// Featured by the current challenge.
        /// </summary>
        DailyChallenge,
        Featured = DailyChallenge,
    }
}
