/*
 * Stands in for the platform's set (Brareza.Common.Collections.Generic.Set<T>): a hash set that
 * also adds and removes ranges.
 */
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> items) : base(items)
        {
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
