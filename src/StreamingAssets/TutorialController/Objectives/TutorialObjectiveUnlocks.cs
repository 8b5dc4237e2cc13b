/*
 * Holds a serialized array of tutorial unlocks and exposes it through a getter-only property that
 * returns the array itself.
 */
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;
using BeauUtil;
using TMPro;

namespace Lorbetor
{
    public class TutorialObjectiveUnlocks : MonoBehaviour
    {
        [SerializeField] private TutorialUnlock[] m_Unlocks;

        public TutorialUnlock[] data
        {
            get { return m_Unlocks; }
        }
    }
}
