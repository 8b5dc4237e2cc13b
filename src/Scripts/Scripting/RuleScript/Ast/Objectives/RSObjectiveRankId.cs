/*
 * Ranks an objective outcome; the stored integers 0, 1 and 6 differ from the Order attributes -1,
 * 0 and 5, which set a separate sort order.
 */
using BeauUtil;

namespace Lorbetor.Scripting {

    /// <summary>
    /// Identifier for a ranking of an objective.
    /// </summary>
    [LabeledEnum]
    public enum RSObjectiveRankId {
        [Order(-1)]
        Failed = 0,
        [Order(0)]
        Incomplete = 1,
        [Order(5)]
        Complete = 6
    }
}
