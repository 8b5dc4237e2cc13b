// Stand-in of Unity's coroutines and yield instructions, run by the stand-in frame loop, for running Lorbetor off the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float m_End;
		public WaitForSecondsRealtime(float time) { m_End = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_End; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		internal float m_Progress;

		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1 : m_Progress; } }
		/// <summary>
		/// Only stored in this stub, and nothing here reads it; in Unity, setting it to false keeps
		/// the operation at a progress of 0.9 and isDone false until it is set back to true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// Only stored in this stub; Unity uses it to order pending asynchronous operations.
		/// </summary>
		public int priority { get; set; }
		/// <summary>
		/// A handler added after Finish has run is never called in this stub, unlike Unity, which
		/// calls it right away.
		/// </summary>
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			m_Done = true;
			m_Progress = 1;
			completed?.Invoke(this);
		}
	}

	/// <summary>A coroutine run by the stand-in frame loop: the stack of nested enumerators and what the top one waits on.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Time, EndOfFrame, FixedUpdate, Condition }

		internal readonly MonoBehaviour m_Host;
		internal readonly IEnumerator m_Root;
		internal string m_InvokeName;
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal Wait m_Wait;
		private float m_WaitUntil;
		private Func<bool> m_Condition;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour host, IEnumerator root)
		{
			m_Host = host;
			m_Root = root;
			m_Stack.Push(root);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Host.m_Coroutines.Remove(this);
		}

		internal bool Ready(Wait phase)
		{
			if (m_Done)
				return false;
			switch (m_Wait)
			{
				case Wait.Frame: return phase == Wait.Frame;
				case Wait.Time: return phase == Wait.Frame && Time.time >= m_WaitUntil;
				case Wait.Condition: return phase == Wait.Frame && !m_Condition();
				default: return phase == m_Wait;
			}
		}

		/// <summary>Runs the coroutine until its next wait.</summary>
		internal void Advance()
		{
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current == null)
				{
					m_Wait = Wait.Frame;
					return;
				}
				if (current is WaitForSeconds wfs)
				{
					m_Wait = Wait.Time;
					m_WaitUntil = Time.time + wfs.m_Seconds;
					return;
				}
				if (current is WaitForEndOfFrame)
				{
					m_Wait = Wait.EndOfFrame;
					return;
				}
				if (current is WaitForFixedUpdate)
				{
					m_Wait = Wait.FixedUpdate;
					return;
				}
				if (current is Coroutine other)
				{
					m_Wait = Wait.Condition;
					m_Condition = () => !other.m_Done;
					if (!other.m_Done)
						return;
					continue;
				}
				if (current is AsyncOperation op)
				{
					m_Wait = Wait.Condition;
					m_Condition = () => !op.isDone;
					if (!op.isDone)
						return;
					continue;
				}
				if (current is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				m_Wait = Wait.Frame;
				return;
			}
		}
	}
}
