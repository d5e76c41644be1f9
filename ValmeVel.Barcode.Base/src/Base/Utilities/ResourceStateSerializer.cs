/*
 * Converts a resource state between its one-letter text (n, m or d) and its number (1, 2 or 3),
 * with empty text standing for 0.
 */
using System;

namespace ValmeVel.Barcode.Base.Utilities
{
    public class ResourceStateSerializer
    {
        private enum StateTextValues
        {
            n = 1,
            m = 2,
            d = 3
        }

        public static byte StringToByte(string state)
        {
            if (state.Length == 0)
                return 0;
            // Matching is by exact, case-sensitive enum name. "m" gives 2, while "M" or "2" throw.
            // A null state throws on Length.
            if (Enum.IsDefined(typeof(StateTextValues), state))
                return Convert.ToByte(Enum.Parse(typeof(StateTextValues), state));
            throw new ApplicationException(string.Format("Invalid state specified in xml document: State value = [{0}]",
                state));
        }

        public static string IntToString(int state)
        {
            if (state == 0)
                return string.Empty;
            // The inverse of StringToByte: 2 gives "m", and values below 0 or above 3 throw.
            if (state > 0 && state < 4)
                return ((StateTextValues) state).ToString();
            throw new ApplicationException(string.Format("Invalid State int specified\r\nState value: [{0}]", state));
        }
    }
}
