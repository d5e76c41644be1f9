/*
 * Keeps IMinimalDictionary values in a private in-memory Hashtable. This gives the same
 * string-keyed store as SessionStateDictionary without needing an HTTP session.
 */
using System;
using System.Collections.Generic;
using System.Web.SessionState;
using System.Collections;

namespace ValmeVel.Barcode.Synchronization
{
    public class MinimalDictionary : IMinimalDictionary
    {
        Hashtable m_dictionary = new Hashtable();

        public object this[string name]
        {
            get
            {
                // A missing key returns null rather than throwing.
                return m_dictionary[name];
            }
            set
            {
                m_dictionary[name] = value;
            }
        }
        /// <summary>
        /// Hashtable.Add throws ArgumentException when the key already exists; use the indexer to
        /// replace a value.
        /// </summary>
        public void Add(string name, object obj)
        {
            m_dictionary.Add(name, obj);
        }
        public void Remove(string name)
        {
            m_dictionary.Remove(name);
        }
        public void Clear()
        {
            m_dictionary.Clear();
        }
        public int Count
        {
            get
            {
                return m_dictionary.Count;
            }
        }
        /// <summary>
        /// Enumerates DictionaryEntry pairs, whereas SessionStateDictionary enumerates only key
        /// names.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_dictionary.GetEnumerator();
        }
        public void CopyTo(Array array, int index)
        {
            m_dictionary.CopyTo(array, index);
        }
        public bool IsSynchronized
        {
            get
            {
                return m_dictionary.IsSynchronized;
            }
        }
        public object SyncRoot
        {
            get
            {
                return m_dictionary.SyncRoot;
            }
        }
    }
}
