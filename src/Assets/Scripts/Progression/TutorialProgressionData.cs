/*
 * Records which tutorials are complete as a set of Guid keys and saves that set with BeauData.
 * Marking a key adds it once; empty keys and repeated keys are logged and ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeauData;
using UnityEngine;
namespace Lorbetor.Progression
{
    public class TutorialProgressionData : ISerializedObject
    {
        private HashSet<Guid> m_Tutorials;

        public TutorialProgressionData()
        {
            m_Tutorials = new HashSet<Guid>();
        }

        public IReadOnlyList<Guid> tutorialKeys
        {
            // Builds a new list on every read, so changes to it do not touch the stored set.
            get { return m_Tutorials.ToList(); }
        }

        public void MarkTutorialCompleted(Guid inTutorialKey)
        {
            // Guid.Empty is never stored.
            if (inTutorialKey == Guid.Empty)
            {
                Debug.Log("[TutorialProgressionData] Attempted to mark invalid tutorial key as complete.");
                return;
            }

            if (m_Tutorials.Contains(inTutorialKey))
            {
                Debug.Log("[TutorialProgressionData] Attempted to complete a tutorial that is already marked as complete.");
                return;
            }
            m_Tutorials.Add(inTutorialKey);
        }

        public void Clear()
        {
            // Replaces the set rather than emptying it, so lists already handed out by
            // tutorialKeys are not affected.
            m_Tutorials = new HashSet<Guid>();
        }

        public bool IsTutorialComplete(Guid inTutorialKey)
        {
            return m_Tutorials.Contains(inTutorialKey);
        }

        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            // The set is read and written under the "completed_tutorials" key.
            ioSerializer.Set("completed_tutorials", ref m_Tutorials);
        }
    }
}
