/*
 * Each frame, Update collects the listeners of the current context whose hot key went down or up,
 * orders them by priority and calls them. Contexts form a stack in m_Contexts, with an implicit
 * null context underneath. A context marked inactive silences its own listeners without letting
 * lower contexts take over. Whether a hot key fired is decided by the bindings from GameSettings,
 * polled through HotKey, after the set of disabled codes is checked. The remaining members turn
 * bindings into display names and report which hot keys in a key bindings category share a key.
 */
using System;
using System.Collections.Generic;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// Turns key presses into hot key events.
	/// Menus and tools push a context while they are open: only the listeners of the current context
	/// (the last one pushed, or the null context when none is) are called, and only while it is active.
	/// The keys bound to each hot key code come from GameSettings.hotKeyBindings.
	/// Its listeners run before the other scripts' updates and the routines, which see the frame's keys after them.
	/// </summary>
	[ResourcePrefab("Singletons/HotKeyManager"), DefaultExecutionOrder(-100)]
	public class HotKeyManager : Singleton<HotKeyManager>
	{
		/// <summary>
		/// A listener is identified by its code, event type, action and context; priority only
		/// affects the order of calls.
		/// </summary>
		private struct Listener
		{
			public HotKeyCode code;
			public HotKeyEvent eventType;
			public Action action;
			public IHotKeyContext context;
			public int priority;
		}

		#region Inspector

		/// <summary>
		/// May be left unset; names then supplies a new instance.
		/// </summary>
		[SerializeField] private KeyCodeNames m_KeyCodeNames = null;

		#endregion // Inspector

		/// <summary>
		/// Used as a stack: the last element is the current context, and a context appears at most
		/// once.
		/// </summary>
		private readonly List<IHotKeyContext> m_Contexts = new List<IHotKeyContext>();
		private readonly HashSet<IHotKeyContext> m_InactiveContexts = new HashSet<IHotKeyContext>();
		/// <summary>
		/// Active state of the null context, kept apart from m_InactiveContexts.
		/// </summary>
		private bool m_NullContextInactive;
		private readonly HashSet<HotKeyCode> m_DisabledKeys = new HashSet<HotKeyCode>();

		private readonly List<Listener> m_Listeners = new List<Listener>();
		/// <summary>
		/// Reused every frame so that collecting the fired listeners doesn't allocate a new list.
		/// </summary>
		private readonly List<Listener> m_ToCall = new List<Listener>();

		/// <summary>
		/// Names of the keys, for labels.
		/// </summary>
		static public KeyCodeNames keyCodeNames
		{
			get { return I.names; }
		}

		private KeyCodeNames names
		{
			get
			{
				// Unity's bool conversion is also false for a destroyed asset. The instance made
				// here has an empty name table, so keys are named from KeyCode's enum names with
				// the default modifier labels.
				if (!m_KeyCodeNames)
					m_KeyCodeNames = ScriptableObject.CreateInstance<KeyCodeNames>();
				return m_KeyCodeNames;
			}
		}

		#region Unity Events

		/// <summary>
		/// Made as the game starts: the menus shown before any level listen for their hot keys only while it exists.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static private void CreateOnStart()
		{
			_ = I;
		}

		private void Update()
		{
			if (m_Listeners.Count == 0)
				return;

			IHotKeyContext current = currentContext;
			// An inactive current context blocks every listener, including those of the contexts
			// beneath it.
			if (!IsActive(current))
				return;

			m_ToCall.Clear();
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				Listener listener = m_Listeners[i];
				// Listeners added with a null context match only while no context is pushed.
				if (!ReferenceEquals(listener.context, current))
					continue;
				// Any event type other than Down is treated as a release.
				bool fired = listener.eventType == HotKeyEvent.Down ? GetDown(listener.code) : GetUp(listener.code);
				if (fired)
					m_ToCall.Add(listener);
			}

			if (m_ToCall.Count == 0)
				return;

			// highest priority first, in the order added otherwise
			for (int i = 1; i < m_ToCall.Count; ++i)
			{
				Listener listener = m_ToCall[i];
				int j = i - 1;
				while (j >= 0 && m_ToCall[j].priority < listener.priority)
				{
					m_ToCall[j + 1] = m_ToCall[j];
					--j;
				}
				m_ToCall[j + 1] = listener;
			}

			// The snapshot lets m_ToCall be emptied before any action runs.
			Listener[] toCall = m_ToCall.ToArray();
			m_ToCall.Clear();
			for (int i = 0; i < toCall.Length; ++i)
			{
				// a listener may have removed another
				if (IndexOf(toCall[i].code, toCall[i].eventType, toCall[i].action, toCall[i].context) >= 0)
					toCall[i].action();
			}
		}

		#endregion // Unity Events

		#region Contexts

		/// <summary>
		/// The context that receives hot keys: the last one pushed, or null.
		/// </summary>
		public IHotKeyContext currentContext
		{
			get { return m_Contexts.Count > 0 ? m_Contexts[m_Contexts.Count - 1] : null; }
		}

		/// <summary>
		/// Makes the context current, until it is removed or another one is pushed.
		/// </summary>
		public void PushContext(IHotKeyContext inContext)
		{
			if (inContext == null)
				return;
			// Pushing a context already on the stack moves it to the top instead of adding it
			// twice: pushing A onto [A, B] gives [B, A].
			m_Contexts.Remove(inContext);
			m_Contexts.Add(inContext);
		}

		/// <summary>
		/// Removes the context; the one pushed before it becomes current again.
		/// </summary>
		public void RemoveContext(IHotKeyContext inContext)
		{
			if (inContext == null)
				return;
			// Dropping its inactive flag means a context pushed again later starts active.
			// Removing a context below the top leaves the current context unchanged.
			m_Contexts.Remove(inContext);
			m_InactiveContexts.Remove(inContext);
		}

		/// <summary>
		/// Turns off (or back on) the hot keys of a context (null: the context used when none is pushed).
		/// </summary>
		public void SetContextActive(IHotKeyContext inContext, bool inbActive)
		{
			if (inContext == null)
				m_NullContextInactive = !inbActive;
			else if (inbActive)
				m_InactiveContexts.Remove(inContext);
			else
				m_InactiveContexts.Add(inContext);
		}

		/// <summary>
		/// If the context is the current one and its hot keys are on.
		/// </summary>
		public bool IsContextCurrentAndActive(IHotKeyContext inContext = null)
		{
			// With the default argument, this asks whether no context is pushed and the null
			// context is active.
			return ReferenceEquals(currentContext, inContext) && IsActive(inContext);
		}

		private bool IsActive(IHotKeyContext inContext)
		{
			return inContext == null ? !m_NullContextInactive : !m_InactiveContexts.Contains(inContext);
		}

		#endregion // Contexts

		#region Listeners

		/// <summary>
		/// Calls the action when the hot key goes down (or up) while the context is current and active.
		/// Listeners with a higher priority are called first.
		/// </summary>
		public void AddListener(HotKeyCode inCode, HotKeyEvent inEvent, Action inAction, IHotKeyContext inContext = null, int inPriority = 0)
		{
			// Duplicates are allowed; each added copy is called and needs its own RemoveListener.
			if (inAction == null)
				return;
			m_Listeners.Add(new Listener() { code = inCode, eventType = inEvent, action = inAction, context = inContext, priority = inPriority });
		}

		/// <summary>
		/// Removes a listener added with the same hot key, event, action and context.
		/// </summary>
		public void RemoveListener(HotKeyCode inCode, HotKeyEvent inEvent, Action inAction, IHotKeyContext inContext = null)
		{
			// Only the first match is removed.
			int index = IndexOf(inCode, inEvent, inAction, inContext);
			if (index >= 0)
				m_Listeners.RemoveAt(index);
		}

		private int IndexOf(HotKeyCode inCode, HotKeyEvent inEvent, Action inAction, IHotKeyContext inContext)
		{
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				Listener listener = m_Listeners[i];
				// Delegates compare by target and method, so removal needs the delegate that was
				// added, or one made from the same method on the same object. A capturing lambda
				// created again does not match.
				if (listener.code == inCode && listener.eventType == inEvent && ReferenceEquals(listener.context, inContext) && listener.action == inAction)
					return i;
			}
			return -1;
		}

		#endregion // Listeners

		#region Keys

		/// <summary>
		/// The keys bound to the hot key code, or null if it has none.
		/// </summary>
		public HotKeyProperty GetProperty(HotKeyCode inCode)
		{
			return GameSettings.hotKeyBindings.Get(inCode);
		}

		/// <summary>
		/// If the hot key is held.
		/// </summary>
		public bool Get(HotKeyCode inCode)
		{
			HotKeyProperty property = GetProperty(inCode);
			// The disabled check comes first, so a disabled code never reads the keyboard.
			return property != null && !IsKeyCodeDisabled(inCode) && property.Value.Get();
		}

		/// <summary>
		/// If the hot key went down this frame.
		/// </summary>
		public bool GetDown(HotKeyCode inCode)
		{
			HotKeyProperty property = GetProperty(inCode);
			return property != null && !IsKeyCodeDisabled(inCode) && property.Value.GetDown();
		}

		/// <summary>
		/// If the hot key went up this frame.
		/// </summary>
		public bool GetUp(HotKeyCode inCode)
		{
			HotKeyProperty property = GetProperty(inCode);
			return property != null && !IsKeyCodeDisabled(inCode) && property.Value.GetUp();
		}

		/// <summary>
		/// If the key is held while no context takes the keyboard (the null context is current and active).
		/// </summary>
		public bool GetRawInput(KeyCode inKey)
		{
			// Reads the raw key, ignoring bindings and disabled codes.
			return IsContextCurrentAndActive(null) && Input.GetKey(inKey);
		}

		/// <summary>
		/// If the hot key is turned off.
		/// </summary>
		public bool IsKeyCodeDisabled(HotKeyCode inCode)
		{
			return m_DisabledKeys.Contains(inCode);
		}

		/// <summary>
		/// Turns off (or back on) a hot key: it is never held and calls no listener.
		/// </summary>
		public void SetKeyCodeDisabled(HotKeyCode inCode, bool inbDisabled)
		{
			if (inbDisabled)
				m_DisabledKeys.Add(inCode);
			else
				m_DisabledKeys.Remove(inCode);
		}

		/// <summary>
		/// Turns every hot key back on.
		/// </summary>
		public void ClearDisabledKeys()
		{
			m_DisabledKeys.Clear();
		}

		#endregion // Keys

		#region Names

		/// <summary>
		/// Name of the key bound to the hot key.
		/// </summary>
		public string GetKeyName(HotKeyCode inCode)
		{
			HotKeyProperty property = GetProperty(inCode);
			return property != null ? names.GetName(property.Value) : string.Empty;
		}

		/// <summary>
		/// Name of the alternate key bound to the hot key.
		/// </summary>
		public string GetAltKeyName(HotKeyCode inCode)
		{
			HotKeyProperty property = GetProperty(inCode);
			return property != null ? names.GetAltName(property.Value) : string.Empty;
		}

		/// <summary>
		/// Name of the key behind a transmitter's input code: a hand's input is a hot key, any other is a key.
		/// </summary>
		public string GetTransmitterKeyName(TransmitterCategory inCategory, int inCode)
		{
			// For a hand, inCode is read as a HandInputCode and named through its keyboard hot
			// key; for any other category it is read as a KeyCode.
			if (TransmitterUtil.IsHandCategory(inCategory))
				return GetKeyName(GetHandTransmitterCode(inCategory, (HandInputCode) inCode));
			return names.GetName((KeyCode) inCode);
		}

		/// <summary>
		/// The hot key that stands for a hand's input when the hand is played from the keyboard.
		/// </summary>
		public HotKeyCode GetHandTransmitterCode(TransmitterCategory inCategory, HandInputCode inInput)
		{
			// Categories that aren't hands, and inputs with no mapping, give HotKeyCode.Null.
			if (!TransmitterUtil.IsHandCategory(inCategory))
				return HotKeyCode.Null;

			switch (inInput)
			{
				case HandInputCode.Up: return HotKeyCode.Player_Move_Forward;
				case HandInputCode.Down: return HotKeyCode.Player_Move_Backward;
				case HandInputCode.Left: return HotKeyCode.Player_Move_Left;
				case HandInputCode.Right: return HotKeyCode.Player_Move_Right;
				case HandInputCode.Trigger: return HotKeyCode.Hand_Trigger;
				case HandInputCode.Button1: return HotKeyCode.Hand_Button_1;
				case HandInputCode.Button2: return HotKeyCode.Hand_Button_2;
				default: return HotKeyCode.Null;
			}
		}

		/// <summary>
		/// Finds the other hot keys of the category bound to the given key and modifiers.
		/// </summary>
		public KeyConflictInfo FindConflictingHotKeyInfo(KeyCode inKey, ModifierMask inModifiers, KeyBindingsUI.Category inCategory, int inCategoryIndex)
		{
			KeyConflictInfo info = new KeyConflictInfo();
			// -1 means no conflict, because 0 would name the category's first hot key.
			info.singleConflictIndex = -1;

			// An empty key can't conflict with anything.
			if (inCategory == null || inKey == KeyCode.None)
				return info;

			for (int i = 0; i < inCategory.hotKeys.Count; ++i)
			{
				// Skips the hot key being rebound, so it is not reported as conflicting with
				// itself.
				if (i == inCategoryIndex)
					continue;

				// Compares against the current bindings, not against the defaults stored in the
				// category.
				HotKeyProperty property = GetProperty(inCategory.hotKeys[i].hotKey.code);
				if (property == null)
					continue;

				HotKey bound = property.Value;
				bool main = bound.Matches(inKey, inModifiers, false);
				bool alt = bound.Matches(inKey, inModifiers, true);
				if (!main && !alt)
					continue;

				// Only the first conflict is described. Example: if entries 2 and 5 both use the
				// key, numberOfConflicts is 2 and singleConflictIndex is 2. isAlt is true only
				// when entry 2 matched on its alternate key and not on its main key.
				if (info.numberOfConflicts == 0)
				{
					info.singleConflictIndex = i;
					info.isAlt = !main;
				}
				++info.numberOfConflicts;
			}

			return info;
		}

		#endregion // Names
	}
}
