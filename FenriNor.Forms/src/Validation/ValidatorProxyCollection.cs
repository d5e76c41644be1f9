/*
 * A growable array list typed to ValidatorProxy, usable through its typed members and through the
 * non-generic IList. Elements occupy m_array from index 0 to m_count minus one. Every mutation
 * bumps m_version, and the nested enumerator checks it so that enumerating across a change throws.
 * Synchronized and ReadOnly return wrapper subclasses that forward to the wrapped list: the first
 * locks its SyncRoot around each call, the second throws NotSupportedException from every mutator.
 * Both views show later changes made to the original.
 */
using System;

namespace FenriNor.Forms.Validation {

   [Serializable()]
   public class ValidatorProxyCollection : System.Collections.IList, ICloneable {

      /// <summary>
      /// Starting size for the default constructor and for Clear, and the size used when growing
      /// from an empty array.
      /// </summary>
      private const int DEFAULT_CAPACITY = 16;
      private ValidatorProxy[] m_array;
      /// <summary>
      /// The version is excluded from serialization, so a deserialized list restarts it at zero.
      /// </summary>
      private int m_count = 0; [NonSerialized()] private int m_version = 0;

      // ---- SECTION: public shared methods  -----------*
      public static ValidatorProxyCollection Synchronized(ValidatorProxyCollection list) {
         if (list == null)
            throw new ArgumentNullException("list");
         return new SyncValidatorProxyCollection(list);
      }

      public static ValidatorProxyCollection ReadOnly(ValidatorProxyCollection list) {
         if (list == null)
            throw new ArgumentNullException("list");
         return new ReadOnlyValidatorProxyCollection(list);
      }

      // ---- SECTION: public constructors  -----------*
      public ValidatorProxyCollection() {
         m_array = new ValidatorProxy[DEFAULT_CAPACITY];
      }
      public ValidatorProxyCollection(int capacity) {
         m_array = new ValidatorProxy[capacity];
      }
      /// <summary>
      /// Sizes the array exactly to the source count. A null source throws when its Count is read.
      /// </summary>
      public ValidatorProxyCollection(ValidatorProxyCollection c) {
         m_array = new ValidatorProxy[c.Count];
         AddRange(c);
      }
      public ValidatorProxyCollection(ValidatorProxy[] a) {
         m_array = new ValidatorProxy[a.Length];
         AddRange(a);
      }

      // ---- SECTION: public instance properties  -----------*
      public virtual int Count {
         get {  return m_count;  }
      }
      public virtual void CopyTo(ValidatorProxy[] array) {
         this.CopyTo(array, 0);
      }

      /// <summary>
      /// The room check counts the slots from start to the end. A destination of length 10 with
      /// start 4 has room for 6, so 7 items throw ArgumentException before anything is copied.
      /// </summary>
      public virtual void CopyTo(ValidatorProxy[] array, int start) {
         if (m_count > array.GetUpperBound(0) + 1 - start)
			throw new System.ArgumentException("Destination array was not long enough.");        
         Array.Copy(m_array, 0, array, start, m_count);
      }
      /// <summary>
      /// Both properties report the inner array's values: false for a plain list, and the array
      /// itself as the lock object, which the synchronized wrapper then shares.
      /// </summary>
      public virtual bool IsSynchronized {
         get {  return m_array.IsSynchronized;  }
      }
      public virtual object SyncRoot {
         get {  return m_array.SyncRoot;  }
      }
      /// <summary>
      /// The index must be from 0 to Count minus 1. A set counts as a change and invalidates open
      /// enumerators.
      /// </summary>
      public virtual ValidatorProxy this[int index] {
         get {
            ValidateIndex(index); // throws
            return m_array[index];
         }
         set {
            ValidateIndex(index); // throws
            ++m_version; 
            m_array[index] = value; 
         }
      }

      // ---- SECTION: public instance methods  -----------*
      public virtual int Add(ValidatorProxy item) {
         // Grows only when full and returns the index the item took. With 16 of 16 slots used,
         // EnsureCapacity(17) doubles the array to 32 and the item lands at index 16.
         if (m_count == m_array.Length) 
            EnsureCapacity(m_count + 1);
         m_array[m_count] = item; 
         m_version++; 
         return m_count++; 
      }
      /// <summary>
      /// Replaces the array instead of clearing it, so capacity drops back to 16 however large it
      /// had grown.
      /// </summary>
      public virtual void Clear() {
         ++m_version; 
         m_array = new ValidatorProxy[DEFAULT_CAPACITY];            
         m_count = 0; 
      }
      /// <summary>
      /// Copies the references into a new list whose capacity equals the count, and carries the
      /// version over. The proxies themselves are shared between the two lists.
      /// </summary>
      public virtual object Clone() {
         ValidatorProxyCollection newColl = new ValidatorProxyCollection(m_count);
         Array.Copy(m_array, 0, newColl.m_array, 0, m_count); 
         newColl.m_count = m_count; 
         newColl.m_version = m_version;        
         return newColl;
      }
      /// <summary>
      /// Linear search that calls each stored element's Equals with the item, so the stored
      /// element's equality rules decide the match.
      /// </summary>
      public virtual bool Contains(ValidatorProxy item) {
         for (int i=0; i != m_count; ++i)
            if (m_array[i].Equals(item))
               return true;
         return false;
      }

      /// <summary>
      /// Returns the first matching index, or -1 when nothing matches.
      /// </summary>
      public virtual int IndexOf(ValidatorProxy item) {
         for (int i=0; i != m_count; ++i)
            if (m_array[i].Equals(item))
               return i;
         return -1;
      }
      /// <summary>
      /// The index may equal Count, which appends. Elements from the index onward shift up one
      /// before the write, so inserting x at 1 into [a,b,c] gives [a,x,b,c].
      /// </summary>
      public virtual void Insert(int index, ValidatorProxy item) {
         ValidateIndex(index, true); // throws
         if (m_count == m_array.Length) 
            EnsureCapacity(m_count + 1);
         if (index < m_count) {
            Array.Copy(m_array, index, m_array, index + 1, m_count - index);
         }
         m_array[index] = item; 
         m_count++; 
         m_version++; 
      }

      /// <summary>
      /// Removes only the first match, and throws ArgumentException when there is none.
      /// </summary>
      public virtual void Remove(ValidatorProxy item) {
         int i = IndexOf(item);
         if (i < 0)
            throw new System.ArgumentException("Cannot remove the specified item because it was not found in the specified Collection.");
         ++m_version;        
         this.RemoveAt(i); // throws
      }
      public virtual void RemoveAt(int index) {
         ValidateIndex(index); // throws
         // Count drops first, so m_count then points at the old last slot, which the code below
         // clears. Removing index 1 from [a,b,c] shifts c down and clears slot 2.
         m_count--;        
         if (index < m_count) {
            Array.Copy(m_array, index + 1, m_array, index, m_count - index);
         } 
         // We can't set the deleted entry equal to null, because it might be a value type.
         // Instead, we'll create an empty single-element array of the right type and copy it 
         // over the entry we want to erase.
         ValidatorProxy[] temp = new ValidatorProxy[1];
         Array.Copy(temp, 0, m_array, m_count, 1);            
         m_version++;         
      }

      public virtual bool IsFixedSize {
         get {  return false;  }
      }
      public virtual bool IsReadOnly {
         get {  return false;  }
      }

      /// <summary>
      /// Typed enumerator contract returned by GetEnumerator; Current is a ValidatorProxy, so
      /// callers need no cast.
      /// </summary>
      public interface IValidatorProxyCollectionEnumerator {
         ValidatorProxy Current {get;}
         bool MoveNext();
         void Reset();
      }

      public virtual IValidatorProxyCollectionEnumerator GetEnumerator() {
         return new Enumerator(this);
      }

      // ---- SECTION: public instance methods  -----------*
      public virtual int Capacity {
         get {
            return m_array.Length;
         } 
         // Requests below Count are raised to Count, so items are never cut off. A result of zero
         // or less, possible only on an empty list, reallocates the default 16. TrimToSize on an
         // empty list therefore leaves capacity 16, not 0.
         set {
            if (value < m_count)
               value = m_count;
            if (value != m_array.Length) {
               if (value > 0) {
                  ValidatorProxy[] temp = new ValidatorProxy[value]; 
                  Array.Copy(m_array, temp, m_count); 
                  m_array = temp; 
               
               } else {
                  m_array = new ValidatorProxy[DEFAULT_CAPACITY];      
               }
            }
         }

      }      
      /// <summary>
      /// Grows when the total would reach or pass the current length, copies the source's first
      /// Count slots after the existing items, and returns the new Count. With 10 items in 16
      /// slots, adding 6 gives 16 &gt;= 16, so EnsureCapacity(16) doubles the array to 32.
      /// </summary>
      public virtual int AddRange(ValidatorProxyCollection x) {
         if ((m_count + x.Count) >= m_array.Length) 
            EnsureCapacity(m_count + x.Count);
         Array.Copy(x.m_array, 0, m_array, m_count, x.Count); 
         m_count += x.Count; 
         m_version++; 
         return m_count;
      }
      /// <summary>
      /// Same growth rule for a plain array. A null array throws on Length before anything changes.
      /// </summary>
      public virtual int AddRange(ValidatorProxy[] x) {
         if ((m_count + x.Length) >= m_array.Length) 
            EnsureCapacity(m_count + x.Length);
         Array.Copy(x, 0, m_array, m_count, x.Length); 
         m_count += x.Length; 
         m_version++; 
         return m_count;
      }
      public virtual void TrimToSize() {
         this.Capacity = m_count; 
      }

      /// <summary>
      /// Records the list's version when created, and MoveNext throws once the versions differ.
      /// Reset does not record the version again, so after a change this enumerator stays unusable.
      /// </summary>
      private class Enumerator	: System.Collections.IEnumerator, IValidatorProxyCollectionEnumerator {
         private readonly ValidatorProxyCollection m_collection;
         private int m_index;
         private readonly int m_version;    
      
         /// Construct 
         internal Enumerator(ValidatorProxyCollection tc) {
            m_collection = tc; 
            m_index = -1; 
            m_version = tc.m_version; 
         }

         /// Current
         public ValidatorProxy Current {
            // Reads through the list's indexer, so reading before the first MoveNext or after the
            // end throws ArgumentOutOfRangeException.
            get {  return m_collection[m_index];  }
         }

         /// MoveNext
         public bool MoveNext() {
		   if (m_version != m_collection.m_version)
				throw new System.InvalidOperationException("Collection was modified; enumeration operation may not execute.");
            ++m_index;
            return (m_index < m_collection.Count)? true : false; 
         }

         /// Reset
         public void Reset() {  m_index = -1;  }

         object System.Collections.IEnumerator.Current {
            get {  return (this.Current);  }
         }
      }


      /// <summary>
      /// Uses the wrapped list's SyncRoot as its lock, so outside code locking on SyncRoot excludes
      /// these calls too. The enumerator is only created under the lock; iterating it runs
      /// unlocked.
      /// </summary>
      private class SyncValidatorProxyCollection : ValidatorProxyCollection {
         private readonly ValidatorProxyCollection m_collection;
         private readonly object m_root;

         internal SyncValidatorProxyCollection(ValidatorProxyCollection list) {
            m_root = list.SyncRoot;
            m_collection = list;
         }
         public override void CopyTo(ValidatorProxy[] array) {
            lock (m_root)
               m_collection.CopyTo(array);
         }

         public override void CopyTo(ValidatorProxy[] array, int start) {
            lock (m_root)
               m_collection.CopyTo(array, start);
         }
         public override int Count {
            get { lock (m_root) return m_collection.Count; }
         }

         public override bool IsSynchronized {
            get { return true; }
         }

         public override object SyncRoot {
            get { return m_root; }
         }

         public override ValidatorProxy this[int i] {
            get { lock (m_root) return m_collection[i]; }
            set { lock (m_root) m_collection[i] = value; }
         }
         public override int Add(ValidatorProxy x) {
            lock (m_root)
               return m_collection.Add(x);
         }

         public override void Clear() {
            lock (m_root)
               m_collection.Clear();
         }

         public override bool Contains(ValidatorProxy x) {
            lock (m_root)
               return m_collection.Contains(x);
         }

         public override int IndexOf(ValidatorProxy x) {
            lock (m_root)
               return m_collection.IndexOf(x);
         }

         public override void Insert(int pos, ValidatorProxy x) {
            lock (m_root)
               m_collection.Insert(pos, x);
         }

         public override void Remove(ValidatorProxy x) {
            lock (m_root)
               m_collection.Remove(x);
         }

         public override void RemoveAt(int pos) {
            lock (m_root)
               m_collection.RemoveAt(pos);
         }

         public override bool IsFixedSize {
            get { return m_collection.IsFixedSize; }
         }

         public override bool IsReadOnly {
            get { return m_collection.IsReadOnly; }
         }

         public override IValidatorProxyCollectionEnumerator GetEnumerator() {
            lock (m_root)
               return m_collection.GetEnumerator();
         }

         public override object Clone() {
            lock (m_root)
               return m_collection.Clone();
         }

         public override int Capacity {
            get { lock (m_root) return m_collection.Capacity; }
            set { lock (m_root) m_collection.Capacity = value; }
         }
         public override int AddRange(ValidatorProxyCollection x) {
            lock (m_root)
               return m_collection.AddRange(x);
         }

         public override int AddRange(ValidatorProxy[] x) {
            lock (m_root)
               return m_collection.AddRange(x);
         }

      }


      /// <summary>
      /// Forwards reads to the wrapped list, and every mutating member throws
      /// NotSupportedException.
      /// </summary>
      private class ReadOnlyValidatorProxyCollection : ValidatorProxyCollection {
         private readonly ValidatorProxyCollection m_collection;
         internal ReadOnlyValidatorProxyCollection(ValidatorProxyCollection list) {
            m_collection = list;
         }

         public override void CopyTo(ValidatorProxy[] array) {
            m_collection.CopyTo(array);
         }

         public override void CopyTo(ValidatorProxy[] array, int start) {
            m_collection.CopyTo(array, start);
         }

         public override int Count {
            get { return m_collection.Count; }
         }

         public override bool IsSynchronized {
            get { return m_collection.IsSynchronized; }
         }

         public override object SyncRoot {
            get { return m_collection.SyncRoot; }
         }

         public override ValidatorProxy this[int i] {
            get { return m_collection[i]; }
            set { throw new System.NotSupportedException("This is a Read Only Collection and can not be modified"); }
         }

         public override int Add(ValidatorProxy x) {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

         public override void Clear() {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

         public override bool Contains(ValidatorProxy x) {
            return m_collection.Contains(x);
         }

         public override int IndexOf(ValidatorProxy x) {
            return m_collection.IndexOf(x);
         }

         public override void Insert(int pos, ValidatorProxy x) {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

         public override void Remove(ValidatorProxy x) {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

         public override void RemoveAt(int pos) {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

         public override bool IsFixedSize {
            get { return true; }
         }

         public override bool IsReadOnly {
            get { return true; }
         }

         public override IValidatorProxyCollectionEnumerator GetEnumerator() {
            return m_collection.GetEnumerator();
         }

         public override object Clone() {
            return m_collection.Clone();
         }

         public override int Capacity {
            get { return m_collection.Capacity; }
            set { throw new System.NotSupportedException("This is a Read Only Collection and can not be modified"); }
         }

         public override int AddRange(ValidatorProxyCollection x) {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

         public override int AddRange(ValidatorProxy[] x) {
            throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
         }

      }

      /// <summary>
      /// These non-generic members cast their object arguments to the typed forms, so a value of
      /// another type throws InvalidCastException.
      /// </summary>
      void System.Collections.ICollection.CopyTo(Array array, int start) {
         this.CopyTo((ValidatorProxy[])array, start);
      }

      object System.Collections.IList.this[int i] {
         get { return this[i]; }
         set { this[i] = (ValidatorProxy)value; }
      }

      int System.Collections.IList.Add(object x) {
         return this.Add((ValidatorProxy)x);
      }

      bool System.Collections.IList.Contains(object x) {
         return this.Contains((ValidatorProxy)x);
      }

      int System.Collections.IList.IndexOf(object x) {
         return this.IndexOf((ValidatorProxy)x);
      }

      void System.Collections.IList.Insert(int pos, object x) {
         this.Insert(pos, (ValidatorProxy)x);
      }

      void System.Collections.IList.Remove(object x) {
         this.Remove((ValidatorProxy)x);
      }

      void System.Collections.IList.RemoveAt(int pos) {
         this.RemoveAt(pos);
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         return (System.Collections.IEnumerator)this.GetEnumerator();
      }
      private void ValidateIndex(int i) {
         this.ValidateIndex(i, false); // default to exclusive
      }
      /// <summary>
      /// allowEqualEnd widens the upper bound to Count so Insert can append. With 3 items, reads
      /// accept 0 to 2 and Insert accepts 0 to 3.
      /// </summary>
      private void ValidateIndex(int i, bool allowEqualEnd) {
            int max = (allowEqualEnd)? (m_count): (m_count -1);
            if (i < 0 || i > max)
            throw new ArgumentOutOfRangeException("Index was out of range.  Must be non-negative and less than the size of the collection.", i, "Specified argument was out of the range of valid values.");
      }
      /// <summary>
      /// Doubles the current length, or uses 16 when the length is 0, but never goes below min.
      /// With 4 slots and min 20, doubling gives 8, so 20 is used.
      /// </summary>
      private void EnsureCapacity(int min) {
         int newCapacity = ((m_array.Length == 0)? DEFAULT_CAPACITY : m_array.Length * 2); 
         if (newCapacity < min) 
            newCapacity = min; 
         this.Capacity = newCapacity; 
      }   
   }
}
