using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    /// <summary>
    /// Every conversion unboxes directly, so the enum's underlying type must be int.
    /// </summary>
    public static class EnumUtils<TEnumType> where TEnumType : struct
    {
        /// <summary>
        /// Converts an enum value to an int
        /// The enum underlying type must be int.
        /// </summary>
        /// <param name="value">The enum value to convert.</param>
        /// <returns></returns>
        public static int ToInt(TEnumType value)
        {
            try
            {
                // Unboxing a boxed enum as int works only when its underlying type is int.
                // Otherwise it throws InvalidCastException, which is rethrown as
                // ArgumentException.
                return (int)(object)value;
            }
            catch (Exception e)
            {
                throw new ArgumentException(string.Format("Can not convert type '{0}' to an int. If you want to use EnumHelper then change enum underlying type to int",typeof(TEnumType).Name), e);
            }
        }

        /// <summary>
        /// Converts an enum value to an int
        /// The enum underlying type must be int.
        /// </summary>
        /// <param name="value">The enum value to convert.</param>
        /// <returns></returns>
        public static int? ToInt(TEnumType? value)
        {
            if (!value.HasValue)
                return null;

            return ToInt(value.Value);
        }

        /// <summary>
        /// Converts an int to an enum value
        /// The enum underlying type must be int.
        /// </summary>
        /// <param name="intValue">The int of an enum value to convert.</param>
        /// <returns></returns>
        public static TEnumType? FromInt(int? intValue)
        {
            if (!intValue.HasValue)
                return null;

            return FromInt(intValue.Value);
        }

        /// <summary>
        /// Converts an int to an enum value
        /// The enum underlying type must be int.
        /// </summary>
        /// <param name="intValue">The int of an enum value to convert.</param>
        /// <returns></returns>
        public static TEnumType FromInt(int intValue)
        {
            var enumType = typeof(TEnumType);
            if (!enumType.IsEnum)
                throw new ArgumentException(String.Format("{0} is not an Enum.", enumType.Name));

            // Only declared values pass. A flag combination such as 3 for members 1 and 2 is
            // rejected unless 3 itself is declared. IsDefined also throws ArgumentException when
            // the underlying type is not int.
            if (!Enum.IsDefined(enumType, intValue))
                throw new ArgumentException(string.Format("Can not convert '{0}' to an Enum '{1}'.", intValue, enumType.Name));

            return (TEnumType)(object)intValue;
        }

        /// <summary>
        /// Converts an int to an enum value
        /// The enum underlying type must be int.
        /// </summary>
        /// <param name="intValue">The int of an enum value to convert.</param>
        /// <param name="defaultValue">The default enum value if intValue is invalid.</param>
        /// <returns></returns>
        public static TEnumType FromIntWithDefault(int intValue, TEnumType defaultValue)
        {
            var enumType = typeof(TEnumType);
            if (!enumType.IsEnum)
                throw new ArgumentException(String.Format("{0} is not an Enum.", enumType.Name));

            if (!Enum.IsDefined(enumType, intValue))
                return defaultValue;

            return (TEnumType)(object)intValue;
        }

        /// <summary>
        /// Converts an int to an enum value
        /// The enum underlying type must be int.
        /// </summary>
        /// <param name="intValue">The int of an enum value to convert.</param>
        /// <param name="defaultValue">The default enum value if intValue is invalid.</param>
        /// <returns></returns>
        public static TEnumType FromIntWithDefault(int? intValue, TEnumType defaultValue)
        {
            var enumType = typeof(TEnumType);
            if (!enumType.IsEnum)
                throw new ArgumentException(String.Format("{0} is not an Enum.", enumType.Name));

            // A null intValue returns defaultValue.
            if (!intValue.HasValue || !Enum.IsDefined(enumType, intValue.GetValueOrDefault()))
                return defaultValue;

            return (TEnumType)(object)intValue.GetValueOrDefault();
        }

        /// <summary>
        /// Converts the given enum values to ints, removing duplicates
        /// </summary>
        /// <param name="values">The enum array that may contain duplicates</param>
        /// <returns>An int array that doesn't contain any duplicates</returns>
        public static int[] ToInt(TEnumType[] values)
        {
            var items = new List<int>();
            // Keeps first-seen order, and the Contains check makes it quadratic in length. A null
            // array throws NullReferenceException.
            foreach(TEnumType value in values)
            {
                int valueToAdd = EnumUtils<TEnumType>.ToInt(value);
                if(!items.Contains(valueToAdd))
                    items.Add(valueToAdd);
            }
            return items.ToArray();
        }
    }
}
