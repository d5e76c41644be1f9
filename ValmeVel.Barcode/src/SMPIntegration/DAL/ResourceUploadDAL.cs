/*
 * Checks on what the resource pages pass to the resource queries.
 */
using System;
using System.Globalization;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public static partial class ResourceUploadDAL
    {
        /// <summary>
        /// Throws ArgumentException for a culture name that is not a known culture, before it
        /// reaches a query.
        /// </summary>
        public static void ValidateCulture(string culture)
        {
            try
            {
                CultureInfo.GetCultureInfo(culture);
            }
            catch (CultureNotFoundException ex)
            {
                throw new ArgumentException(string.Format("'{0}' is not a valid culture name.", culture), "culture", ex);
            }
        }
    }
}
