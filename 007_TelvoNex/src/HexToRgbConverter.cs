/*
 * Parses color text, such as "#FF0000" or a named color, into a WPF Color.
 */
using System.Windows.Media;

namespace TelvoNex
{
    public static class HexToRgbConverter
    {
        public static Color Convert(string hex)
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }
    }
}
