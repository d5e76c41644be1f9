/*
 * Allows only one running copy across all sessions by creating a named mutex whose name is
 * "Global\" plus the assembly's GuidAttribute value in braces. The constructor throws
 * MultiInstanceNotSupportedException when that mutex already exists, so the instance must be held
 * for the program's lifetime to keep other copies out. Dispose releases and closes the mutex,
 * after which another copy may start.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Brareza.Barcoder
{
    /// <summary>
    /// Thrown only by the SingleGlobalInstance constructor; the protected constructor lets it be
    /// deserialized, as [Serializable] exceptions require.
    /// </summary>
    [Serializable]
    public class MultiInstanceNotSupportedException : Exception
    {
        public MultiInstanceNotSupportedException()
        {
        }

        public MultiInstanceNotSupportedException(String message)
            : base(message)
        {
        }

        public MultiInstanceNotSupportedException(String message, Exception inner)
            : base(message, inner)
        {
        }

        protected MultiInstanceNotSupportedException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class SingleGlobalInstance : IDisposable
    {
        private Mutex mutex;

        public SingleGlobalInstance()
        {
            // Takes the first GuidAttribute on the executing assembly; if the assembly has none,
            // GetValue(0) throws before any mutex is created.
            var id = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            String mutexId = String.Format("Global\\{{{0}}}", id);
            bool createdNew = false;
            mutex = new Mutex(false, mutexId, out createdNew);
            if (!createdNew)
            {
                // This process never waited on the existing mutex, so the release inside
                // DisposeMutex fails and the failure is ignored; only the handle is closed.
                this.DisposeMutex();
                throw new MultiInstanceNotSupportedException();
            }

            var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            var security = new MutexSecurity();
            security.AddAccessRule(rule);
            // Hosts without mutex access control (Mono) keep the mutex's default security.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                mutex.SetAccessControl(security);

            mutex.WaitOne(-1, false);
        }

        private void ReleaseIfNeeded()
        {
            try
            {
                mutex.ReleaseMutex();
            }
            catch (Exception)
            {
                // Don't bother reporting the failure - just ignore.
            }
        }

        private void DisposeMutex()
        {
            if (mutex != null)
            {
                this.ReleaseIfNeeded();
                mutex.Close();
                mutex = null;
            }
        }

        public void Dispose()
        {
            this.DisposeMutex();
        }
    }
}
