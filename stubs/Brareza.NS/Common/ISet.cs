/*
 * Stands in for the platform's set contract (Brareza.Common.Collections.Generic.ISet<T>), what
 * its security filters take and return.
 */
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    public interface ISet<T> : ICollection<T>
    {
    }
}
