/*
 * Provides list helpers that make adds and removes idempotent, throw instead of returning -1, and
 * replace null collections with empty ones or a zero count. Membership checks use List.Contains,
 * which relies on the default equality of T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Galvetix.Base.Utils
{
    public static class ListExtensions
    {
        public static int FindIndexOrThrow<T>(this List<T> collection, Predicate<T> match)
        {
            int index = collection.FindIndex(match);

            if (index == -1)
            {
                throw new InvalidOperationException("No element satisfies the condition in predicate");
            }

            return index;
        }

        /// <summary>
        /// Each add scans the whole list, so adding m values to n items costs about n times m
        /// comparisons. Duplicates within the added values are kept once: adding [1,1,2] to [2]
        /// gives [2,1].
        /// </summary>
        public static void AddIfNotExits<T>(this List<T> collection, T value)
        {
            if (!collection.Contains(value))
                collection.Add(value);

        }

        public static void AddRangeIfNotExists<T>(this List<T> collection, IEnumerable<T> values)
        {
            foreach (T value in values)
                collection.AddIfNotExits(value);
        }

        public static void RemoveIfExits<T>(this List<T> collection, T value)
        {
            if (collection.Contains(value))
                collection.Remove(value);
        }

        public static void RemoveAllIfExits<T>(this List<T> collection, T value)
        {
            // Each pass rescans from the start and removes one copy. For example, [1,2,1] with
            // value 1 becomes [2].
            while (collection.Contains(value))
                collection.Remove(value);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException on an empty list.
        /// </summary>
        public static void RemoveLast<T>(this List<T> collection)
        {
            collection.RemoveAt(collection.Count - 1);
        }

        public static bool IsNullOrEmpty<T>(this IList<T> collection)
        {
            if (collection == null || collection.Count == 0)
                return true;
            return false;
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            // Any() starts enumerating the sequence, so a lazy sequence does some work to answer.
            if (collection == null || !collection.Any())
                return true;
            return false;
        }

        /// <summary>
        /// A non-null list is returned as the same instance, so adding to the result changes the
        /// caller's list. A null input gives a new list that is not linked to anything.
        /// </summary>
        public static List<T> ListOrEmpty<T>(this List<T> collection)
        {
            if (collection == null)
                return new List<T>();
            return collection;
        }

        public static IList<T> ListOrEmpty<T>(this IList<T> collection)
        {
            if (collection == null)
                return new List<T>();
            return collection;
        }

        public static ICollection<T> ListOrEmpty<T>(this ICollection<T> collection)
        {
            if (collection == null)
                return new List<T>();
            return collection;
        }

        public static IEnumerable<T> ListOrEmpty<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
                return new List<T>();
            return collection;
        }

        public static int GetLengthOrZero<T>(this IList<T> collection)
        {
            // A null list gives 0.
            if (collection.IsNullOrEmpty())
                return 0;

            return collection.Count;
        }
    }
}
