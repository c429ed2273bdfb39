using System;
using System.Globalization;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public static class ConvertHelper
    {
        /// <summary>
        /// Convert the return value of form post to the property type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object ConvertoToRequiredType(Type type, object value)
        {
            // A null value throws at GetType. Every failure is rethrown as a plain Exception
            // carrying the original message and the original's own inner exception.
            try
            {
                var sourceType = value.GetType();

                if (sourceType == type)
                {
                    return value;
                }

                if (sourceType == typeof (string))
                {
                    var stringValue = value.ToString();

                    var underLyingType = Nullable.GetUnderlyingType(type);
                    var isUnderLyingType = underLyingType != null;

                    if (!isUnderLyingType)
                        underLyingType = type;

                    // Nullable targets turn a null or empty string into null. A non-nullable
                    // target with an empty string fails in ChangeType.
                    if (isUnderLyingType && stringValue.IsNullOrEmpty())
                    {
                        // it's nullable and string is null or empty
                        return null;
                    }

                    // Only a string whose first comma-separated part lowers to exactly "true" gives
                    // true; "true,false" gives true.
                    if (underLyingType == typeof (bool))
                    {
                        // form post return "true,false" as value so it is a string not bool value!!
                        return (stringValue.Split(',')[0].ToLowerOrNull() == "true");
                    }

                    if (underLyingType.IsEnum)
                    {
                        // The string must be the numeric value, not a member name, and is not
                        // checked against declared members.
                        var enumVal = int.Parse(stringValue);
                        return Enum.ToObject(underLyingType, enumVal);
                    }

                    // Invariant culture, so "1.5" parses the same under any thread culture.
                    return Convert.ChangeType(stringValue, underLyingType, CultureInfo.InvariantCulture);
                }

                // Non-string values of another type come back unchanged. The generic overload then
                // fails its cast, for example on a boxed int requested as long.
                return value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        public static T ConvertoToRequiredType<T>(object value)
        {
            var type = typeof (T);
            return (T) ConvertoToRequiredType(type, value);
        }
    }
}
