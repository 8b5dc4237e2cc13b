/*
 * Sets out the shared lifecycle of desktop build tools. Start takes over the RobotManager
 * highlight mask and registers the tool's hot keys, and End puts the previous mask back and
 * removes them, so End must follow a Start. Subclasses supply their hot keys once through
 * GetHotKeyListeners. They can also lend out or take back the hand's standard interactions through
 * a disable counter whose handles live in a table shared by all tools.
 */
using System.Collections.Generic;
using BeauUtil;

namespace Lorbetor
{
    /// <summary>
    /// Base class for desktop mode tools.
    /// </summary>
    public abstract class DesktopTool
    {
        private HighlightMask m_CachedHighlightMask;

        protected RobotManager m_RobotMgr;
        protected DesktopHand m_Hand;
        private List<HotKeyListener> m_HotKeyListeners;
        /// <summary>
        /// Static, so at most one disable handle is held per hand across every tool instance;
        /// whichever tool re-enables releases a handle another tool may have taken.
        /// </summary>
        private static Dictionary<Lorbetor.Hand, uint> k_interactionHandles = new Dictionary<Lorbetor.Hand, uint>();

        #region API

        public abstract ToolType toolType { get; }

        public abstract bool canEnd { get; }

        /// <summary>
        /// Repeated calls while a handle is held do nothing, so these tools raise the hand's
        /// disable counter at most once.
        /// </summary>
        protected void DisableStandardInteractions()
        {
            // disable hand interactions if they're not already disabled
            if (!k_interactionHandles.ContainsKey(m_Hand))
            {
                uint handle;
                m_Hand.standardInteractionsDisabled.Increment(out handle);
                k_interactionHandles[m_Hand] = handle;
            }
        }

        /// <summary>
        /// Does nothing when no handle is recorded for the hand, so a second call in a row
        /// decrements nothing.
        /// </summary>
        protected void EnableStandardInteractions()
        {
            // enable hand interactions if they were disable by this object
            uint handle;
            if (k_interactionHandles.TryGetValue(m_Hand, out handle))
            {
                m_Hand.standardInteractionsDisabled.Decrement(handle);
                k_interactionHandles.Remove(m_Hand);
            }
        }

        public static HotKeyCode GetHotKeyCodeForToolType(ToolType inType)
        {
            switch (inType)
            {
                case ToolType.Grab: return HotKeyCode.BuildToolGrab;
                case ToolType.Translate: return HotKeyCode.BuildToolTrans;
                case ToolType.Rotate: return HotKeyCode.BuildToolRotate;
                case ToolType.Resize: return HotKeyCode.BuildToolResize;
                case ToolType.Joint: return HotKeyCode.BuildToolJoint;
                case ToolType.Erase: return HotKeyCode.BuildToolErase;
                case ToolType.Paint: return HotKeyCode.BuildToolPaint;
            }
            // Tool types without a dedicated hot key, such as None, Camera, Place or Unknown, get
            // HotKeyCode.None.
            return HotKeyCode.None;
        }

        public virtual void Start(DesktopHand inHand)
        {
            m_RobotMgr = Singleton<RobotManager>.I;
            m_Hand = inHand;

            m_CachedHighlightMask = Singleton<RobotManager>.I.highlightMask;
            Singleton<RobotManager>.I.highlightMask = highlightMask;
            // The listener list is built only on an instance's first Start and reused afterwards;
            // every Start registers the same listeners again and End removes them.
            if (m_HotKeyListeners == null)
            {
                m_HotKeyListeners = new List<HotKeyListener>();
                GetHotKeyListeners(m_HotKeyListeners);
            }
            foreach (HotKeyListener listener in m_HotKeyListeners)
            {
                listener.Register();
            }
        }

        public virtual void End()
        {
            // Restores the mask cached in Start, so overlapping tools only get back the original
            // mask if they end in reverse order of starting.
            Singleton<RobotManager>.I.highlightMask = m_CachedHighlightMask;
            foreach (HotKeyListener listener in m_HotKeyListeners)
            {
                listener.DeRegister();
            }
        }

        protected virtual void GetHotKeyListeners(List<HotKeyListener> outListeners)
        { }

        public virtual bool canCancel { get { return false; } }

        protected virtual HighlightMask highlightMask { get { return HighlightMask.HoverOutline; } }

        #endregion // API

        #region Types

        public enum ToolType : byte
        {
            None,

            Grab,
            Translate,
            Rotate,
            Resize,
            Joint,
            Erase,
            Paint,
            Nil,
            Camera,

            Place = 100,
            Transmitter = 200,

            Unknown = 255
        }

        protected struct HotKeyListener
        {
            private HotKeyCode m_Code;
            private HotKeyEvent m_EventType;
            private System.Action m_Handler;
            private System.Func<bool> m_CanHandle;
            private System.Action m_GuardedHandler;

            public HotKeyListener(HotKeyCode code, HotKeyEvent eventType, System.Action handler, System.Func<bool> canHandle)
            {
                m_Code = code;
                m_EventType = eventType;
                m_Handler = handler;
                m_CanHandle = canHandle;
                // The guarded delegate is built once and stored, so Register and DeRegister pass
                // the same delegate instance even though the struct itself is copied, letting
                // RemoveListener match the one added.
                m_GuardedHandler = () => { if (canHandle()) handler(); };
            }

            public void Handle()
            {
                if (m_CanHandle())
                {
                    m_Handler();
                }
            }

            public void Register(IHotKeyContext inContext = null)
            {
                Singleton<HotKeyManager>.I.AddListener(m_Code, m_EventType, m_GuardedHandler, inContext);
            }

            public void DeRegister(IHotKeyContext inContext = null)
            {
                Singleton<HotKeyManager>.I.RemoveListener(m_Code, m_EventType, m_GuardedHandler, inContext);
            }
        }
        #endregion // Types
    }
}
