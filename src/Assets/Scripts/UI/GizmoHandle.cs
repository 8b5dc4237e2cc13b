/*
 * Highlights a gizmo handle while a hand hovers over it. For hands that are not DesktopHand, it
 * turns the interaction button into drag calls on the owning GizmoControl: pressing starts a drag,
 * each hover update while dragging drags, and releasing ends it.
 */
using UnityEngine;

namespace Lorbetor {
  public class GizmoHandle : MonoBehaviour, IHandHoverHandler {

    #region Inspector

    [SerializeField] private GizmoControl m_Control = null;
    [SerializeField] private ColorPropertyBlock m_ColorProperty = null;
    [SerializeField] private Interactable m_Interactable = null;
    [SerializeField] private Color m_HoverColor = Color.white;

    #endregion // Inspector

    private Color m_DefaultColor;

    private void Awake() {
      // Captured once, so hover end restores the colour the handle had at Awake.
      m_DefaultColor = m_ColorProperty.color;
    }

    public void OnHandHoverBegin(Hand inHand) {
      m_ColorProperty.color = m_HoverColor;
    }

    public void OnHandHoverEnd(Hand inHand) {
      m_ColorProperty.color = m_DefaultColor;
    }

    public void HandHoverUpdate(Hand inHand) {
      if (inHand as DesktopHand == null) {
        // A release returns before the drag step, so no Drag runs after the drag ends. On the
        // press frame, StartDrag and the first Drag run together.
        if (inHand.GetStandardInteractionButtonUp()) {
          m_Control.EndDrag(inHand, m_Interactable);
          return;
        } else if (inHand.GetStandardInteractionButtonDown()) {
          m_Control.StartDrag(inHand, m_Interactable);
        }
        if (m_Control.isDragging) {
          m_Control.Drag(inHand, m_Interactable);
        }
      }
    }
  }
}
