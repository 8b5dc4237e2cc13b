/*
 * Shows and hides a badge either by toggling its GameObject or by raising serialized UnityEvents,
 * depending on m_UseSetActive. Hide is wrapped in a Routine so callers can wait for it before
 * cleaning up.
 */
using BeauRoutine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class SimpleBadgeAnim : BadgeAnim
    {
        [SerializeField] private bool m_UseSetActive = true;
        [SerializeField] UnityEvent OnShow = null;
        [SerializeField] UnityEvent OnHide = null;

        /// <summary>
        /// Visibility follows activeSelf in both modes. In event mode, it reflects only what the
        /// event handlers do to the object.
        /// </summary>
        public override bool isVisible => gameObject.activeSelf;

        public override Routine Hide()
        {
            if (m_UseSetActive)
            {
                return Routine.StartCall(() => gameObject.SetActive(false));
            }
            else
            {
                return Routine.StartCall(OnHide.Invoke);
            }

        }

        public override void Show(RectTransform inTarget)
        {
            if (m_UseSetActive)
            {
                gameObject.SetActive(true);
            }
            else
            {
                OnShow.Invoke();
            }
        }
    }
}
