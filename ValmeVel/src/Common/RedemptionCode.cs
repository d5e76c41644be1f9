/*
 * Parses and checks redemption codes made of a 16-character value optionally followed by a
 * 4-character checksum. Input is first passed through RemoveNoiseCharsFromCodes. A 16-character
 * result gets a computed checksum, while a 20-character result is split into the value and the
 * supplied checksum, which Validate compares with a recomputed one. The checksum is the value's
 * last two characters followed by its first two.
 */
using System;
using System.Data.SqlTypes;

namespace ValmeVel.Common
{
    public class RedemptionCode
    {
        /// <summary>
        /// Null throws ArgumentNullException and blank input throws ArgumentOutOfRangeException.
        /// The length test runs on the string left after RemoveNoiseCharsFromCodes.
        /// </summary>
        public RedemptionCode(string redemptionCode)
        {
            if (redemptionCode == null)
            {
                throw new ArgumentNullException("redemptionCode");
            }

            if (redemptionCode.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("redemptionCode", "Argument must not be an empty string");
            }

            redemptionCode = redemptionCode.RemoveNoiseCharsFromCodes();

            // The checksum is derived from the value itself, so Validate always succeeds for a
            // code built from 16 characters.
            if (redemptionCode.Length == 16)
            {
                this.Value = redemptionCode;
                this.Checksum = CreateChecksum(redemptionCode);
            }
            else if (redemptionCode.Length == 20)
            {
                // For "ABCDEFGHIJKLMNOPWXYZ", Value becomes "ABCDEFGHIJKLMNOP" and Checksum
                // becomes "WXYZ".
                int idLenth = redemptionCode.Length;
                this.Checksum = redemptionCode.Substring(idLenth - 4, 4);
                this.Value = redemptionCode.Substring(0, redemptionCode.Length - Checksum.Length);
            }
            else
            {
                throw new ArgumentOutOfRangeException("redemptionCode", "Argument must be either 16 or 20 characters in length");
            }
        }


        public String Value { get; internal set;}
        public String Checksum { get; internal set; }

        /// <summary>
        /// Recomputes the checksum from Value and compares it; a mismatch or any exception from
        /// CreateChecksum yields false. For example, Value "ABCDEFGHIJKLMNOP" needs Checksum
        /// "OPAB".
        /// </summary>
        public bool Validate()
        {
            try
            {
                string cs = RedemptionCode.CreateChecksum(this.Value);
                return Checksum == cs;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stricter than the constructor: only 20-character codes are accepted, so a supplied
        /// checksum is always present to compare.
        /// </summary>
        public static bool ValidateCheckSum(string redemptionCode)
        {

            if (redemptionCode == null)
            {
                throw new ArgumentNullException("redemptionCode");
            }

            if (redemptionCode.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("redemptionCode", "Argument must not be an empty string");
            }

            redemptionCode = redemptionCode.RemoveNoiseCharsFromCodes();

            if (redemptionCode.Length != 20)
            {
                throw new ArgumentOutOfRangeException("redemptionCode", "Argument must be 20 characters in length");
            }

           var red = new RedemptionCode(redemptionCode);
           return red.Validate();
        }

        /// <summary>
        /// Needs exactly 16 characters after noise removal. Trace for "ABCDEFGHIJKLMNOP": indexes
        /// 14 and 15 give "OP", indexes 0 and 1 give "AB", so the result is "OPAB".
        /// </summary>
        public static string CreateChecksum(string redemptionCode)
        {
            if (redemptionCode == null)
            {
                throw new ArgumentNullException("redemptionCode");
            }

            if (redemptionCode.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("redemptionCode", "Argument must not be an empty string");
            }


            redemptionCode = redemptionCode.RemoveNoiseCharsFromCodes();

            if (redemptionCode.Length != 16)
            {
                throw new ArgumentOutOfRangeException("redemptionCode", "Argument must be 16 characters in length");
            }

            int redLenth = redemptionCode.Length;
            string sign;
            sign = redemptionCode[redLenth - 2].ToString() + redemptionCode[redLenth - 1].ToString() + redemptionCode[0].ToString() + redemptionCode[1].ToString() ;
            return sign;

        }

        /// <summary>
        /// Gives the 20-character form, which the constructor splits back into the same Value and
        /// Checksum.
        /// </summary>
        public override string ToString()
        {
            return Value + Checksum;
        }
    }
}
