/*
 * Adapts an ASP.NET HttpSessionState to IMinimalDictionary, so values stored through it live in
 * the user's session and are seen again by later requests of that session. Every member forwards
 * directly to the wrapped session.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web.SessionState;

namespace ValmeVel.Barcode.Synchronization
{
    public class SessionStateDictionary : IMinimalDictionary
    {
        private HttpSessionState m_session;

        public SessionStateDictionary(HttpSessionState session)
        {
            m_session = session;
        }
        public object this[string name]
        {
            get
            {
                // Returns null for a key that is not in the session.
                return m_session[name];
            }
            set
            {
                m_session[name] = value;
            }
        }
        /// <summary>
        /// Unlike MinimalDictionary, HttpSessionState.Add overwrites an existing key instead of
        /// throwing.
        /// </summary>
        public void Add(string name, object obj)
        {
            m_session.Add(name, obj);
        }
        public void Remove(string name)
        {
            m_session.Remove(name);
        }
        public void Clear()
        {
            m_session.Clear();
        }
        public int Count
        {
            get
            {
                return m_session.Count;
            }
        }
        /// <summary>
        /// Enumerates the session's key names, not key-value pairs.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_session.GetEnumerator();
        }
        public void CopyTo(Array array, int index)
        {
            m_session.CopyTo(array, index);
        }
        public bool IsSynchronized
        {
            get
            {
                return m_session.IsSynchronized;
            }
        }
        public object SyncRoot
        {
            get
            {
                return m_session.SyncRoot;
            }
        }
    }
}
