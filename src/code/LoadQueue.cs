/*
 * A generic queue of file reads that fills caller-given objects through BeauData's Serializer on a
 * BeauRoutine, spread over several frames. Enqueue adds a request and starts the routine if none
 * is running. The routine takes up to m_RequestMax requests as a batch, waits a frame, then reads
 * them, yielding again after every m_DeserializeMax reads, and loops until the queue is empty.
 * Requests enqueued while it runs, even from a callback, join a later batch of the same run.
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
    /// Data files read one after the other in the background, each into the object given with it.
    /// At most a given number of files are waited on at once, and a given number are read each frame.
    /// </summary>
    public class LoadQueue<T> where T : class, ISerializedObject
    {
        private struct Request
        {
            public string path;
            public T target;
            public Action<string, T> callback;
        }

        private readonly MonoBehaviour m_Host;
        private readonly int m_RequestMax;
        private readonly int m_DeserializeMax;
        private readonly Serializer.Format m_Format;

        private readonly Queue<Request> m_Queue = new Queue<Request>();
        private Routine m_Routine;

        /// <param name="inHost">Runs the reading routine; none runs it on its own.</param>
        /// <param name="inRequestMax">Most files waited on at once.</param>
        /// <param name="inDeserializeMax">Most files read in one frame.</param>
        /// <param name="inFormat">Format of the files.</param>
        public LoadQueue(MonoBehaviour inHost, int inRequestMax, int inDeserializeMax, Serializer.Format inFormat)
        {
            m_Host = inHost;
            // Both limits are at least 1, so every batch takes a request and the loop always ends.
            m_RequestMax = Math.Max(1, inRequestMax);
            m_DeserializeMax = Math.Max(1, inDeserializeMax);
            m_Format = inFormat;
        }

        /// <summary>
        /// Number of files waiting.
        /// </summary>
        public int Count { get { return m_Queue.Count; } }

        /// <summary>
        /// Reads the file into the target, then calls back with the path and the target. Files that cannot be read call back nothing.
        /// </summary>
        public void Enqueue(string inPath, T inTarget, Action<string, T> inCallback)
        {
            m_Queue.Enqueue(new Request() { path = inPath, target = inTarget, callback = inCallback });
            // Exists is false once the routine has run out or been stopped, so the next Enqueue
            // starts a fresh one.
            if (!m_Routine.Exists())
                m_Routine = m_Host ? Routine.Start(m_Host, ReadRoutine()) : Routine.Start(ReadRoutine());
        }

        /// <summary>
        /// Drops every waiting file.
        /// </summary>
        public void Clear()
        {
            // Stopping the routine also drops the batch it was holding, so those reads never
            // happen.
            m_Routine.Stop();
            m_Queue.Clear();
        }

        private IEnumerator ReadRoutine()
        {
            List<Request> batch = new List<Request>(m_RequestMax);
            while (m_Queue.Count > 0)
            {
                batch.Clear();
                while (batch.Count < m_RequestMax && m_Queue.Count > 0)
                    batch.Add(m_Queue.Dequeue());

                yield return null;

                // Example with limits 4 and 2 and five files: the first batch takes four files,
                // reads two, waits a frame and reads two more. The next batch takes the last file
                // a frame later.
                int read = 0;
                for (int i = 0; i < batch.Count; ++i)
                {
                    if (read >= m_DeserializeMax)
                    {
                        yield return null;
                        read = 0;
                    }
                    ++read;

                    Request request = batch[i];
                    T data = request.target;
                    bool success;
                    try
                    {
                        // ReadFile receives the target by reference, so the callback gets whatever
                        // data holds afterwards. A missing file, a false result and null data all
                        // count as failure.
                        success = File.Exists(request.path) && Serializer.ReadFile(ref data, request.path, m_Format, null) && data != null;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("[LoadQueue] Unable to read " + request.path + ": " + e.Message);
                        success = false;
                    }

                    if (success && request.callback != null)
                        request.callback(request.path, data);
                }
            }
        }
    }
}
