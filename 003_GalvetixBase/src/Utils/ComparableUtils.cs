using System;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public class ComparableUtils
    {
    }

    public static class ComparableExtension
    {
        /// <summary>
        /// Returns true if both values are null or if the comparer has a value of 0
        /// </summary>
        /// <typeparam name="T">an IComparable type</typeparam>
        /// <returns>True if both values are null or if the comparer has a value of 0 otherwise false</returns>
        public static bool Compare<T>(this T value, T value2) where T : System.IComparable<T>
        {
            // For value types T both null checks are always false, and the comparison goes
            // straight to CompareTo.
            if (value == null && value2 == null)
                return true;
            if (value == null || value2 == null)
                return false;

            // Equality is CompareTo == 0, not Equals. So 1.0m and 1.00m are equal, and strings
            // compare culture-sensitively.
            return (value.CompareTo(value2) == 0) ? true : false;
        }

        /// <summary>
        /// Returns true if both values are null or if the comparer has a value of 0
        /// </summary>
        /// <typeparam name="T">an IComparable type</typeparam>
        /// <returns>True if both values are null or if the comparer has a value of 0 otherwise false</returns>
        public static bool Compare<T>(this Nullable<T> value, Nullable<T> value2) where T : struct, IComparable<T>
        {
            // Two nulls are equal; a null against a value is not.
            if (!value.HasValue && !value2.HasValue)
                return true;
            if (!value.HasValue || !value2.HasValue)
                return false;
            return (value.Value.CompareTo(value2.Value) == 0) ? true : false;
        }
    }
}
