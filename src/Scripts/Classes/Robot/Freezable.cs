/*
 * Keeps the object's highlight in frozen mode exactly while its Throwable is floating. It caches
 * both components in the editor and updates the outline each time the Throwable reports a floating
 * change.
 */
using UnityEngine;

namespace Lorbetor
{
    [RequireComponent(typeof(Throwable), typeof(Highlightable))]
    public class Freezable : MonoBehaviour
    {
        [SerializeField, HideInInspector] private Highlightable m_Outline = null;
        [SerializeField, HideInInspector] private Throwable m_Throwable = null;

        private void OnValidate()
        {
            m_Throwable = GetComponent<Throwable>();
            m_Outline = GetComponent<Highlightable>();
        }

        private void Awake()
        {
            m_Throwable.onFloatingChanged += OnFloatingChanged;
        }

        private void OnFloatingChanged(Throwable inThrowable)
        {
            m_Outline.isFrozen = inThrowable.isFloating;
        }
    }
}
