/*
 * Stands in for the platform's Guid list (Brareza.Common.GuidCollection), the argument of its item
 * and string lookups.
 */
using System;
using System.Collections.Generic;

namespace Brareza.Common
{
    public class GuidCollection : List<Guid>
    {
        public GuidCollection()
        {
        }

        public GuidCollection(IEnumerable<Guid> guids) : base(guids)
        {
        }
    }
}
