/*
 * The platform's service account, as the platform keeps it in the registry: the user name
 * ("DOMAIN\user") in plain text and the password in EncryptionUtil's five-field form. Custom
 * actions use it to run tools as that account.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;

namespace ValmeVel.Common
{
    public static class BrarezaServiceAccount
    {
        public const string RegistryKeyPath = @"SOFTWARE\Brareza\NS";
        public const string UserNameValue = "ServiceAccountUserName";
        public const string PasswordValue = "ServiceAccountPassword";

        /// <summary>
        /// Reads the account from HKLM\SOFTWARE\Brareza\NS and hands the user name and the
        /// decrypted password to action. Values may keep the registry's trailing NUL characters.
        /// A missing key or value is logged and thrown, so the action never runs without the
        /// account.
        /// </summary>
        public static void ReadCredentialsFromRegistryAndPerformAction(Action<string, string> action, Action<string> logger)
        {
            string userName;
            string encryptedPassword;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
            {
                userName = key == null ? null : key.GetValue(UserNameValue) as string;
                encryptedPassword = key == null ? null : key.GetValue(PasswordValue) as string;
            }

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(encryptedPassword))
            {
                string message = string.Format("The service account is not set in HKLM\\{0} ({1}, {2}).", RegistryKeyPath, UserNameValue, PasswordValue);
                logger(message);
                throw new ApplicationException(message);
            }

            logger(string.Format("Read the service account '{0}' from the registry.", userName.TrimEnd('\u0000')));
            SecureString password = new EncryptionUtil().Decrypt(encryptedPassword.TrimEnd('\u0000'));
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                action(userName, Marshal.PtrToStringUni(buffer));
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }
    }
}
