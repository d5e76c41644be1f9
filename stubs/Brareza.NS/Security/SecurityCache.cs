/*
 * Stands in for the platform's permission checks (Brareza.NS.Security.SecurityCache and
 * SecurityPermissionConstant). The console user here is the platform's administrator, who holds
 * every permission on every item, so every demand is met and a filter keeps every item.
 */
using System;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.Security
{
    public static partial class SecurityPermissionConstant
    {
        public static readonly Guid Read = new Guid("c3a7f0d2-6b1e-4e9a-8f4d-2a5b7c9e1d3f");
        public static readonly Guid Write = new Guid("d4b8a1e3-7c2f-4fab-9a5e-3b6c8dafe2a4");
        public static readonly Guid DataClassWrite = new Guid("e5c9b2f4-8d3a-4abc-8b6f-4c7d9ebf03b5");
        public static readonly Guid ResourceAssociationWrite = new Guid("f6dac3a5-9e4b-4bcd-9c7a-5d8eafc014c6");
    }

    public static class SecurityCache
    {
        public static bool Demand(Guid itemGuid, Guid permission)
        {
            return true;
        }

        public static ISet<Guid> Demand(ISet<Guid> itemGuids, ISet<Guid> permissions)
        {
            return new Set<Guid>(itemGuids);
        }
    }
}
