/*
 * Provides extension methods for enum values. The membership tests compare values through ToInt,
 * so they work only when the enum's underlying type is int. Display text comes from a
 * DescriptionAttribute on the enum member and falls back to the member name when there is none.
 * ToEnum turns a member name into a nullable enum. Each nullable overload unwraps its value and
 * calls the non-nullable overload, answering false or an empty string when the value is null.
 */
namespace Galvetix.Base.Utils
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    using Galvetix.Base.Exceptions;

    public static class EnumExtensions
    {
        #region IN extensions, used for LINQ queries

        #region or values

        /// <summary>
        /// Returns true when any element of inValues has the same int value as value. A null or
        /// empty inValues gives false.
        /// </summary>
        public static bool In<TEnumType>(this TEnumType value, params TEnumType[] inValues)
            where TEnumType : struct
        {
            if (!inValues.IsNullOrEmpty())
                return inValues.Any(inValue => ToInt(inValue) == ToInt(value));
            return false;
        }

        public static bool In<TEnumType>(this TEnumType? value, params TEnumType[] inValues)
            where TEnumType : struct
        {
            // A null value is never "in" the list, so it gives false whatever inValues holds.
            if (value.HasValue)
            {
                TEnumType val = (TEnumType)value;
                return val.In(inValues);
            }

            return false;
        }

        public static bool NotIn<TEnumType>(this TEnumType? value, params TEnumType[] inValues)
            where TEnumType : struct
        {
            // Because In answers false for null, a null value counts as not in the list and gives
            // true.
            return !value.In(inValues);
        }

        #endregion

        #region not in values

        public static bool NotIn<TEnumType>(this TEnumType value, params TEnumType[] inValues)
            where TEnumType : struct
        {
            return !value.In(inValues);
        }
        #endregion

        #endregion


        #region ToInt extension

        public static int ToInt<TEnumType>(TEnumType value)
            where TEnumType : struct
        {
            try
            {
                // Unboxing a boxed enum to int succeeds only when its underlying type is int.
                // Enums based on byte, long or another type throw InvalidCastException here, which
                // the catch wraps in ArgumentException.
                return (int)(object)value;
            }
            catch (Exception e)
            {
                throw new ArgumentException(
                    string.Format(
                        "Can not convert type '{0}' to an int. If you want to use EnumExtensions then change enum underlying type to int",
                        typeof(TEnumType).Name),
                    e);
            }
        }

        #endregion

        #region ToLocalizedString

        public static string ToLocalizedString<TEnum>(this TEnum? value)
            where TEnum : struct
        {
            if (value != null)
                return ((TEnum)value).ToLocalizedString();
            // A null value gives an empty string rather than null.
            return "";
        }

        public static string ToLocalizedString<TEnum>(this TEnum value)
            where TEnum : struct
        {
            return value.GetDescription();
        }

        #endregion

        public static string DescriptionAttr<T>(this T source)
        {
            // ToString must name a field of the value's type, as a single defined enum member
            // does. Attributes are read from that field without looking at inherited ones.
            FieldInfo fi = source.GetType().GetField(source.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }

        private static string GetDescription(this object value)
        {
            // This is the same lookup as DescriptionAttr, but on the boxed value. Only the
            // ToLocalizedString overload uses it.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return (attributes.Length > 0) ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// The name must match a member, with letter case ignored when ignoreCase is true;
        /// an unknown name gives null.
        /// </summary>
        public static TEnum? ToEnum<TEnum>(this string strValue, bool ignoreCase = true)
            where TEnum : struct
        {
            // Names are checked before Enum.Parse runs, so an unknown name gives null instead of
            // an exception. The comparison mode follows ignoreCase, so the check and Parse agree.
            // Numeric text such as "1" matches no name, so it gives null even though Parse would
            // accept it. A null strValue also gives null.
            if (Enum.GetNames(typeof(TEnum)).Any(name => string.Equals(name, strValue,
                    ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)))
                return (TEnum)Enum.Parse(typeof(TEnum), strValue, ignoreCase);

            return null;
        }
    }
}
