/*
 * Starts or stops a Windows service by name, then polls its status until it reaches the target
 * state or a timeout passes, reporting progress through the caller's logger. Both methods follow
 * the same path. They refresh the status and return Cancelled if the service is already in the
 * target state. Otherwise they issue the command unless a transition is already pending, then poll
 * every 250 ms. A timeout and any exception both end in Aborted.
 */
using System;
using System.ServiceProcess;

namespace ValmeVel.CustomActions
{
    /// <summary>
    /// Pending is never returned by the methods shown. Cancelled means nothing needed doing, and
    /// Aborted covers both timeouts and exceptions.
    /// </summary>
    enum ServiceHelperOperationStatus
    {
        Pending,
        Cancelled,
        Aborted,
        Completed
    }
    class ServiceHelper
    {
        public static ServiceHelperOperationStatus StartService(string serviceName, TimeSpan timeout, Action<string> logger)
        {
            // Without braces, this using wraps the whole try/catch, so the controller is disposed
            // on every return path, the catch included.
            using (ServiceController sc = new ServiceController(serviceName))

            try
            {
                sc.Refresh();
                if(sc.Status == ServiceControllerStatus.Running)
                {
                    logger(string.Format("Service '{0}' is already running.", serviceName));
                    return ServiceHelperOperationStatus.Cancelled;
                }

                sc.Refresh();
                // If a start is already under way, Start is not called a second time and the
                // method only waits for it to finish.
                if (sc.Status == ServiceControllerStatus.StartPending)
                {
                    logger(string.Format("Service '{0}' is already starting...", serviceName));
                }
                else
                {
                    logger(string.Format("Starting service '{0}'...", serviceName));
                    sc.Start();
                }

                var startTime = DateTime.UtcNow;
                sc.Refresh();
                while (sc.Status != ServiceControllerStatus.Running)
                {
                    // The timeout is checked before each sleep, so the wait can overrun by about
                    // one interval. For example, with a 1 s timeout the method gives up after
                    // roughly 1.0 to 1.25 s.
                    if (DateTime.UtcNow - startTime > timeout) return ServiceHelperOperationStatus.Aborted;
                    System.Threading.Thread.Sleep(250);
                    sc.Refresh();
                }
                return ServiceHelperOperationStatus.Completed;
            }
            catch (Exception ex)
            {
                // A failure such as an unknown service name or denied access is only logged here
                // and never rethrown.
                logger(ex.ToString());
                return ServiceHelperOperationStatus.Aborted;
            }
        }

        /// <summary>
        /// Mirrors StartService, with Stopped as the target state and StopPending as the state that
        /// skips issuing the command.
        /// </summary>
        public static ServiceHelperOperationStatus StopService(string serviceName, TimeSpan timeout, Action<string> logger)
        {
            using (ServiceController sc = new ServiceController(serviceName))

            try
            {
                sc.Refresh();
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    logger(string.Format("Service '{0}' is already stopped.", serviceName));
                    return ServiceHelperOperationStatus.Cancelled;
                }

                sc.Refresh();
                if (sc.Status == ServiceControllerStatus.StopPending)
                {
                    logger(string.Format("Service '{0}' is already stopping...", serviceName));
                }
                else
                {
                    logger(string.Format("Stopping service '{0}'...", serviceName));
                    sc.Stop();
                }

                var startTime = DateTime.UtcNow;
                sc.Refresh();
                while (sc.Status != ServiceControllerStatus.Stopped)
                {
                    // The clock starts after Stop is issued, so time spent sending the command is
                    // not counted against the timeout.
                    if (DateTime.UtcNow - startTime > timeout) return ServiceHelperOperationStatus.Aborted;
                    System.Threading.Thread.Sleep(250);
                    sc.Refresh();
                }
                return ServiceHelperOperationStatus.Completed;
            }
            catch (Exception ex)
            {
                logger(ex.ToString());
                return ServiceHelperOperationStatus.Aborted;
            }
        }
    }
}
