/*
 * Base for locked/unlocked UI. SetLocked and SetUnlocked swap two roots at once, while
 * UnlockRoutine swaps them and then grows the unlocked root from zero to its size. Subclasses
 * decide how that routine is run.
 */
using System.Collections;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Shows one of two looks, locked or unlocked, and animates the change from locked to unlocked
    /// by growing the unlocked look from nothing.
    /// </summary>
    public abstract class ChallengeUILockAnim : MonoBehaviour
    {
        [SerializeField] protected GameObject m_LockedRoot = null;
        [SerializeField] protected GameObject m_UnlockedRoot = null;
        [SerializeField] protected float m_UnlockDuration = 0.4f;

        public void SetLocked()
        {
            ShowRoots(false);
        }

        public void SetUnlocked()
        {
            ShowRoots(true);
        }

        protected IEnumerator UnlockRoutine()
        {
            SetUnlocked();
            // Without an unlocked root, the component's own object is grown.
            Transform grown = m_UnlockedRoot ? m_UnlockedRoot.transform : transform;
            Vector3 scale = grown.localScale;
            // The growth is linear. For example, a 0.4 s duration with 0.1 s frames gives 0, 0.25,
            // 0.5 and 0.75 of the size. A duration of zero or less skips the loop.
            for (float t = 0; t < m_UnlockDuration; t += Time.deltaTime)
            {
                grown.localScale = scale * (t / m_UnlockDuration);
                yield return null;
            }
            // The loop stops short of the end, so the scale is set exactly to the starting value.
            grown.localScale = scale;
        }

        private void ShowRoots(bool inbUnlocked)
        {
            if (m_LockedRoot)
                m_LockedRoot.SetActive(!inbUnlocked);
            if (m_UnlockedRoot)
                m_UnlockedRoot.SetActive(inbUnlocked);
        }
    }
}
