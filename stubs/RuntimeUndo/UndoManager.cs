// Replacement of the maker's RuntimeUndo library, written from how Lorbetor calls it: grouped undo and redo of recorded actions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace RuntimeUndo
{
	public enum UndoState
	{
		/// <summary>Recording new edits.</summary>
		Active,
		/// <summary>Running an undo; what is committed now becomes a redo.</summary>
		Undoing,
		/// <summary>Running a redo; what is committed now becomes an undo again.</summary>
		Redoing,
	}

	/// <summary>
	/// Keeps edits as groups of named actions that reverse them. An action may return a routine to wait on.
	/// </summary>
	public sealed class UndoManager
	{
		private sealed class Entry
		{
			public string Name;
			public Func<IEnumerator> Action;
		}

		private sealed class Group
		{
			public readonly List<Entry> Entries = new List<Entry>();
		}

		private readonly List<Group> m_UndoStack = new List<Group>();
		private readonly List<Group> m_RedoStack = new List<Group>();
		private Group m_Open;
		private int m_Depth;
		private int m_Capacity = 64;
		private UndoState m_State = UndoState.Active;

		public event Action<UndoState> OnStateChanged;

		/// <summary>Raised whenever the undo stack changes, with whether anything can be undone.</summary>
		public event Action<bool> OnCanUndoChanged;

		/// <summary>Raised whenever the redo stack changes, with whether anything can be redone.</summary>
		public event Action<bool> OnCanRedoChanged;

		public UndoState State { get { return m_State; } }

		/// <summary>Whether a group is open.</summary>
		public bool IsWorking { get { return m_Depth > 0; } }

		public bool CanUndo { get { return m_UndoStack.Count > 0; } }
		public bool CanRedo { get { return m_RedoStack.Count > 0; } }

		/// <summary>Most groups of undo kept; the oldest are dropped beyond it.</summary>
		public int Capacity
		{
			get { return m_Capacity; }
			set
			{
				m_Capacity = Math.Max(1, value);
				if (Trim(m_UndoStack))
					RaiseCanUndo();
				if (Trim(m_RedoStack))
					RaiseCanRedo();
			}
		}

		#region Recording

		public void BeginGroup()
		{
			if (m_Depth++ == 0)
				m_Open = new Group();
		}

		public void RegisterUndo(string inName, Action inAction)
		{
			RegisterUndo(inName, () => { inAction(); return null; });
		}

		public void RegisterUndo(string inName, Func<IEnumerator> inAction)
		{
			bool standalone = m_Depth == 0;
			if (standalone)
				BeginGroup();
			m_Open.Entries.Add(new Entry() { Name = inName, Action = inAction });
			if (standalone)
				CommitGroup();
		}

		/// <summary>
		/// Closes the open group; the outermost close records it, unless it is empty.
		/// </summary>
		public void CommitGroup()
		{
			if (m_Depth == 0)
				return;
			if (--m_Depth > 0)
				return;

			Group group = m_Open;
			m_Open = null;
			if (group.Entries.Count == 0)
				return;

			if (m_State == UndoState.Undoing)
			{
				Push(m_RedoStack, group);
				RaiseCanRedo();
			}
			else
			{
				Push(m_UndoStack, group);
				if (m_State == UndoState.Active && m_RedoStack.Count > 0)
				{
					m_RedoStack.Clear();
					RaiseCanRedo();
				}
				RaiseCanUndo();
			}
		}

		public void Clear()
		{
			m_UndoStack.Clear();
			m_RedoStack.Clear();
			RaiseCanUndo();
			RaiseCanRedo();
		}

		#endregion // Recording

		#region Undo and Redo

		public int UndoActionCount()
		{
			return m_UndoStack.Count > 0 ? Top(m_UndoStack).Entries.Count : 0;
		}

		public int RedoActionCount()
		{
			return m_RedoStack.Count > 0 ? Top(m_RedoStack).Entries.Count : 0;
		}

		public string GetUndoName()
		{
			return m_UndoStack.Count > 0 ? Top(m_UndoStack).Entries[0].Name : null;
		}

		public string GetRedoName()
		{
			return m_RedoStack.Count > 0 ? Top(m_RedoStack).Entries[0].Name : null;
		}

		/// <summary>
		/// Runs the last group's actions, newest first, waiting on the routines they return.
		/// </summary>
		public IEnumerator UndoAsync()
		{
			return Run(m_UndoStack, UndoState.Undoing);
		}

		public IEnumerator RedoAsync()
		{
			return Run(m_RedoStack, UndoState.Redoing);
		}

		private IEnumerator Run(List<Group> inStack, UndoState inState)
		{
			if (m_State != UndoState.Active || inStack.Count == 0)
				yield break;

			Group group = Top(inStack);
			inStack.RemoveAt(inStack.Count - 1);
			if (inStack == m_UndoStack)
				RaiseCanUndo();
			else
				RaiseCanRedo();

			SetState(inState);
			try
			{
				for (int i = group.Entries.Count - 1; i >= 0; i--)
				{
					IEnumerator wait = group.Entries[i].Action();
					if (wait != null)
						yield return wait;
				}
			}
			finally
			{
				SetState(UndoState.Active);
			}
		}

		#endregion // Undo and Redo

		private void Push(List<Group> inStack, Group inGroup)
		{
			inStack.Add(inGroup);
			Trim(inStack);
		}

		private bool Trim(List<Group> inStack)
		{
			if (inStack.Count <= m_Capacity)
				return false;
			inStack.RemoveRange(0, inStack.Count - m_Capacity);
			return true;
		}

		static private Group Top(List<Group> inStack)
		{
			return inStack[inStack.Count - 1];
		}

		private void SetState(UndoState inState)
		{
			if (m_State == inState)
				return;
			m_State = inState;
			if (OnStateChanged != null)
				OnStateChanged(inState);
		}

		private void RaiseCanUndo()
		{
			if (OnCanUndoChanged != null)
				OnCanUndoChanged(CanUndo);
		}

		private void RaiseCanRedo()
		{
			if (OnCanRedoChanged != null)
				OnCanRedoChanged(CanRedo);
		}
	}
}
