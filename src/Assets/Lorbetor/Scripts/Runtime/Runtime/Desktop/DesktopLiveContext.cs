/*
 * Binds live-mode hotkeys for the desktop player and blocks the player's hand for as long as the
 * context is active. V only broadcasts a message, and each live transmitter gets a hotkey that
 * flips its toggle in the transmitter bar.
 */
using BeauCast;
using BeauUtil;
using Lorbetor;
using Lorbetor.Rendering;
using UnityEngine;

namespace Lorbetor
{
    public class DesktopLiveContext : DesktopPlayerContext, IDesktopHandBlocker
    {
        private TransmitterManager m_TransmitterManager;

        public override void StartContext(DesktopPlayer inPlayer)
        {
            base.StartContext(inPlayer);

            var hotKeys = HotKeyManager.I;
            m_TransmitterManager = RobotManager.I.transmitterManager;

            // Registered as a hand blocker here and removed in EndContext, so the hand stays
            // blocked exactly while this context runs.
            inPlayer.hand.AddBlocker(this);

            RegisterHotKeyListener(hotKeys, HotKeyCode.BackQuote, inPlayer.UI.pauseUI.Open);
            RegisterHotKeyListener(hotKeys, HotKeyCode.V, () => Messenger.Root.Broadcast(Message.LiveModeToggleKeyPressed));
            RegisterHotKeyListener(hotKeys, HotKeyCode.H, inPlayer.UI.ToggleVisible);

            // Bind transmitters
            var liveIds = m_TransmitterManager.liveIDs;
            for(int i = 0, length = liveIds.Count; i < length; i++) {
                var transmitter = m_TransmitterManager.GetTransmitter(liveIds[i]);
                // transmitter is declared inside the loop body, so each closure captures its own
                // transmitter.
                RegisterHotKeyListener(hotKeys, transmitter.hotKey, () => ToggleTransmitter(transmitter));
            }
        }

        public override void EndContext()
        {
            // Must run before base.EndContext, which sets m_Player to null.
            m_Player.hand.RemoveBlocker(this);

            base.EndContext();
        }

        private void ToggleTransmitter(Transmitter transmitter) {
            // Sets the toggle to the opposite of the transmitter's current state; with no bar or
            // no matching button nothing happens.
            var button = m_Player.UI.transmitterBar?.FindItem(transmitter);
            if (button != null) {
                button.toggle.isOn = !transmitter.isActive;
            }
        }

        static public class Message {
            static public readonly MsgType LiveModeToggleKeyPressed = MsgType.Declare("DesktopLiveMode." + nameof(LiveModeToggleKeyPressed)).Force().Immediate();
        }
    }
}
