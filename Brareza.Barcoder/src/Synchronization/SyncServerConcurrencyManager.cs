/*
 * Wraps a SyncServer so that each thread works with its own instance. Every ISyncServer call looks
 * up the calling thread's managed id and forwards to the instance stored under it, cloning the
 * template the first time a new thread calls. The constructing thread is registered with the
 * template itself rather than a clone. The id-to-server dictionary is the only shared state, and
 * every lookup and insert on it happens under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace Brareza.Barcoder.Synchronization
{
    /// <summary>
    /// Provides concurrency support for SyncServer objects.
    /// Essentially the SyncServer object is not thread safe, this class stores a separate 
    /// thread-specific version held for each unique thread. 
    /// </summary>
    class SyncServerConcurrencyManager : ISyncServer, IDisposable
    {

        #region Constructors, member variables
        /// <summary>
        /// This is the template for every clone, and it is also the instance the constructing
        /// thread uses.
        /// </summary>
        private readonly SyncServer m_original;
        /// <summary>
        /// The key is ManagedThreadId. Nothing removes entries except Dispose, so each thread that
        /// has ever called keeps its one instance.
        /// </summary>
        private readonly Dictionary<int, SyncServer> m_servers = new Dictionary<int, SyncServer>();

        public SyncServerConcurrencyManager(SyncServer template)
        {
            m_original = template;
            m_servers.Add(Thread.CurrentThread.ManagedThreadId, m_original);
        }

        #endregion

        #region ISyncServer Members
        
        public bool Authenticate(string sUsername, string sPassword, string sDeviceId, string sDeviceName)
        {
            return GetSyncServerForCurrentThreadContext_Threadsafe().Authenticate(sUsername, sPassword, sDeviceId, sDeviceName);
        }

        public Compression Compression
        {
            get
            {
                return GetSyncServerForCurrentThreadContext_Threadsafe().Compression;
            }
            set { }
        }

        public Encoding Encoding
        {
            get
            {
                return GetSyncServerForCurrentThreadContext_Threadsafe().Encoding;
            }
            set { }
        }

        public void StartCommand(string sCommand, Stream inStream)
        {
            GetSyncServerForCurrentThreadContext_Threadsafe().StartCommand(sCommand, inStream);
        }

        public void EndCommand(Stream inStream)
        {
            GetSyncServerForCurrentThreadContext_Threadsafe().EndCommand(inStream);
        }

        public XmlDocument RunCommandOnServer(MemoryStream data)
        {
            return GetSyncServerForCurrentThreadContext_Threadsafe().RunCommandOnServer(data);
        }

        /// <summary>
        /// Dispose only empties the map, including the constructing thread's entry. Any call made
        /// afterwards clones a fresh instance from the template, even on that thread.
        /// </summary>
        public void Dispose()
        {
            lock (m_servers)
            {
                m_servers.Clear();
            }
        }
        #endregion

        /// <summary>
        /// The containment check, the clone and the insert all happen under one lock. Two threads
        /// therefore never both add the same key, and a thread never gets two instances.
        /// </summary>
        private SyncServer GetSyncServerForCurrentThreadContext_Threadsafe()
        {
            int managedThreadId = Thread.CurrentThread.ManagedThreadId;
            SyncServer server = null;

            // lock access to the servers dictionary to support multithreading
            lock (m_servers)
            {
                // If we already have a server for this thread, just return it.
                if (m_servers.ContainsKey(managedThreadId))
                {
                    server = m_servers[managedThreadId];
                }
                else
                {
                    // We need to clone a new SyncServer for this thread, as no existing one exists
                    server = (SyncServer)m_original.Clone();
                    m_servers.Add(managedThreadId, server);
                }
            }

            return server;
        }
    }
}
