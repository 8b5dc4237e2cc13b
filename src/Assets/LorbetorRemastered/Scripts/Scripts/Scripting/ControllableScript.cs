/*
 * A micro-controller part that turns its input signal into one of seven codes on each power tick
 * and hands that code to an attached script. OnInit must run first, because it creates the
 * ScriptHost that OnPower reads. The runtime assigns a script handle through that host. From then
 * on, each OnPower call passes the detected code to the scripting runtime and also publishes it to
 * readouts while the hook is referenced.
 */
using System.Collections.Concurrent;
using robocode;
using UnityEngine;

namespace Lorbetor
{
    public class ScriptHubControllable : ControllableBase, IScriptHubControllable
    {
        /// <summary>
        /// These are the codes the detector reports, and scripts receive them unchanged, so
        /// renumbering them changes what scripts see.
        /// </summary>
        private const int k_ForwardHoldSignal = 0;
        private const int k_ReverseHoldSignal = 1;
        
        private const int k_ForwardToggleSignal = 2;
        private const int k_ReverseToggleSignal = 3;

        private const int k_ForwardOnSignal = 4;
        private const int k_ReverseOnSignal = 5;
        
        private const int k_OffSignal = 6;

        // Signal Detection
        private SevenWaySignalDetector m_SignalDetector = new SevenWaySignalDetector(k_ForwardToggleSignal, k_ForwardOnSignal, k_ForwardHoldSignal,
                                                k_ReverseToggleSignal, k_ReverseOnSignal, k_ReverseHoldSignal, k_OffSignal,
                                                holdTime: .1f, sequenceTime: .1f, allowMaxHeld: true);

        private class ScriptHost : IScriptHost
        {
            public ScriptHandle? handle = null;
            private ControllableScriptHook scriptHook;
            public ConcurrentQueue<object> messageQueue = null;

            public ScriptHost(ControllableScriptHook scriptHook)
            {
                this.scriptHook = scriptHook;
            }

            void IScriptHost.AssignScript(ScriptHandle inHandle)
            {
                handle = inHandle;
                // A message stream is registered on every assignment. On failure the queue keeps
                // its previous value, which is null until a registration succeeds.
                if (scriptHook.RegisterStreamListener("message", out ConcurrentQueue<object> messageQueue))
                {
                    this.messageQueue = messageQueue;
                }
                else
                {
                    UnityEngine.Debug.LogError($"[{GetType()}] Message stream failed to allocate.");
                }
            }

            void IScriptHost.UnassignScript()
            {
                // Only the handle is cleared, so the message queue from the last assignment stays
                // set.
                handle = null;
            }
        }

        private ScriptHost m_Host;

        public IScriptHost host
        {
            get {
                return m_Host;
            }
        }

        public override Class type
        {
            get { return Class.MicroController; }
        }

        protected override IScriptHost GetScriptHost()
        {
            return host;
        }

        protected override void EndPower()
        {
            // We do not need to do anything here.
        }

        protected override void OnInit()
        {
            m_Host = new ScriptHost(this.scriptHook);
        }

        protected override float OnPower(float inPower)
        {
            // Detect signals
            m_SignalDetector.Detect(signalListener, out var scriptSignal);
            
            // Readouts are written only while the hook is referenced, but the signal still reaches
            // the script either way.
            if (scriptHook.isReferenced)
            {
                scriptHook.readoutData["signal"] = scriptSignal;
                scriptHook.EnqueueReadoutStream("signal", scriptSignal);
            }

            if (Combinators.C.TryGet(m_Host.handle, out var scriptHandle))
            {
                ScriptingRuntime.I.SetScriptSignal(scriptHandle, scriptSignal);
            }

            return 0;
        }

        protected override void OnShutdown()
        {
            // We do not need to do anything here.
        }

        protected override void StartPower()
        {
            // We do not need to do anything here.
        }
    }
}
