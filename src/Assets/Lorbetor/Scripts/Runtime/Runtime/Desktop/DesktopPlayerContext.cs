/*
 * Base for desktop input contexts: it remembers the player and registers hotkey listeners. Every
 * registered listener is kept so EndContext can remove the same delegates and then drop the
 * player.
 */
using System;
using System.Collections.Generic;
using BeauUtil;

namespace Lorbetor
{
    public abstract class DesktopPlayerContext
    {
        protected DesktopPlayer m_Player;
        /// <summary>
        /// Stores the wrapped delegates, not the callers' actions, because removal must pass the
        /// exact instance that was added.
        /// </summary>
        private HashSet<Tuple<HotKeyCode, Action>> m_HotKeyActions = new HashSet<Tuple<HotKeyCode, Action>>();

        public virtual void StartContext(DesktopPlayer inPlayer)
        {
            m_Player = inPlayer;
        }

        public virtual void EndContext()
        {
            // If the hotkey manager is already gone, removal is skipped but the list is still
            // cleared.
            if (Singleton<HotKeyManager>.Exists)
            {
                var hotKeys = HotKeyManager.I;

                foreach (var hotkey in m_HotKeyActions) {
                    hotKeys.RemoveListener(hotkey.Item1, HotKeyEvent.Down, hotkey.Item2, null);
                }
            }

            m_HotKeyActions.Clear();
            m_Player = null;
        }

        protected void RegisterHotKeyListener(HotKeyManager inManager, HotKeyCode inCode, Action inAction) {
            // The wrapper runs the action only when there is no tool or the tool can end, so an
            // active tool that cannot end swallows every hotkey in this context.
            Action wrapped = () => {
                if (m_Player.tool == null || m_Player.tool.canEnd) {
                    inAction();
                }
            };
            m_HotKeyActions.Add(new Tuple<HotKeyCode, Action>(inCode, wrapped));
            inManager.AddListener(inCode, HotKeyEvent.Down, wrapped);
        }
    }
}
