/*
 * Stands in for the platform's set (Brareza.Common.Collections.Generic.Set<T>): a hash set that
 * also adds and removes ranges and answers "is it in" through its indexer.
 */
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    public partial class Set<T> : HashSet<T>, ISet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> items) : base(items)
        {
        }

        public bool this[T item]
        {
            get { return Contains(item); }
        }

        public void AddRange(IEnumerable<T> items)
        {
            UnionWith(items);
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            ExceptWith(items);
        }
    }
}
