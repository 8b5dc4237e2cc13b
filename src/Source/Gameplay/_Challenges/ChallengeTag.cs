/*
 * Names the kinds of challenge, keeps older names as aliases, and ties the winning objective of a
 * challenge to the required scripting objective type.
 */
namespace Lorbetor
{
    /// <summary>
    /// Kind of challenge.
    /// </summary>
    public enum ChallengeTag
    {
        /// <summary>
        /// A challenge of a campaign, with its objectives and results.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Free building, with no results screen.
        /// </summary>
        Sandbox = 1,

        /// <summary>
        /// A challenge that starts with a prebuilt robot to repair and script.
        /// </summary>
        Coding = 2,

        /// <summary>
        /// A challenge inside a building.
        /// </summary>
        Interior = 3,

        /// <summary>
        /// A challenge that runs the robot's physics simulation for its objectives.
        /// </summary>
        SimulationChallenge = 4,

        /// <summary>
        /// A test level: no game modes.
        /// </summary>
        Test = 5,

        /// <summary>
        /// The aliases share their values with the names above, so they compare equal to them, and
        /// a switch cannot list both as separate cases.
        /// </summary>
        Campaign = Normal,
        Challenge = Normal,
        Freeplay = Sandbox,
        ScriptedRobot = Coding
    }

    /// <summary>
    /// How challenges use their objectives.
    /// </summary>
    static public class ChallengeObjectives
    {
        /// <summary>
        /// Win is a constant, so its uses are fixed to the Required value at compile time.
        /// </summary>
        static public class ObjectiveType
        {
            /// <summary>
            /// The objective that wins the challenge: its main, required objective.
            /// </summary>
            public const Lorbetor.Scripting.RSObjectiveType Win = Lorbetor.Scripting.RSObjectiveType.Required;
        }
    }
}
