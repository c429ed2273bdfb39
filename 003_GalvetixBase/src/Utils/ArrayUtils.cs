// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public class ArrayUtils
    {
    }

    public static class ArrayExtension
    {
        /// <summary>
        /// Check whether or not array is null or <see cref="System.Array.Length"/> == 0
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="array">target array</param>
        /// <returns>true if array is null or <see cref="System.Array.Length"/> == 0, otherwise false</returns>
        public static bool IsNullOrEmpty<T>(this T[] array)
        {
            // Length is never negative, so < 1 is the same as == 0.
            return array == null || array.Length < 1;
        }

        /// <summary>
        /// Replace target array with an empty array if array is null
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="array">target array</param>
        /// <returns>the target array itself, if it's not null. Otherwise, an empty array is returned.</returns>
        public static T[] SelfOrEmpty<T>(this T[] array)
        {
            // Allocates a new empty array on each call when array is null.
            return array ?? new T[] { };
        }

        /// <summary>
        /// Convert source array element into an object array
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="array">source array</param>
        /// <returns>an object array with the element of the source array</returns>
        public static object[] ToObjectArray<T>(this T[] array)
        {
            // Unlike SelfOrEmpty, null stays null here and does not become empty.
            if (array == null)
                return null;

            var length = GetLengthOrZero(array);
            var objectArray = new object[length];

            for (int i = 0; i < length; i++)
            {
                // Value-type elements are boxed, one object each.
                objectArray[i] = array[i];
            }

            return objectArray;
        }

        /// <summary>
        /// Gets the length of the source array, or zero if the array is null
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="array">source array</param>
        /// <returns>the length of the source array, or zero if the array is null</returns>
        public static int GetLengthOrZero<T>(this T[] array)
        {
            return array.IsNullOrEmpty() ? 0 : array.Length;
        }

        /// <summary>
        /// Is the collection null or has no items?
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <returns>The original array or new zero length array result.</returns>
        public static T[] ArrayOrEmpty<T>(this T[] collection)
        {
            // Same result as SelfOrEmpty.
            return collection ?? (new T[] { });
        }
    }
}
