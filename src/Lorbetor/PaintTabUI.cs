/*
 * Initializes the paint theme panel on wake and listens for undo messages from the paint theme
 * manager. When an undo asks for the UI to open, it switches the top tab group to this tab.
 */
using BeauCast;
using Lorbetor.Materials;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
  /// <summary>
  /// Reference class for the paint tab that holds paint theme ui
  /// </summary>
  public class PaintTabUI : MonoBehaviour {
    [SerializeField] private PaintThemeUI m_PaintThemeUIPanel = null;
    
    // UNITY MESSAGES ------------------------------------------------------------ 

    private void Awake() {    
      m_PaintThemeUIPanel.Init();
      
      Messenger.Require(this).Register<PaintThemeManager.Message.UndoArgs>(PaintThemeManager.Message.OnUndo, HandleUndo);
    }
    
    public void HandleUndo(PaintThemeManager.Message.UndoArgs undoArgs) {
      if (undoArgs.forceUIOpen) {
        SelectPaintThemePanel();
      }
    }

    public void SelectPaintThemePanel() {
      DesktopPlayer player = PlayerManager.desktopPlayer;
      
      // Finds the toggle bound to this object in the desktop player's top tab group and turns it
      // on.
      player.UI.topToggleTabGroup.FindToggle(gameObject).isOn = true;
    }
  }
} // namespace Lorbetor
