/*
 * Joins the message of an exception and those of its inner exceptions into one text, outer message
 * first, each followed by a newline. The depth is capped: the recursion starts at 10 and stops
 * once the count falls below zero, so at most 11 messages appear. ExceptionUtils itself is empty.
 */
namespace Galvetix.Base.Utils
{
    using System;

    using Galvetix.Base.Exceptions;

    public class ExceptionUtils
    {
    }

    public static class ExceptionExtension
    {
        public static string GetFullErrorMessage(this Exception exception)
        {
            return GetFullErrorMessage(exception, 10);
        }

        static string GetFullErrorMessage(this Exception exception, int loopCount)
        {
            // A null exception ends the recursion at the innermost level.
            if (exception == null)
                return string.Empty;
            if (loopCount < 0)
                return string.Empty;

            return StringExtension.FormatString("{0}{1}{2}", exception.Message, Environment.NewLine, GetFullErrorMessage(exception.InnerException, loopCount - 1));
        }
    }
}
