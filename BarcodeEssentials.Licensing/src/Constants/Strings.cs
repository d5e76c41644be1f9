/*
 * Holds the shared web folder path for the licensing pages.
 */
namespace BarcodeEssentials.Licensing.Constants
{
    internal static class Strings
    {
        public static string ApplicationUrl => "/Brareza/BarcodeEssentials/";
    }
}
