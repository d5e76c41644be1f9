/*
 * Translates interface strings between en-US and the culture built from Program.Culture by going
 * through resource keys. A string is matched by value in one culture's resource set to find its
 * key, and that key is then read in the other culture. TranslateToCurrentLangString goes from
 * English to the device language, and TranslateBackToEnglish goes the other way. Both return the
 * input untouched when the current culture equals en-US. Each lookup builds its own
 * ResourceManager over the application's Resources, so no state is shared between calls.
 */
using System;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Collections;


namespace Brareza.Barcoder
{
    /// <summary>
    /// This class is used to do localization time translation of strings. 
    /// All the strings defined in the application directly pass through the method 
    /// </summary>
    public class StringResourceTranslationUtil
    {
        /// <summary>
        /// Returns the String Name for the string "str" relative to the cultureInfo
        /// e.g: Consider the worlds "New Location" in FR(fr-FR)
        /// New Emplacement Value
        /// New_Location_Caption Key
        /// This function would accept the Value as the parameter and would return the Key as the return parameter
        /// </summary>
        /// <param name="value"></param>
        /// <param name="CultureInfo"></param>
        /// <returns></returns>
        static string GetResourceStringRefByValue(string value, CultureInfo CultureInfo)
        {

            // Null or empty input yields an empty string without touching resources, which in turn
            // makes GetResourceValueFormCultureByStringRef return empty.
            if (!String.IsNullOrEmpty(value))
            {
                ResourceManager resourceManager = new ResourceManager("Brareza.Barcoder.Properties.Resources", typeof(Brareza.Barcoder.Properties.Resources).Assembly);
                // Both createIfNotExists and tryParents are true, so a culture with no satellite
                // resources falls back to its parent and finally to the neutral resources.
                ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo, true, true);
                foreach (object o in resourceSet)
                {
                    if (o is DictionaryEntry)
                    {
                        DictionaryEntry d = (DictionaryEntry)o;
                        // Matching is an exact, case-sensitive comparison of the whole value; when
                        // several keys share the same text, the first entry the enumeration yields
                        // wins.
                        if (d.Value.ToString() == value)
                        {
                            return d.Key.ToString();
                        }

                    }
                }
                // No entry carries this text, so the key is empty and the caller's second lookup
                // also returns empty.
                return "";
            }
            else
            {
                return "";
            }
        }



        public static string TranslateToCurrentLangString(string str)
        {
            // we should always look up for strings in a from en-US to the current culture it is localized in
            CultureInfo cultureInfo = new CultureInfo("en-US");
            CultureInfo currentCultureInfo = new CultureInfo(Program.Culture);
            //Since the string is logged from the codebase in en-US (since it is in the immediate window),
            //we need to bring it to the current culture that it is in.
            if (!cultureInfo.Equals(currentCultureInfo))
            {
                // This works in two steps: find the key whose en-US value equals str, then read
                // that key in the current culture. A string with no en-US match comes back empty.
                return GetResourceValueFormCultureByStringRef(GetResourceStringRefByValue(str, cultureInfo), currentCultureInfo);
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// This function is a reverse implementation of the function TranslateToCurrentLangString
        /// we should always look ups for strings to be written to resource strings into the root/en-US resource
        /// <c>Example<\c>
        /// In Italisn (it-IT)
        /// CONNETTERSI AL SERVER is here !
        /// if we are going to write this to disk we need to convert it to the en-US version " CONNECTING TO SERVER "
        /// Similarily insted of CONNETTERSI AL SERVER if it were CONNECTING TO SERVER,
        /// we need it to be left as it is
        /// </summary>
        public static string TranslateBackToEnglish(string str)
        {
            CultureInfo cultureInfo = new CultureInfo("en-US");
            CultureInfo currentCultureInfo = new CultureInfo(Program.Culture);
            // The direction is reversed from TranslateToCurrentLangString: the key is found by
            // value in the current culture and read back from en-US.
            if (!cultureInfo.Equals(currentCultureInfo))
            {
                //Need to be Returned into the root resource
                string resourceRef = GetResourceStringRefByValue(str, currentCultureInfo);
                return String.IsNullOrEmpty(resourceRef) ? (str ?? "") : GetResourceValueFormCultureByStringRef(resourceRef, cultureInfo);
            }
            else
            {
                return str;
            }
        }

        static string GetResourceValueFormCultureByStringRef(string StringRef, CultureInfo cultureInfo)
        {
            if (!String.IsNullOrEmpty(StringRef))
            {
                ResourceManager manager = new ResourceManager("Brareza.Barcoder.Properties.Resources", typeof(Brareza.Barcoder.Properties.Resources).Assembly);
                // GetString also follows the parent-culture fallback; a key with no entry anywhere
                // yields null rather than an empty string.
                return manager.GetString(StringRef, cultureInfo);
            }
            else
            {
                return "";
            }
        }
    }
}
