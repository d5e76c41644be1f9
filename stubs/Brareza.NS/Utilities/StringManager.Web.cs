/*
 * Stands in for the platform's string lookup of one item's string table
 * (Brareza.NS.Utilities.StringManager).
 */
using System;
using Brareza.Common;

namespace Brareza.NS.Utilities
{
    public static partial class StringManager
    {
        public static string GetString(Guid baseGuid, string stringRef)
        {
            return GetString(new GuidCollection { baseGuid }, stringRef);
        }
    }
}
