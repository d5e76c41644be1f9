namespace ValmeVel.Barcode.Synchronization
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Web;

    #endregion

    /// <summary>
    /// Wraps HttpApplicationState in an IMinimalDictionary interface.
    /// </summary>
    public class ApplicationStateDictionary : IMinimalDictionary, ICollection
    {
        /// <summary>
        /// Http Application State
        /// </summary>
        private HttpApplicationState m_applicationState;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStateDictionary"/> class.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        public ApplicationStateDictionary(HttpApplicationState applicationState)
        {
            // The wrapper keeps no state of its own, so every read and write goes straight to the
            // shared application state of the web application.
            m_applicationState = applicationState;
        }

        #region IMinimalDictionary Members

        /// <summary>
        /// Gets/Sets the value relating to the specified key.
        /// </summary>
        public object this[string name]
        {
            // A missing key reads as null rather than throwing, which callers such as the profile
            // lookup rely on to detect an unset value.
            get { return m_applicationState[name]; }
            set { m_applicationState[name] = value; }
        }

        /// <summary>
        /// Adds the specified object to the internal hashtable, using the specified key.
        /// </summary>
        /// <param name="name">A <see cref="T:System.String"/> containing the name of the key for the object to be added.</param>
        /// <param name="obj">An <see cref="T:System.Object"/> that is the value to be added to the HttpApplicationState.</param>
        public void Add(string name, object obj)
        {
            // Add on HttpApplicationState does not reject a duplicate key, so a second Add leaves
            // the older value reachable by name.
            m_applicationState.Add(name, obj);
        }

        /// <summary>
        /// Removes an object from the HttpApplicationState.
        /// </summary>
        /// <param name="name">A <see cref="T:System.String"/> that represents the key for the object to remove.</param>
        public void Remove(string name)
        {
            m_applicationState.Remove(name);
        }

        /// <summary>
        /// Removes all objects from an HttpApplicationState.
        /// </summary>
        public void Clear()
        {
            m_applicationState.Clear();
        }
        #endregion

        #region ICollection Members

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe).
        /// </summary>
        /// <returns>
        /// true if access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe); otherwise, false.
        /// </returns>
        public bool IsSynchronized
        {
            // Reports false even though HttpApplicationState locks each call internally, because a
            // sequence of calls through this wrapper is not atomic.
            get { return false; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"/>.
        /// </summary>
        /// <returns>
        /// An object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"/>.
        /// </returns>
        public object SyncRoot
        {
            // SyncRoot is the wrapper itself, so locking on it does not coordinate with code that
            // uses the underlying application state directly.
            get { return this; }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.ICollection"/>.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.ICollection"/>.
        /// </returns>
        public int Count
        {
            get { return m_applicationState.Count; }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            return m_applicationState.GetEnumerator();
        }

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.ICollection"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.ICollection"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="T:System.ArgumentNullException">array is null.</exception>
        /// <exception cref="T:System.ArgumentException">array is multidimensional.
        /// -or-
        /// index is equal to or greater than the length of array.
        /// -or-
        /// The number of elements in the source <see cref="T:System.Collections.ICollection"/> is greater than the available space from index to the end of the destination array.</exception>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            // Rejects the copy before any element is written, so a destination that is too small
            // is never left partly filled.
            if ((array.Rank > 1) || (index >= array.Length) || (m_applicationState.Count > (array.Length - index)))
            {
                throw new ArgumentException();
            }

            // Copies by position, since HttpApplicationState supports integer indexing. The second
            // condition is redundant after the check above but harmless.
            for (int i = 0; i < m_applicationState.Count && (i + index) < array.Length; ++i)
            {
                array.SetValue(m_applicationState[i], i + index);
            }
        }

        #endregion
    }
}
