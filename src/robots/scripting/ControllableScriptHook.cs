/*
 * Gives robot scripts a view of one controllable part and a way to change it. The part writes
 * readout values into readoutData and pushes values into per-key streams, while script threads
 * read those, open stream queues, set or get properties and send signals. Property writes from
 * scripts are checked against metadata on the calling thread and then applied through
 * ScriptingRuntime.RunOnMainThread. A reference count, changed through IRefCounted, tracks how
 * many scripts use the part; when it reaches zero every readout, stream and signal is cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BeauUtil;
using Lorbetor;

namespace robocode
{
	/// <summary>
	/// A controllable part as robot scripts see it: its readouts (set by the part each step, read by scripts),
	/// readout streams, its editable properties, and the signals scripts send it.
	/// Scripts reach it from their own threads.
	/// </summary>
	public class ControllableScriptHook : IRefCounted
	{
		private readonly ControllableBase m_Controllable;
		private readonly PropertiesSource m_Properties;
		/// <summary>
		/// Filled once by the constructor and only read afterwards, keyed by PropertyMetadata.key.
		/// </summary>
		private readonly Dictionary<string, PropertyMetadata> m_Metadata = new Dictionary<string, PropertyMetadata>();
		private readonly ConcurrentDictionary<string, object> m_Readouts = new ConcurrentDictionary<string, object>();
		/// <summary>
		/// Per readout key, one queue for each listener that registered; a value enqueued for a key
		/// is copied into every queue of that key.
		/// </summary>
		private readonly ConcurrentDictionary<string, ConcurrentBag<ConcurrentQueue<object>>> m_Streams = new ConcurrentDictionary<string, ConcurrentBag<ConcurrentQueue<object>>>();
		private readonly SignalEmulator m_SignalEmulator = new SignalEmulator();
		private int m_ReferenceCount;

		public ControllableScriptHook(ControllableBase inControllable, PropertiesSource inProperties, IEnumerable<PropertyMetadata> inMetadata, ControllableBase.Class inType, IScriptHost inHost)
		{
			m_Controllable = inControllable;
			m_Properties = inProperties;
			controllableType = inType;
			host = inHost;

			// Null entries and entries with an empty key are skipped; for a duplicate key the
			// later entry replaces the earlier one.
			if (inMetadata != null)
			{
				foreach (PropertyMetadata meta in inMetadata)
				{
					if (meta != null && !string.IsNullOrEmpty(meta.key))
						m_Metadata[meta.key] = meta;
				}
			}
		}

		#region Properties

		public ControllableBase controllable { get { return m_Controllable; } }
		public ControllableBase.Class controllableType { get; private set; }
		public IScriptHost host { get; private set; }

		/// <summary>
		/// If a running script uses this part: the part then writes its readouts.
		/// </summary>
		public bool isReferenced { get { return m_ReferenceCount > 0; } }

		/// <summary>
		/// Latest value of each readout, by key.
		/// </summary>
		public ConcurrentDictionary<string, object> readoutData { get { return m_Readouts; } }

		/// <summary>
		/// Signals sent to the part by scripts.
		/// </summary>
		public SignalEmulator signalEmulator { get { return m_SignalEmulator; } }

		int IRefCounted.ReferenceCount
		{
			get { return m_ReferenceCount; }
			set
			{
				// Negative counts are held at zero, and reaching zero clears all script-facing
				// state. A count of 1 decremented to 0 clears; a further decrement from 0 gives
				// -1, which is held at 0 and clears again.
				m_ReferenceCount = Math.Max(0, value);
				if (m_ReferenceCount == 0)
					Clear();
			}
		}

		#endregion // Properties

		#region Streams

		/// <summary>
		/// Opens a stream of a readout's values: every value enqueued from now on is added to the given queue.
		/// </summary>
		public bool RegisterStreamListener(string inKey, out ConcurrentQueue<object> outQueue)
		{
			if (string.IsNullOrEmpty(inKey))
			{
				outQueue = null;
				return false;
			}

			outQueue = new ConcurrentQueue<object>();
			// Each call makes a fresh queue, so two listeners on the same key each receive every
			// value; queues are dropped only by Clear.
			m_Streams.GetOrAdd(inKey, (k) => new ConcurrentBag<ConcurrentQueue<object>>()).Add(outQueue);
			return true;
		}

		/// <summary>
		/// Adds a value to a readout's streams.
		/// </summary>
		public void EnqueueReadoutStream(string inKey, object inValue)
		{
			// A key with no listeners drops the value, and readoutData is not touched here.
			if (m_Streams.TryGetValue(inKey, out var queues))
			{
				foreach (var queue in queues)
					queue.Enqueue(inValue);
			}
		}

		/// <summary>
		/// Adds a value to a readout's streams, from any thread.
		/// </summary>
		public void EnqueueReadoutStreamThreadSafe(string inKey, object inValue)
		{
			EnqueueReadoutStream(inKey, inValue);
		}

		#endregion // Streams

		#region Properties from scripts

		/// <summary>
		/// Sets one of the part's properties from a script. The value is checked (and clamped) by the property's metadata
		/// and applied on the main thread.
		/// </summary>
		public void SetPropertyFromScript<T>(string inKey, T inValue, out bool outSuccess, out bool outClamped)
		{
			outSuccess = false;
			outClamped = false;

			// With no properties source, or no property of that key and type, both flags stay
			// false.
			Property<T> property = m_Properties != null ? m_Properties.Get<T>(inKey) : null;
			if (property == null)
				return;

			object value = inValue;
			if (m_Metadata.TryGetValue(inKey, out PropertyMetadata meta))
			{
				// outClamped reports the metadata's changed flag, and the processed value replaces
				// the input from here on.
				value = meta.ProcessObjectThreadSafe(value, out bool changed);
				outClamped = changed;
			}

			// If processing produced a value of another type, the call fails, even though
			// outClamped may already be true.
			if (!(value is T))
				return;

			T finalValue = (T) value;
			// Success is reported before the write happens: off the main thread the assignment is
			// only queued and runs at the next pump. Example: a float of 12 that the metadata
			// changes to 10 gives outClamped true and outSuccess true, and property.Value becomes
			// 10 later.
			outSuccess = true;
			ScriptingRuntime.RunOnMainThread(() => property.Value = finalValue);
		}

		/// <summary>
		/// Reads one of the part's properties for a script.
		/// </summary>
		public bool GetPropertyFromScript(string inKey, out object outValue)
		{
			// Unlike SetPropertyFromScript, this reads the property on the calling thread and
			// applies no metadata.
			IProperty property = m_Properties != null && m_Properties.data != null ? m_Properties.data.GetProperty(inKey) : null;
			if (property == null)
			{
				outValue = null;
				return false;
			}

			outValue = property.ObjectValue;
			return true;
		}

		#endregion // Properties from scripts

		/// <summary>
		/// Registered stream queues are dropped here, so a listener still holding one receives
		/// nothing more once the count has reached zero.
		/// </summary>
		private void Clear()
		{
			m_Readouts.Clear();
			m_Streams.Clear();
			m_SignalEmulator.Clear();
		}
	}
}
