/*
 * Starts an executable as another user with no visible window and logs the settings. It then
 * passes the output and error streams to the logger and waits for the process to exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security;

namespace ValmeVel.CustomActions
{
    internal class ProcessLauncher
    {
        public ProcessLauncher()
        {
        }

        public static void StartProcess(Action<string> logger, string command, string workingDirectory, string username, string password, params string[] arguments)
        {
            logger($"Starting process as user '{username}'...{Environment.NewLine}");

            logger($"WorkingDirectory:{workingDirectory}{Environment.NewLine}");
            logger($"Executable:{command}{Environment.NewLine}");
            // Arguments are joined with single spaces and no quoting, so one argument that
            // contains spaces reaches the process as several.
            string argumentString = string.Join(" ", arguments);
            logger($"Arguments:{argumentString}{Environment.NewLine}");

            // Splits on backslashes: "CORP\svc" gives user svc and domain CORP, while a bare "svc"
            // leaves the domain null.
            var domainAndUsername = username.Split('\\');
            var justUserName = domainAndUsername.Last();
            var domain = domainAndUsername.Reverse().Skip(1).FirstOrDefault();

            ProcessStartInfo psi = new ProcessStartInfo
            {
                WorkingDirectory = workingDirectory,
                FileName = command,
                Arguments = argumentString,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UserName = justUserName,
                Password = ToSecureString(password),
                Domain = domain,
            };
            using (var process = Process.Start(psi))
            {
                // The error stream is drained asynchronously while standard output is read
                // synchronously, so neither redirected pipe can fill and stall the child while the
                // other is being read.
                var standardErrorText = process.StandardError.ReadToEndAsync();

                using (process.StandardOutput)
                {
                    logger("StandardOutput:");
                    logger(process.StandardOutput.ReadToEnd());
                }
                using (process.StandardError)
                {
                    logger("StandardError:");
                    logger(standardErrorText.Result);
                }

                process.WaitForExit();
            }
        }

        private static SecureString ToSecureString(string password)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            var secure = new SecureString();
            foreach (var c in password)
                secure.AppendChar(c);

            // Made read-only so the password cannot change after it is handed to ProcessStartInfo.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
