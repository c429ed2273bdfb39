namespace Galvetix.Base.Utils
{
    public static class StringExtension
    {
        /// <summary>
        /// string.Format with the string as the format.
        /// </summary>
        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string ToLowerOrNull(this string value)
        {
            return value == null ? null : value.ToLower();
        }
    }
}
