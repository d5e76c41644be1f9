/*
 * Stands in for the platform's trustee lookup (Brareza.NS.Security.SecurityTrusteeManager): the
 * trustees the current user acts as, the user's own trustee (a Guid taken from the name the
 * request was authenticated with, the same for the same name) and the platform's everyone group,
 * which every user belongs to. Its callers join them into the trustee list a query is scoped by.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Brareza.Common;

namespace Brareza.NS.Security
{
    public static class SecurityTrusteeManager
    {
        public static readonly Guid EveryoneGroup = new Guid("2e1f478a-4986-4223-9d1e-b5920a63ab41");

        public static GuidCollection GetCurrentUserMemberships()
        {
            string name = SecurityContextManager.GetAuthenticationNameFromContext().ToLowerInvariant();
            using (MD5 md5 = MD5.Create())
            {
                Guid userTrustee = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
                return new GuidCollection { userTrustee, EveryoneGroup };
            }
        }
    }
}
