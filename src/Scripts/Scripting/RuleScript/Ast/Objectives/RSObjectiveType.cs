/*
 * Defines a byte-backed objective type with Unknown at 255, plus a visibility enum whose zero
 * value defers to a default.
 */
using BeauUtil;

namespace Lorbetor.Scripting {

    /// <summary>
    /// Primary type of an objective.
    /// </summary>
    [LabeledEnum(false)]
    public enum RSObjectiveType : byte {
        Required = 0,
        Optional,
        Penalty,

        [Hidden]
        Unknown = 255,

        /// <summary>
        /// These are hidden aliases: Mandatory equals Required, and Invalid equals Unknown.
        /// </summary>
        [Hidden]
        Mandatory = Required,
        [Hidden]
        Invalid = Unknown
    }

    /// <summary>
    /// Display type of an objective.
    /// </summary>
    public enum RSObjectiveVisibility {
        UseDefault = 0,
        AlwaysShow,
        AlwaysHide
    }
}
