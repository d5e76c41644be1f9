/*
 * Stands in for the platform's install facts (Brareza.NS.Installation.InstallationHelper): the
 * folder the platform is installed in, from the appSetting "Brareza.InstallPath", else Brareza
 * under the temp folder (the folder the event log stand-in also uses).
 */
using System.Configuration;
using System.IO;

namespace Brareza.NS.Installation
{
    public static class InstallationHelper
    {
        public static string InstallPath
        {
            get
            {
                string path = ConfigurationManager.AppSettings["Brareza.InstallPath"];
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "Brareza") : path;
            }
        }
    }
}
