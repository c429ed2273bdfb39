/*
 * Converts raw values to a requested type and reads nested property paths. ConvertoToRequiredType
 * transforms only string inputs; any other value passes through unchanged even when its type
 * differs. Any conversion failure is rethrown as a BusinessException. GetPropertyValue walks a
 * dotted path in which each segment may carry one [n] index, and returns null as soon as a step is
 * null or has no matching property.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Globalization;
using Galvetix.Base.Exceptions;
using System.Linq.Expressions;

namespace Galvetix.Base.Utils
{
    public class ObjectUtils
    {
        public static object ConvertoToRequiredType(System.Type type, object value)
        {
            try
            {
                Type t = value.GetType();

                if (t == type)
                    return value;
                if (t == typeof(string))
                {


                    var valueString = value.ToString();
                    var underlyingType = Nullable.GetUnderlyingType(type);

                    var isNullable = underlyingType != null;

                    if (!isNullable)
                        underlyingType = type;

                    // For a nullable target, empty text gives null. A non-nullable numeric target
                    // with empty text reaches ChangeType and fails.
                    if (isNullable && valueString.IsNullOrEmpty())
                        return null;

                    // Any text other than "true" in some letter case gives false, so "1" and "yes"
                    // both give false.
                    if (underlyingType == typeof(bool))
                        return valueString.ToLowerOrNull() == "true";

                    if (underlyingType.IsEnum)
                    {
                        // Enums are expected as numeric text. "2" gives the member with value 2
                        // even if no member has that value, and a name like "Red" fails int.Parse
                        // and ends in a BusinessException.
                        var intValue = int.Parse(valueString);
                        return Enum.ToObject(underlyingType, intValue);
                    }

                    // With InvariantCulture, "1.5" parses as one and a half whatever the thread
                    // culture is.
                    return Convert.ChangeType(valueString, underlyingType, CultureInfo.InvariantCulture);
                }

                // A non-string value of another type comes back unchanged, for example an int for
                // a long target. The generic overload's cast then throws InvalidCastException
                // outside this try.
                return value;
            }
            catch (Exception e)
            {
                throw new BusinessException("Cannot convert {1} to type {2}. {0}", e, value, type.Name);
            }
        }

        public static T ConvertoToRequiredType<T>(object value)
        {
            Type t = typeof(T);

            return (T)ConvertoToRequiredType(t, value);
        }



        public static object GetPropertyValue(object srcobj, string propertyName)
        {
            if (srcobj == null)
                return null;
            object returnobj = srcobj;

            // For "Orders[1].Customer.Name" the segments are "Orders[1]", "Customer" and "Name".
            string[] properties = propertyName.Split('.');
            foreach (string s in properties)
            {
                if (returnobj == null) return null;
                if (!s.Contains("["))
                {
                    PropertyInfo p1 = returnobj.GetType().GetProperty(s);
                    if (p1 == null) return null;
                    returnobj = p1.GetValue(returnobj, null);
                }
                else
                {
                    // For "Items[2]", '[' is at position 5, so index is 6, s1 is "Items" and the
                    // number text is Substring(6, 1), which is "2". This assumes the segment ends
                    // with ']'.
                    int index = s.IndexOf("[", StringComparison.Ordinal) + 1;
                    string s1 = s.Substring(0, index - 1);
                    int index1 = (int.Parse(s.Substring(index, (s.Length - index) - 1)));

                    PropertyInfo p1 = returnobj.GetType().GetProperty(s1);
                    if (p1 == null) return null;
                    var value = p1.GetValue(returnobj, null);
                    if (value == null) return null;
                    if (value.GetType().IsArray)
                    {

                        Array p2 = (value as Array);
                        // An index outside the array or list throws rather than giving null.
                        returnobj = p2.GetValue(index1);
                    }
                    else
                    {
                        // A value that is neither array nor IList gives null.
                        System.Collections.IList list = value as System.Collections.IList;
                        if (list != null)
                        {
                            returnobj = list[index1];
                        }
                        else return null;
                    }


                }

            }
            return returnobj;
        }


        /// <summary>
        /// Only a direct member access is accepted, and only its last name is returned: () =&gt;
        /// a.B.C gives "C". Fields are accepted as well as properties.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            MemberExpression me = propertyLambda.Body as MemberExpression;

            if (me == null)
            {
                throw new ArgumentException(
                    "You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
            }

            string propertyname = me.Member.Name;
            return propertyname;
        }
    }


}
