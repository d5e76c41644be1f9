/*
 * Stands in for the rest of the platform's set (Brareza.Common.Collections.Generic.Set<T>): whether
 * it holds every item of a list.
 */
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    public partial class Set<T>
    {
        public bool ContainsAll(IEnumerable<T> items)
        {
            return IsSupersetOf(items);
        }
    }
}
