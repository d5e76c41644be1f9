using System.Text.RegularExpressions;

namespace ValmeVel.Common
{   
    public class ServerIDValidator
    {
        private const int StringLength = 36;
        /// <summary>
        /// Checks whether input string contains only alpha-numeric characters(valid ServerID should contain only alpha-numeric characters)
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns>True if input string contains only alpha-numeric characters, false otherwise</returns>
        private static bool  IsAlphaNumeric(string s)
        {
            Regex rg = new Regex("^[a-zA-Z0-9]*$");
            if (rg.IsMatch(s))
                return true;

            return false;
        }

        /// <summary>
        /// Checks ServerID format and validity
        /// </summary>
        /// <param name="id">ServerID string</param>
        /// <returns>ServerIDFormatCheckResults enum containing result of ServerID validation process</returns>
        public ServerIDCheckResults ServerIDFormatCheck(string id)
        {
            id = id.RemoveNoiseCharsFromCodes();
            int idLength = id.Length;
            if (idLength != StringLength  || !IsAlphaNumeric(id))
                return ServerIDCheckResults.InvalidFormat;
            try
            {
                string checkSum = id.Substring(idLength - 4, 4);
                string subStrToCheck = id.Substring(0, id.Length - checkSum.Length);
                string strSign = PickSignFromString(subStrToCheck);
                if (checkSum != strSign)
                    return ServerIDCheckResults.InvalidCheckSum;
                return ServerIDCheckResults.OK;
            }
            catch
            {
                return ServerIDCheckResults.InvalidFormat;
            }
        }
        
        public static bool ValidateServerIDFormat(string id)
        {     
             var validator = new ServerIDValidator();
            if (validator.ServerIDFormatCheck(id) != ServerIDCheckResults.OK)
                return false;
            return true;           
        }


        /// <summary>
        /// Creates sign string for ServerID string inputed.
        /// </summary>
        /// <param name="id">ServerID string</param>
        /// <returns></returns>
        public static string PickSignFromString(string id)
        {
            int idLength = id.Length;
            string strSign;
            strSign = id[0].ToString() + id[1].ToString() + id[idLength - 2].ToString() + id[idLength - 1].ToString() ;
            return strSign;
        }
    }
}
