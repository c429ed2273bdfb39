/*
 * Converts between a fixed list of font sizes and values about 4/3 larger. GetDocumentFontSizes
 * gives the lookup table, and GetFontSizeByDoubleDigit goes the other way by dividing by 1.33 and
 * rounding, so each table value maps back to its key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelvoNex
{
    public static class DocumentHelpers
    {
        /// <summary>
        /// Builds a new dictionary on each call. Values use the invariant culture so the separator
        /// is always a dot, as in "10.67", and whole numbers print without decimals, so 16d gives
        /// "16".
        /// </summary>
        public static Dictionary<string, string> GetDocumentFontSizes()
        {
            return new Dictionary<string, string>
                   {
                       {"8", 10.67.ToString(CultureInfo.InvariantCulture)},
                       {"9", 12d.ToString(CultureInfo.InvariantCulture)},
                       {"10", 13.34.ToString(CultureInfo.InvariantCulture)},
                       {"11", 14.67.ToString(CultureInfo.InvariantCulture)},
                       {"12", 16d.ToString(CultureInfo.InvariantCulture)},
                       {"14", 18.67.ToString(CultureInfo.InvariantCulture)},
                       {"16", 21.33.ToString(CultureInfo.InvariantCulture)},
                       {"18", 24d.ToString(CultureInfo.InvariantCulture)},
                       {"20", 26.67.ToString(CultureInfo.InvariantCulture)},
                       {"22", 29.33.ToString(CultureInfo.InvariantCulture)},
                       {"24", 32d.ToString(CultureInfo.InvariantCulture)},
                       {"26", 34.67.ToString(CultureInfo.InvariantCulture)},
                       {"28", 37.33.ToString(CultureInfo.InvariantCulture)},
                       {"36", 48d.ToString(CultureInfo.InvariantCulture)},
                       {"48", 64d.ToString(CultureInfo.InvariantCulture)},
                       {"72", 96d.ToString(CultureInfo.InvariantCulture)}
                   };
        }

        public static string GetFontSizeByDoubleDigit(double dig)
        {
            // Example: 18.67 / 1.33 = 14.04, which becomes "14". Math.Round with no mode uses
            // banker's rounding, so an exact .5 goes to the even whole number.
            var d = dig / 1.33;
            return Math.Round(d, 0).ToString(CultureInfo.InvariantCulture);
        }
    }
}
