/*
 * The installer's custom actions: a tool is run and its output logged; the service account's
 * password is stored in EncryptionUtil's five-field form, which decrypts only when its check field
 * fits; without the account in the registry nothing runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ValmeVel.Common;
using ValmeVel.CustomActions;
using Xunit;

namespace Server.Base.Tests
{
    /// <summary>
    /// Runs the installer's process launchers against /bin/sh and decrypts passwords that this
    /// class builds itself in EncryptionUtil's five-field form.
    /// </summary>
    public class CustomActionsTests
    {
        [Fact]
        public void ProcessLauncherRunsTheToolAndLogsItsOutput()
        {
            var log = new List<string>();
            // The last two arguments go to the tool. The script is wrapped in escaped quotes so
            // that sh receives it as a single argument after -c.
            ProcessLauncher.StartProcess(log.Add, "/bin/sh", Path.GetTempPath(), @"DOMAIN\svc", "secret",
                "-c", "\"echo out; echo err >&2\"");

            Assert.Contains("Starting process as user 'DOMAIN\\svc'..." + Environment.NewLine, log);
            // The log holds a heading entry "StandardOutput:" and the captured text as the next
            // entry; Trim removes the trailing newline.
            Assert.Equal("out", log[log.IndexOf("StandardOutput:") + 1].Trim());
            Assert.Equal("err", log[log.IndexOf("StandardError:") + 1].Trim());
        }

        [Fact]
        public void ProcessLauncherReadsALongStandardErrorWhileTheToolRuns()
        {
            var log = new List<string>();
            // The launcher runs on a task so that a blocked stream ends the test as a failed
            // 30-second wait instead of a stuck run.
            var run = System.Threading.Tasks.Task.Run(() => ProcessLauncher.StartProcess(log.Add, "/bin/sh", Path.GetTempPath(),
                @"DOMAIN\svc", "secret", "-c", "\"yes err 2>/dev/null | head -n 100000 >&2; echo out\""));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("out", log[log.IndexOf("StandardOutput:") + 1].Trim());
            // 100000 lines of "err\n" make 400000 characters in one entry. That is more than a
            // pipe buffer holds, so the tool only finishes if stderr is drained while it runs.
            Assert.Equal(400000, log[log.IndexOf("StandardError:") + 1].Length);
        }

        [Fact]
        public void WithoutTheServiceAccountNothingRuns()
        {
            var log = new List<string>();
            // With no service account in the registry, the launcher logs exactly one message
            // naming ServiceAccountPassword and throws.
            Assert.Throws<ApplicationException>(() =>
                AexConfigProcessLauncher.StartProcess(log.Add, "/bin/sh", Path.GetTempPath(), "-c", "true"));
            Assert.Contains("ServiceAccountPassword", log.Single());
        }

        /// <summary>
        /// Writes each byte as three decimal digits, so 65 becomes "065".
        /// </summary>
        private static string Digits(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("000")));
        }

        /// <summary>
        /// Builds five $-separated fields: the check text, the key, the IV, the encrypted secret,
        /// and the encrypted digit form of the check. spoilCheck appends "0" so that the fifth
        /// field no longer matches the first.
        /// </summary>
        private static string Encrypt(string checkText, string secret, bool spoilCheck)
        {
            using (var rm = new RijndaelManaged())
            {
                byte[] check = Encoding.UTF8.GetBytes(checkText);
                Func<string, byte[]> encrypt = s =>
                {
                    byte[] plain = Encoding.UTF8.GetBytes(s);
                    return rm.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                };
                return string.Join("$", Digits(check), Digits(rm.Key), Digits(rm.IV), Digits(encrypt(secret)),
                    Digits(encrypt(spoilCheck ? Digits(check) + "0" : Digits(check))));
            }
        }

        [Fact]
        public void EncryptionUtilDecryptsOnlyWhenTheCheckFits()
        {
            var util = new EncryptionUtil();
            // Decrypt returns a SecureString. Its text is copied into an unmanaged buffer to
            // compare, and the buffer is then zeroed and freed.
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(util.Decrypt(Encrypt("check", "pässword", false)));
            Assert.Equal("pässword", Marshal.PtrToStringUni(buffer));
            Marshal.ZeroFreeGlobalAllocUnicode(buffer);

            // A check that does not fit throws ArgumentException, and so does input with only
            // three fields.
            Assert.Throws<ArgumentException>(() => util.Decrypt(Encrypt("check", "pässword", true)));
            Assert.Throws<ArgumentException>(() => util.Decrypt("065$066$067"));
        }
    }
}
