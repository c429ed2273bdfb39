/*
 * Parses text as a double, turning commas into dots first, so "3,5" and "3.5" both give 3.5.
 */
#region using

using System.Globalization;

#endregion

namespace TelvoNex
{
    public static class PlainTypeConverters
    {
        public static double StringToDouble(string str)
        {
            str = str.Replace(',', '.');
            return double.Parse(str, CultureInfo.InvariantCulture);
        }
    }
}
