/*
 * Stands in for the platform's Windows Installer helper (Brareza.Common.MsiHelper). No Windows
 * Installer runs here: products are laid out under the platform's install folder, one folder per
 * product code.
 */
using System;
using System.IO;
using Brareza.NS.Installation;

namespace Brareza.Common
{
    public static class MsiHelper
    {
        public static string GetProductInstallationDirectory(Guid msiProductCode)
        {
            return Path.Combine(InstallationHelper.InstallPath, msiProductCode.ToString("B"));
        }
    }
}
