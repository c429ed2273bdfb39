/*
 * Reads and writes public instance properties by reflection, looked up either by name or by
 * PropertyInfo. A name with no matching property is ignored on write and read as null. The typed
 * getters turn null into default(T) and otherwise cast directly, so a value of another type throws
 * InvalidCastException; for example, a boxed int read as long fails.
 */
using System.Reflection;

namespace Galvetix.Base.Utils
{
    public static class ObjectExtensions
    {
        public static void SetPropertyValue(this object target, string property, object value)
        {
            // GetProperty matches public properties only and compares the name with case
            // significant.
            var propertyInfo = target.GetType().GetProperty(property);

            if (propertyInfo != null)
                propertyInfo.SetValue(target, value);
        }

        public static object GetPropertyValue(this object src, string property)
        {
            var propertyInfo = src.GetType().GetProperty(property);

            return propertyInfo != null ? propertyInfo.GetValue(src, null) : null;
        }

        public static T GetPropertyValue<T>(this object obj, string property)
        {
            object value = obj.GetPropertyValue(property);

            if (value == null)
            {
                // For a value-type T, a null result becomes 0 or false and cannot be told apart
                // from a stored zero.
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        public static object GetPropertyValue(this object src, PropertyInfo propertyInfo)
        {
            return propertyInfo != null ? propertyInfo.GetValue(src, null) : null;
        }

        public static T GetPropertyValue<T>(this object obj, PropertyInfo propertyInfo)
        {
            object value = obj.GetPropertyValue(propertyInfo);

            if (value == null)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }
    }
}
