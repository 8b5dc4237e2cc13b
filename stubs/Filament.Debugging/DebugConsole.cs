// Replacement of Filament.Debugging's DebugConsole and ConsoleComponent, written from how Lorbetor calls them.
using System.Collections.Generic;
using UnityEngine;

namespace Filament.Debugging
{
	/// <summary>
	/// The debug console: it starts the console components below it; its key shows its panel and opens the components
	/// that start open, and hides it again; it updates those that are open.
	/// </summary>
	public class DebugConsole : MonoBehaviour
	{
		[SerializeField] private KeyCode m_ToggleKey = KeyCode.F12;
		[SerializeField] private GameObject m_Panel = null;

		private readonly List<ConsoleComponent> m_Components = new List<ConsoleComponent>();

		private void Awake()
		{
			GetComponentsInChildren(true, m_Components);
			foreach (ConsoleComponent component in m_Components)
				component.Initialize(this);
		}

		private void SetOpen(bool inbOpen)
		{
			if (inbOpen)
				m_Panel.SetActive(true);
			foreach (ConsoleComponent component in m_Components)
			{
				if (!inbOpen || component.StartOpen())
					component.SetOpen(inbOpen);
			}
			if (!inbOpen)
				m_Panel.SetActive(false);
		}

		private void Update()
		{
			if (Input.GetKeyDown(m_ToggleKey))
				SetOpen(!m_Panel.activeSelf);
			for (int i = 0; i < m_Components.Count; i++)
			{
				ConsoleComponent component = m_Components[i];
				if (component && component.IsOpen)
					component.OnUpdate();
			}
		}
	}

	/// <summary>
	/// One part of the debug console (an input field, a log view ...).
	/// </summary>
	public abstract class ConsoleComponent : MonoBehaviour
	{
		private DebugConsole m_Console;
		private bool m_Open;

		public bool IsOpen { get { return m_Open; } }

		public virtual void Initialize(DebugConsole inConsole)
		{
			m_Console = inConsole;
		}

		/// <summary>
		/// Whether the component opens as soon as the console starts.
		/// </summary>
		public virtual bool StartOpen()
		{
			return false;
		}

		public virtual void OnUpdate() { }

		protected virtual void OnOpen() { }

		protected virtual void OnClose() { }

		internal void SetOpen(bool inbOpen)
		{
			if (m_Open == inbOpen)
				return;
			m_Open = inbOpen;
			if (inbOpen)
				OnOpen();
			else
				OnClose();
		}
	}
}
