using System;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    // Handy function to work with Bit Flags
    public static class FlagsUtils<TEnum> where TEnum : struct
    {
        /// <summary>
        /// Converts an enum value to an int
        /// YOU MUST declare your enum as Int32 !
        /// </summary>
        /// <param name="value">The enum value to convert</param>
        public static int ToInt(TEnum value)
        {
            // Check runs first, so a non-flags enum fails with Check's ArgumentException before
            // any cast.
            Check();

            try
            {
                // Works only for an int underlying type; other types fail the unboxing.
                return (int)(object)value;
            }
            catch (Exception e)
            {
                throw new ArgumentException(string.Format("Can not convert type '{0}' to an int. enum underlying type MUST be 'int'",typeof(TEnum).FullName), e);
            }
        }

        /// <summary>
        /// Converts an enum value to an int if it has a value
        /// </summary>
        /// <param name="value">The enum value to convert</param>
        public static int? ToInt(TEnum? value)
        {
            if (value.HasValue)
                return ToInt(value.Value);
            return null;
        }

        /// <summary>
        /// Converts an int to an enum value
        /// </summary>
        /// <param name="value">The int of an enum value to convert</param>
        public static TEnum FromInt(int value)
        {
            Check();
            // Not checked against declared members, so any int, including unnamed combinations,
            // becomes a TEnum.
            return (TEnum)(object)value;
        }

        /// <summary>
        /// Converts a nullable int to a nullable enum value
        /// </summary>
        /// <param name="value">The int of an enum value to convert</param>
        public static TEnum? FromInt(int? value)
        {
            if (value.HasValue)
                return FromInt(value.Value);
            return null;
        }

        // privates

        private static void Check()
        {
            // Runs reflection on every call and requires both an enum and [Flags] on it.
            var type = typeof(TEnum);

            // Check if it is an enum
            if(type.IsEnum == false)
            {
                throw new ArgumentException("'{0}' not an enum".FormatString(typeof(TEnum).FullName));
            }

            // Check if bitflags
            var atts = Attribute.GetCustomAttribute(type, typeof(FlagsAttribute));

            if(atts == null || atts is FlagsAttribute == false)
            {
                throw new ArgumentException("'{0}' not a bitflag enum".FormatString(typeof(TEnum).FullName));
            }
        }
    }
}
