/*
 * Treats zero as meaning "no id" for int and nullable int values, so a null int? also counts as
 * having no id. IsOneOf tests whether a value is in a list and gives false for a null or empty
 * list.
 */
using System;
using System.Linq;


namespace Galvetix.Base.Utils
{
    public class IntUtils
    {
    }

    public static class IntExtension
    {
        public static bool IdHasValue(this int item)
        {
            return !(item == 0);
        }

        public static bool IsOneOf(this int value, params int[] array)
        {
            if (array == null || array.Length == 0)
            {
                return false;
            }
            return array.Contains(value);
        }
    }

    public static class NullableIntExtension
    {
        public static bool IdHasValue(this int? item)
        {
            return item.GetValueOrDefault().IdHasValue();
        }
    }
}
