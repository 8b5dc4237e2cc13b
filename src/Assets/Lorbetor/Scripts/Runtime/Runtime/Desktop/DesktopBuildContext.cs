/*
 * Binds build-mode hotkeys for the desktop player. Each one goes through the base class wrapper,
 * so none fires while the current tool cannot end.
 */
using UnityEngine;
using Lorbetor;

namespace Lorbetor
{
    public class DesktopBuildContext : DesktopPlayerContext {
        public override void StartContext(DesktopPlayer inPlayer) {
            base.StartContext(inPlayer);
            var liveButton = inPlayer.UI.bottomBar.playButton;

            var hotKeys = HotKeyManager.I;
            var robotManager = RobotManager.I;

            // Backquote cancels the current tool when it allows cancelling, and otherwise opens
            // the pause menu.
            RegisterHotKeyListener(hotKeys, HotKeyCode.BackQuote, () => {
                if (m_Player.tool != null && m_Player.tool.canCancel) {
                    m_Player.RestoreTool();
                } else {
                    m_Player.UI.pauseUI.Open();
                }
            });

            // Relies on enum order: every tool type from Grab through Camera, both included, gets
            // its own hotkey and toolbar button.
            for (DesktopTool.ToolType type = DesktopTool.ToolType.Grab; type <= DesktopTool.ToolType.Camera; type++) {
                // The for-loop variable is shared across iterations, so each closure needs its own
                // copy.
                var localType = type;
                var button = ((ToolBarUI) m_Player.UI.bottomBar.toolbar).FindItem(type);
                var hotKey = DesktopTool.GetHotKeyCodeForToolType(type);
                RegisterHotKeyListener(hotKeys, hotKey, () => {
                    if (button.interactable) {
                        m_Player.SetToolByType(localType);
                    }
                });
            }
        
            // Asks for live mode through the normal gated path, only while the play button is both
            // interactable and active.
            RegisterHotKeyListener(hotKeys, HotKeyCode.V, () => {
                if (liveButton.interactable && liveButton.gameObject.activeSelf) {
                    Playspace.SetLiveMode(true);
                }
            });

            RegisterHotKeyListener(hotKeys, HotKeyCode.Z, robotManager.Undo);
            RegisterHotKeyListener(hotKeys, HotKeyCode.Y, robotManager.Redo);

            RegisterHotKeyListener(hotKeys, HotKeyCode.H, m_Player.UI.ToggleVisible);
        }
    }
}
