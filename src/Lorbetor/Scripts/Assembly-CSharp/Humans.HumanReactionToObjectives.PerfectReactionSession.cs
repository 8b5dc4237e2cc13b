/*
 * Binds a PerfectReactionSession to its owning HumanReactionToObjectives and the IEnumerator it
 * will step through; the constructor only stores both references and starts nothing.
 */
using System.Collections;

namespace Lorbetor.Humans
{
    public partial class HumanReactionToObjectives
    {
        private partial class PerfectReactionSession
        {
            /// <summary>
            /// A session that plays the given reaction routine on the given behaviour.
            /// </summary>
            public PerfectReactionSession(HumanReactionToObjectives inBehaviour, IEnumerator inRoutine)
            {
                @this = inBehaviour;
                routine = inRoutine;
            }
        }
    }
}
