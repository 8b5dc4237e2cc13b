// Replacement of BeauCast's Messenger, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeauCast
{
	/// <summary>
	/// Message bus endpoint: one per GameObject (Require), plus a global Root.
	/// Broadcast reaches the handlers registered for that type on every messenger (Root included);
	/// Send reaches only this messenger's handlers.
	/// Immediate types are delivered during the call, the others at the end of the frame.
	/// Messengers on inactive GameObjects get only Force types; other messages wait until
	/// the GameObject is active again, unless the type is Discard.
	/// </summary>
	public sealed class Messenger : MonoBehaviour
	{
		#region Statics

		static private Messenger s_Root;
		static private MessengerDispatcher s_Dispatcher;
		static private readonly Dictionary<MsgType, List<Messenger>> s_Listeners = new Dictionary<MsgType, List<Messenger>>();

		/// <summary>The global messenger, on a hidden GameObject kept across scene loads.</summary>
		static public Messenger Root
		{
			get
			{
				if (!s_Root)
					s_Root = Require(EnsureDispatcher().gameObject);
				return s_Root;
			}
		}

		/// <summary>The messenger of the GameObject the component is on, added if missing.</summary>
		static public Messenger Require(Component inComponent)
		{
			return Require(inComponent.gameObject);
		}

		/// <summary>The messenger of the GameObject, added if missing.</summary>
		static public Messenger Require(GameObject inGameObject)
		{
			Messenger[] existing = inGameObject.GetComponents<Messenger>();
			for (int i = 0; i < existing.Length; ++i)
			{
				if (!existing[i].m_Cleared)
					return existing[i];
			}
			return inGameObject.AddComponent<Messenger>();
		}

		static private MessengerDispatcher EnsureDispatcher()
		{
			if (!s_Dispatcher)
			{
				GameObject go = new GameObject("[BeauCast]");
				DontDestroyOnLoad(go);
				s_Dispatcher = go.AddComponent<MessengerDispatcher>();
			}
			return s_Dispatcher;
		}

		#endregion // Statics

		private readonly Dictionary<MsgType, List<Handler>> m_Handlers = new Dictionary<MsgType, List<Handler>>();
		private List<Pending> m_Held;
		private bool m_Cleared;

		#region Register

		public Messenger Register(MsgType inType, Action inHandler)
		{
			return Add(inType, new ActionHandler(inHandler));
		}

		public Messenger Register(MsgType inType, Action<Message> inHandler)
		{
			return Add(inType, new MessageHandler(inHandler));
		}

		public Messenger Register<T>(MsgType<T> inType, MsgTypedHandler<T> inHandler)
		{
			return Add(inType, new TypedHandler<T>(inHandler));
		}

		public Messenger Register<T>(MsgType inType, MsgTypedHandler<T> inHandler)
		{
			return Add(inType, new TypedHandler<T>(inHandler));
		}

		public Messenger Deregister(MsgType inType, Action inHandler)
		{
			return Remove(inType, inHandler);
		}

		public Messenger Deregister(MsgType inType, Action<Message> inHandler)
		{
			return Remove(inType, inHandler);
		}

		public Messenger Deregister<T>(MsgType<T> inType, MsgTypedHandler<T> inHandler)
		{
			return Remove(inType, inHandler);
		}

		public Messenger Deregister<T>(MsgType inType, MsgTypedHandler<T> inHandler)
		{
			return Remove(inType, inHandler);
		}

		/// <summary>Whether this messenger has a handler for the type.</summary>
		public bool IsRegistered(MsgType inType)
		{
			List<Handler> handlers;
			return m_Handlers.TryGetValue(inType, out handlers) && handlers.Count > 0;
		}

		private Messenger Add(MsgType inType, Handler inHandler)
		{
			if (inType.IsNull || inHandler.Key == null || m_Cleared)
				return this;

			List<Handler> handlers;
			if (!m_Handlers.TryGetValue(inType, out handlers))
			{
				handlers = new List<Handler>();
				m_Handlers.Add(inType, handlers);
			}
			handlers.Add(inHandler);

			List<Messenger> listeners;
			if (!s_Listeners.TryGetValue(inType, out listeners))
			{
				listeners = new List<Messenger>();
				s_Listeners.Add(inType, listeners);
			}
			if (!listeners.Contains(this))
				listeners.Add(this);
			return this;
		}

		private Messenger Remove(MsgType inType, Delegate inHandler)
		{
			List<Handler> handlers;
			if (inHandler == null || !m_Handlers.TryGetValue(inType, out handlers))
				return this;

			for (int i = handlers.Count - 1; i >= 0; --i)
			{
				if (handlers[i].Key.Equals(inHandler))
				{
					handlers[i].Removed = true;
					handlers.RemoveAt(i);
					break;
				}
			}

			if (handlers.Count == 0)
				Unlist(inType);
			return this;
		}

		private void Unlist(MsgType inType)
		{
			m_Handlers.Remove(inType);
			List<Messenger> listeners;
			if (s_Listeners.TryGetValue(inType, out listeners))
				listeners.Remove(this);
		}

		#endregion // Register

		#region Broadcast and Send

		/// <summary>Delivers the message to every messenger's handlers for the type.</summary>
		public Messenger Broadcast(MsgType inType)
		{
			Post(inType, null, null);
			return this;
		}

		/// <summary>Delivers the message with its argument to every messenger's handlers for the type.</summary>
		public Messenger Broadcast<T>(MsgType<T> inType, T inArgs)
		{
			Post(inType, inArgs, null);
			return this;
		}

		/// <summary>Delivers the message to this messenger's handlers only.</summary>
		public Messenger Send(MsgType inType)
		{
			Post(inType, null, this);
			return this;
		}

		/// <summary>Delivers the message with its argument to this messenger's handlers only.</summary>
		public Messenger Send<T>(MsgType<T> inType, T inArgs)
		{
			Post(inType, inArgs, this);
			return this;
		}

		/// <summary>Waits until a message of the type next reaches this messenger: the waiting routine goes on from the frame after it.</summary>
		public IEnumerator WaitFor(MsgType inType)
		{
			return new MessageWait(this, inType);
		}

		static private void Post(MsgType inType, object inArgs, Messenger inTarget)
		{
			if (inType.IsNull)
				return;

			Pending pending = new Pending(new Message(inType, inArgs), inType.Flags, inTarget);
			if ((pending.Flags & Internal.MsgFlags.Immediate) != 0)
				Deliver(pending);
			else
				EnsureDispatcher().Enqueue(pending);
		}

		static internal void Deliver(Pending inPending)
		{
			if (inPending.Target != null)
			{
				inPending.Target.Receive(inPending);
				return;
			}

			List<Messenger> listeners;
			if (!s_Listeners.TryGetValue(inPending.Message.Type, out listeners) || listeners.Count == 0)
				return;

			Messenger[] snapshot = listeners.ToArray();
			for (int i = 0; i < snapshot.Length; ++i)
			{
				Messenger messenger = snapshot[i];
				if (!messenger || messenger.m_Cleared)
				{
					listeners.Remove(messenger);
					continue;
				}
				messenger.Receive(inPending);
			}
		}

		private void Receive(Pending inPending)
		{
			if (!this || m_Cleared)
				return;

			if ((inPending.Flags & Internal.MsgFlags.Force) == 0 && !gameObject.activeInHierarchy)
			{
				if ((inPending.Flags & Internal.MsgFlags.Discard) == 0 && IsRegistered(inPending.Message.Type))
				{
					if (m_Held == null)
						m_Held = new List<Pending>();
					m_Held.Add(new Pending(inPending.Message, inPending.Flags, this));
				}
				return;
			}

			Invoke(inPending.Message);
		}

		private void Invoke(Message inMessage)
		{
			List<Handler> handlers;
			if (!m_Handlers.TryGetValue(inMessage.Type, out handlers))
				return;

			Handler[] snapshot = handlers.ToArray();
			for (int i = 0; i < snapshot.Length; ++i)
			{
				Handler handler = snapshot[i];
				if (handler.Removed || m_Cleared)
					continue;

				// A handler whose owner has been destroyed is dropped, not called.
				UnityEngine.Object owner = handler.Key.Target as UnityEngine.Object;
				if (!ReferenceEquals(owner, null) && !owner)
				{
					handler.Removed = true;
					handlers.Remove(handler);
					if (handlers.Count == 0)
						Unlist(inMessage.Type);
					continue;
				}

				// A handler that throws is logged, and the message still reaches the others and returns to its sender.
				try
				{
					handler.Invoke(inMessage);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		#endregion // Broadcast and Send

		#region Lifecycle

		/// <summary>Drops every handler and destroys this messenger.</summary>
		public void Destroy()
		{
			Clear();
			UnityEngine.Object.Destroy(this);
		}

		private void OnEnable()
		{
			if (m_Held != null && m_Held.Count > 0)
			{
				List<Pending> held = m_Held;
				m_Held = null;
				for (int i = 0; i < held.Count; ++i)
					EnsureDispatcher().Enqueue(held[i]);
			}
		}

		private void OnDestroy()
		{
			Clear();
		}

		private void Clear()
		{
			m_Cleared = true;
			foreach (var kv in m_Handlers)
			{
				for (int i = 0; i < kv.Value.Count; ++i)
					kv.Value[i].Removed = true;
				List<Messenger> listeners;
				if (s_Listeners.TryGetValue(kv.Key, out listeners))
					listeners.Remove(this);
			}
			m_Handlers.Clear();
			m_Held = null;
			if (ReferenceEquals(s_Root, this))
				s_Root = null;
		}

		#endregion // Lifecycle

		#region Types

		internal sealed class Pending
		{
			public readonly Message Message;
			public readonly Internal.MsgFlags Flags;
			public readonly Messenger Target;

			public Pending(Message inMessage, Internal.MsgFlags inFlags, Messenger inTarget)
			{
				Message = inMessage;
				Flags = inFlags;
				Target = inTarget;
			}
		}

		private abstract class Handler
		{
			public bool Removed;
			public abstract Delegate Key { get; }
			public abstract void Invoke(Message inMessage);
		}

		private sealed class ActionHandler : Handler
		{
			private readonly Action m_Fn;
			public ActionHandler(Action inFn) { m_Fn = inFn; }
			public override Delegate Key { get { return m_Fn; } }
			public override void Invoke(Message inMessage) { m_Fn(); }
		}

		private sealed class MessageHandler : Handler
		{
			private readonly Action<Message> m_Fn;
			public MessageHandler(Action<Message> inFn) { m_Fn = inFn; }
			public override Delegate Key { get { return m_Fn; } }
			public override void Invoke(Message inMessage) { m_Fn(inMessage); }
		}

		private sealed class TypedHandler<T> : Handler
		{
			private readonly MsgTypedHandler<T> m_Fn;
			public TypedHandler(MsgTypedHandler<T> inFn) { m_Fn = inFn; }
			public override Delegate Key { get { return m_Fn; } }
			public override void Invoke(Message inMessage)
			{
				m_Fn(inMessage.Args is T ? (T)inMessage.Args : default(T));
			}
		}

		private sealed class MessageWait : IEnumerator
		{
			private Messenger m_Messenger;
			private readonly MsgType m_Type;
			private bool m_Received;
			private int m_ReceivedFrame;

			public MessageWait(Messenger inMessenger, MsgType inType)
			{
				m_Messenger = inMessenger;
				m_Type = inType;
				inMessenger.Register(inType, OnMessage);
			}

			private void OnMessage()
			{
				m_Received = true;
				m_ReceivedFrame = UnityEngine.Time.frameCount;
				if (m_Messenger)
					m_Messenger.Deregister(m_Type, OnMessage);
				m_Messenger = null;
			}

			public object Current { get { return null; } }

			public bool MoveNext()
			{
				if (m_Received)
					return UnityEngine.Time.frameCount <= m_ReceivedFrame;
				if (!m_Messenger || m_Messenger.m_Cleared)
					return false;
				return true;
			}

			public void Reset() { }
		}

		#endregion // Types
	}

	/// <summary>Hidden object that delivers queued messages at the end of each frame.</summary>
	internal sealed class MessengerDispatcher : MonoBehaviour
	{
		private List<Messenger.Pending> m_Queue = new List<Messenger.Pending>();
		private List<Messenger.Pending> m_Delivering = new List<Messenger.Pending>();
		private readonly WaitForEndOfFrame m_EndOfFrame = new WaitForEndOfFrame();

		public void Enqueue(Messenger.Pending inPending)
		{
			m_Queue.Add(inPending);
		}

		private void OnEnable()
		{
			StartCoroutine(DeliverLoop());
		}

		private IEnumerator DeliverLoop()
		{
			while (true)
			{
				yield return m_EndOfFrame;
				Flush();
			}
		}

		private void Flush()
		{
			if (m_Queue.Count == 0)
				return;

			// Messages posted while delivering wait for the next frame.
			List<Messenger.Pending> swap = m_Delivering;
			m_Delivering = m_Queue;
			m_Queue = swap;

			for (int i = 0; i < m_Delivering.Count; ++i)
			{
				try
				{
					Messenger.Deliver(m_Delivering[i]);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			m_Delivering.Clear();
		}
	}
}
