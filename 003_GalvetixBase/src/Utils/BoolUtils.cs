// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public class BoolUtils
    {
    }

    public static class NullableBoolExtension
    {
        /// <summary>
        /// Checks wheter the source nullable bool has value and is true
        /// </summary>
        /// <param name="value">nullable bool</param>
        /// <returns></returns>
        public static bool IsTrue(this bool? value)
        {
            // Null counts as false, so only a stored true gives true.
            return value.HasValue && value.Value;
        }
    }
}
