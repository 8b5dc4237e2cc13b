/*
 * Reads serialized data files on demand and keeps the result for each asked path. Get answers at
 * once from a loaded entry; for a new path it queues an entry and starts ReadRoutine if none is
 * running, and askers of a queued path wait on its entry. ReadRoutine takes up to the request
 * limit of entries per round, waits a frame, then reads at most the read limit per frame, and
 * stops once the queue is empty. Read runs the optional process step, then calls every waiting
 * asker; a failed read drops them and keeps the path failed until Remove or Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BeauData;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Data files read in the background and kept by path: each file is read once, every asker is called back with it.
    /// At most a given number of files are waited on at once, and a given number are read each frame.
    /// </summary>
    public class AsyncDataCache<T> where T : class, ISerializedObject, new()
    {
        public delegate void DataDelegate(T inData);

        private enum State
        {
            Queued,
            Loaded,
            Failed
        }

        /// <summary>
        /// One entry per asked path; callbacks holds the askers until the read ends.
        /// </summary>
        private class Entry
        {
            public string path;
            public State state;
            public T data;
            public List<DataDelegate> callbacks = new List<DataDelegate>(1);
        }

        private readonly MonoBehaviour m_Host;
        private readonly int m_RequestMax;
        private readonly int m_DeserializeMax;
        private readonly Serializer.Format m_Format;
        private readonly Action<T> m_Process;
        private readonly Func<string, string> m_PathMap;

        /// <summary>
        /// Maps each asked path to its entry, while m_Queue keeps unread entries in the order
        /// asked; an entry removed from the map may still sit in the queue.
        /// </summary>
        private readonly Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();
        private readonly Queue<Entry> m_Queue = new Queue<Entry>();
        private Routine m_Routine;

        /// <param name="inHost">Runs the reading routine.</param>
        /// <param name="inRequestMax">Most files waited on at once.</param>
        /// <param name="inDeserializeMax">Most files read in one frame.</param>
        /// <param name="inFormat">Format of the files.</param>
        /// <param name="inProcess">Called on each data once read, before the askers.</param>
        /// <param name="inPathMap">Gives the file to read for an asked path.</param>
        public AsyncDataCache(MonoBehaviour inHost, int inRequestMax, int inDeserializeMax, Serializer.Format inFormat, Action<T> inProcess = null, Func<string, string> inPathMap = null)
        {
            m_Host = inHost;
            // Limits below 1 become 1, so each round takes and reads at least one file; for
            // example, a request limit of 0 gives 1.
            m_RequestMax = Math.Max(1, inRequestMax);
            m_DeserializeMax = Math.Max(1, inDeserializeMax);
            m_Format = inFormat;
            m_Process = inProcess;
            m_PathMap = inPathMap;
        }

        /// <summary>
        /// Calls back with the data of the path, now if it is read, or once it is.
        /// Returns false if there is no such file (no call back).
        /// </summary>
        public bool Get(string inPath, DataDelegate onReturn)
        {
            if (string.IsNullOrEmpty(inPath))
                return false;

            Entry entry;
            if (m_Entries.TryGetValue(inPath, out entry))
            {
                // A known path is never queued twice: a loaded entry answers now, a failed one
                // refuses, and a queued one adds the asker to its waiting list.
                switch (entry.state)
                {
                    case State.Loaded:
                        onReturn?.Invoke(entry.data);
                        return true;
                    case State.Failed:
                        return false;
                    default:
                        if (onReturn != null)
                            entry.callbacks.Add(onReturn);
                        return true;
                }
            }

            // Existence is checked on the mapped file, but the entry is stored under the asked
            // path.
            string filePath = MapPath(inPath);
            if (!File.Exists(filePath))
                return false;

            entry = new Entry() { path = inPath, state = State.Queued };
            // A null onReturn still queues the read, so Get can load a file before anyone needs
            // it.
            if (onReturn != null)
                entry.callbacks.Add(onReturn);
            m_Entries.Add(inPath, entry);
            m_Queue.Enqueue(entry);
            EnsureRoutine();
            return true;
        }

        /// <summary>
        /// Forgets the data of the path: the next ask reads it again.
        /// </summary>
        public void Remove(string inPath)
        {
            // The queue is left alone: an entry removed while queued is later skipped by Read, and
            // its askers are never called.
            if (!string.IsNullOrEmpty(inPath))
                m_Entries.Remove(inPath);
        }

        /// <summary>
        /// Forgets every data and every waiting asker.
        /// </summary>
        public void Clear()
        {
            // Stopping the routine drops every queued entry with its askers uncalled; the next Get
            // that queues a path starts a new routine.
            m_Routine.Stop();
            m_Entries.Clear();
            m_Queue.Clear();
        }

        private string MapPath(string inPath)
        {
            return m_PathMap != null ? m_PathMap(inPath) : inPath;
        }

        private void EnsureRoutine()
        {
            // At most one routine runs at a time; it ends when the queue empties, and the next Get
            // that queues a path starts it again.
            if (m_Routine.Exists())
                return;
            m_Routine = m_Host ? Routine.Start(m_Host, ReadRoutine()) : Routine.Start(ReadRoutine());
        }

        private IEnumerator ReadRoutine()
        {
            List<Entry> batch = new List<Entry>(m_RequestMax);
            // Entries queued while the routine is waiting are picked up in later rounds, because
            // the queue is checked again each round.
            while (m_Queue.Count > 0)
            {
                // requests: the files waited on this round
                batch.Clear();
                // With 4 requests, 2 reads per frame and 5 entries queued: round one takes 4,
                // waits a frame, reads 2, waits, and reads 2; round two takes the last one, waits,
                // and reads it.
                while (batch.Count < m_RequestMax && m_Queue.Count > 0)
                    batch.Add(m_Queue.Dequeue());

                yield return null;

                int read = 0;
                for (int i = 0; i < batch.Count; ++i)
                {
                    if (read >= m_DeserializeMax)
                    {
                        yield return null;
                        read = 0;
                    }

                    Read(batch[i]);
                    ++read;
                }
            }
        }

        private void Read(Entry inEntry)
        {
            // forgotten while waiting
            Entry current;
            // The reference check skips an entry that was removed, and also an old entry whose
            // path was asked again after Remove, so the old read cannot fill the newer entry.
            if (!m_Entries.TryGetValue(inEntry.path, out current) || current != inEntry)
                return;

            T data = null;
            bool success;
            try
            {
                // The file is read under its mapped path, and a read that reports success but
                // leaves data null counts as a failure.
                success = Serializer.ReadFile(ref data, MapPath(inEntry.path), m_Format, null) && data != null;
            }
            catch (Exception e)
            {
                Debug.LogError("[AsyncDataCache] Unable to read " + inEntry.path + ": " + e.Message);
                success = false;
            }

            // A failed entry stays in m_Entries, so later Gets of its path return false without
            // reading again until the path is removed.
            if (!success)
            {
                inEntry.state = State.Failed;
                inEntry.callbacks.Clear();
                return;
            }

            // The process step runs before the data is stored or handed out, so every asker gets
            // the processed object.
            m_Process?.Invoke(data);
            inEntry.data = data;
            inEntry.state = State.Loaded;

            // The askers are copied and the entry's list emptied before any is called; every asker
            // receives the same data object.
            List<DataDelegate> callbacks = new List<DataDelegate>(inEntry.callbacks);
            inEntry.callbacks.Clear();
            for (int i = 0; i < callbacks.Count; ++i)
                callbacks[i](data);
        }
    }
}
