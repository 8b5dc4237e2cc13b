/*
 * Keeps two ordered lists of tips, one for build mode and one for live mode. Each is exposed
 * through a read-only wrapper that is created the first time it is read and then cached, so
 * callers cannot change the serialized arrays.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The tips shown in build mode and in live mode.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Tutorial/Tutorial Instruction List", fileName = "TutorialInstructionList")]
    public class TutorialInstructionList : ScriptableObject
    {
        [SerializeField] private TutorialInstruction[] m_EditModeInstructions = new TutorialInstruction[0];
        [SerializeField] private TutorialInstruction[] m_LiveModeInstructions = new TutorialInstruction[0];

        private ReadOnlyCollection<TutorialInstruction> m_EditModeRO;
        private ReadOnlyCollection<TutorialInstruction> m_LiveModeRO;

        public ReadOnlyCollection<TutorialInstruction> editModeInstructions
        {
            // A ReadOnlyCollection wraps the array rather than copying it. It is created only
            // once, so the later reads are cheap.
            get { return m_EditModeRO ?? (m_EditModeRO = new ReadOnlyCollection<TutorialInstruction>(m_EditModeInstructions)); }
        }

        public ReadOnlyCollection<TutorialInstruction> liveModeInstructions
        {
            get { return m_LiveModeRO ?? (m_LiveModeRO = new ReadOnlyCollection<TutorialInstruction>(m_LiveModeInstructions)); }
        }
    }
}
