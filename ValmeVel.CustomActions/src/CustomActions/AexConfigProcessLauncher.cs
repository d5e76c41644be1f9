/*
 * Runs a command under credentials that BrarezaServiceAccount passes to a callback. Trailing NUL
 * characters are trimmed from both values, turning "svc\0\0" into "svc", before ProcessLauncher is
 * called.
 */
using System;
using ValmeVel.Common;

namespace ValmeVel.CustomActions
{
    internal class AexConfigProcessLauncher : ProcessLauncher
    {
        public static void StartProcess(Action<string> logger, string command, string workingDirectory, params string[] arguments)
        {
            BrarezaServiceAccount.ReadCredentialsFromRegistryAndPerformAction((username, password) =>
            {
                ProcessLauncher.StartProcess(logger, command, workingDirectory, username.TrimEnd('\u0000'), password.TrimEnd('\u0000'), arguments);
            }, logger);
        }
    }
}
