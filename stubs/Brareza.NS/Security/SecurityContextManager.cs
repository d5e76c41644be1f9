/*
 * Stands in for the platform's security context (Brareza.NS.Security.SecurityContextManager) and
 * the read permissions on data classes and associations: the name the request was authenticated
 * with (ASP.NET puts the request's user on the thread); outside a request, or when the web server
 * authenticated nobody, the account the console runs as.
 */
using System;
using System.Threading;

namespace Brareza.NS.Security
{
    public static class SecurityContextManager
    {
        public static string GetAuthenticationNameFromContext()
        {
            if (Thread.CurrentPrincipal != null && !string.IsNullOrEmpty(Thread.CurrentPrincipal.Identity.Name))
                return Thread.CurrentPrincipal.Identity.Name;
            return Environment.UserName;
        }
    }

    public static partial class SecurityPermissionConstant
    {
        public static readonly Guid DataClassRead = new Guid("a7ebd4b6-0f5c-4cde-8d8b-6e9fb0d125d7");
        public static readonly Guid ResourceAssociationRead = new Guid("b8fce5c7-1a6d-4def-9e9c-7fa0c1e236e8");
    }
}
