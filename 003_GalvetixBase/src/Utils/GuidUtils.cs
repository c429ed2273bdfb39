/*
 * Lets a Guid be tested against Guid.Empty, since a Guid value itself cannot be null.
 */
using System;

namespace Galvetix.Base.Utils
{
    public class GuidUtils
    {
    }

    public static class GuidExtension
    {
        public static bool IsNullOrEmpty(this Guid value)
        {
            return value == Guid.Empty;

        }
    }
}
