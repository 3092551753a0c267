using System;
using System.Globalization;

namespace RegTable.Model
{
    public static class HelperLib
    {
        /// <summary>
        /// Parses decimal text, or hex text after a "0x" prefix; false when it is neither.
        /// </summary>
        public static bool ParseNumberString(string text, out int value)
        {
            if (text != null && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
