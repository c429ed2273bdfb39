using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galvetix.Base.Validation
{
    /// <summary>
    /// The predicates behind the fluent validators. Rules taking allowNull pass null or empty text
    /// when it is true and fail it otherwise; range bounds are inclusive and only checked when
    /// their flag is set.
    /// </summary>
    public static class ValidationRules
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool StreamIsValid(Stream stream, FileExtention[] fileTypes)
        {
            return stream != null && FileValidator.IsValidFile(stream, fileTypes);
        }

        public static bool IsNotEmpty(string value)
        {
            // Whitespace counts as content, so "  " passes.
            return !string.IsNullOrEmpty(value);
        }

        public static bool AreEqual<T>(T value, T other)
        {
            // object.Equals treats two nulls as equal.
            return Equals(value, other);
        }

        public static bool AreNotEqual<T>(T value, T other)
        {
            return !Equals(value, other);
        }

        public static bool IsDate(string value)
        {
            DateTime date;
            // Parsing uses the current culture, so the same text may pass on one machine and fail
            // on another.
            return DateTime.TryParse(value, out date);
        }

        public static bool IsStringLengthMatch(string value, bool allowNull, bool checkMinLength, bool checkMaxLength, int minLength, int maxLength)
        {
            // Empty text returns allowNull before any length check, so minLength never applies to
            // it.
            if (string.IsNullOrEmpty(value)) return allowNull;
            return IsBetween(value.Length, checkMinLength, checkMaxLength, minLength, maxLength);
        }

        /// <summary>
        /// The whole text must match the expression.
        /// </summary>
        public static bool IsStringRegExMatch(string value, bool allowNull, string regEx)
        {
            if (string.IsNullOrEmpty(value)) return allowNull;
            var match = Regex.Match(value, regEx);
            // Regex.Match returns the leftmost first match, which must cover the whole text:
            // pattern "a|ab" on "ab" matches "a" of length 1, so the result is false.
            return match.Success && match.Index == 0 && match.Length == value.Length;
        }

        /// <summary>
        /// Some part of the text must match the pattern; anchor it to test the whole text.
        /// </summary>
        public static bool IsMatchRegEx(string value, bool allowNull, string regExPattern)
        {
            if (string.IsNullOrEmpty(value)) return allowNull;
            return Regex.IsMatch(value, regExPattern);
        }

        public static bool IsNumeric(string value)
        {
            double number;
            // Uses the current culture and accepts exponents, so "1e3" passes.
            return double.TryParse(value, out number);
        }

        public static bool IsNumericWithinRange(string value, bool checkMinBound, bool checkMaxBound, double min, double max)
        {
            double number;
            return double.TryParse(value, out number) && IsNumericWithinRange(number, checkMinBound, checkMaxBound, min, max);
        }

        public static bool IsNumericWithinRange(double value, bool checkMinBound, bool checkMaxBound, double min, double max)
        {
            // Bounds are inclusive; NaN fails any bound that is checked and passes when neither
            // is.
            return (!checkMinBound || value >= min) && (!checkMaxBound || value <= max);
        }

        public static bool IsAlpha(string value, bool allowNull)
        {
            if (string.IsNullOrEmpty(value)) return allowNull;
            // char.IsLetter accepts letters of any script, such as "ąž"; digits and spaces fail.
            return value.All(char.IsLetter);
        }

        public static bool IsAlphaNumeric(string value, bool allowNull)
        {
            if (string.IsNullOrEmpty(value)) return allowNull;
            return value.All(char.IsLetterOrDigit);
        }

        public static bool IsDateWithinRange(string value, bool checkMinBound, bool checkMaxBound, DateTime minDate, DateTime maxDate)
        {
            DateTime date;
            return DateTime.TryParse(value, out date) && IsDateWithinRange(date, checkMinBound, checkMaxBound, minDate, maxDate);
        }

        public static bool IsDateWithinRange(DateTime value, bool checkMinBound, bool checkMaxBound, DateTime minDate, DateTime maxDate)
        {
            return (!checkMinBound || value >= minDate) && (!checkMaxBound || value <= maxDate);
        }

        /// <summary>
        /// A time within one day, such as "13:45".
        /// </summary>
        public static bool IsTimeOfDay(string value)
        {
            TimeSpan time;
            // TimeSpan.TryParse also accepts "-01:00" and day values such as "1.02:00", so the
            // range check keeps only 0 up to but not including 24 hours.
            return TimeSpan.TryParse(value, out time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1);
        }

        public static bool IsTimeOfDayWithinRange(string value, bool checkMinBound, bool checkMaxBound, TimeSpan min, TimeSpan max)
        {
            if (!IsTimeOfDay(value)) return false;
            // Parse cannot fail here because IsTimeOfDay has just succeeded on the same text.
            var time = TimeSpan.Parse(value);
            return (!checkMinBound || time >= min) && (!checkMaxBound || time <= max);
        }

        public static bool IsEmail(string value, bool allowNull)
        {
            if (string.IsNullOrEmpty(value)) return allowNull;
            return EmailRegex.IsMatch(value);
        }

        /// <summary>
        /// An absolute http or https address.
        /// </summary>
        public static bool IsUrl(string value, bool allowNull)
        {
            if (string.IsNullOrEmpty(value)) return allowNull;
            Uri uri;
            return Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsBetween(int value, bool checkMinLength, bool checkMaxLength, int minLength, int maxLength)
        {
            return (!checkMinLength || value >= minLength) && (!checkMaxLength || value <= maxLength);
        }

        /// <summary>
        /// value is a size in bytes, the bounds are in kilobytes.
        /// </summary>
        public static bool IsSizeBetween(int value, bool checkMinLength, bool checkMaxLength, int minKilobytes, int maxKilobytes)
        {
            // Multiplying by 1024L makes the product long, so large bounds do not overflow int: 3
            // 000 000 KB is 3 072 000 000 bytes, above int.MaxValue.
            return (!checkMinLength || value >= minKilobytes * 1024L) && (!checkMaxLength || value <= maxKilobytes * 1024L);
        }
    }
}
