/*
 * Reads property names and dotted member paths from lambda expressions. A selector typed Func<T,
 * object> wraps a value-type property in a conversion node, so each method also looks through a
 * UnaryExpression to its operand. The full-name methods walk a chain of member accesses from the
 * outermost member inward and join the names with dots. GetPropertyValue compiles the lambda and
 * runs it.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.Generic;

namespace Galvetix.Base.Utils
{
    public static class ExpressionExtractor
    {
        /// <summary>
        /// Only a body that reads a property, possibly wrapped in a conversion, yields a name. For
        /// example, x =&gt; x.Age gives "Age".
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> selector)
        {
            PropertyInfo propInfo = null;

            if (selector.Body is MemberExpression)
            {
                propInfo = ((MemberExpression)selector.Body).Member as PropertyInfo;
            }
            else if (selector.Body is UnaryExpression)
            {
                Expression internalExpression = ((UnaryExpression)selector.Body).Operand;
                // The operand is cast directly, so a unary node whose operand is not a member
                // access throws InvalidCastException.
                propInfo = ((MemberExpression)internalExpression).Member as PropertyInfo;
            }

            return propInfo.Name;
        }

        /// <summary>
        /// Gives null when the body is neither a member access nor a conversion, or when the member
        /// is a field rather than a property.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T>(Expression<Func<T, object>> selector)
        {
            PropertyInfo propInfo = null;

            if (selector.Body is MemberExpression)
            {
                propInfo = ((MemberExpression)selector.Body).Member as PropertyInfo;
            }
            else if (selector.Body is UnaryExpression)
            {
                Expression internalExpression = ((UnaryExpression)selector.Body).Operand;
                propInfo = ((MemberExpression)internalExpression).Member as PropertyInfo;
            }

            return propInfo;
        }

        /// <summary>
        /// For x =&gt; x.Address.City the result is "Address.City". The walk stops at the parameter
        /// x because x is not a member access, so nothing has to be skipped. Any other body shape
        /// throws ApplicationException.
        /// </summary>
        public static string GetFullPropertyName<T, T1>(this Expression<Func<T, T1>> selector)
        {
            if (selector.Body is MemberExpression)
            {
                return GetFullMemberExpressionName(selector.Body as MemberExpression, false);
            }
            else if (selector.Body is UnaryExpression)
            {
                Expression internalExpression = ((UnaryExpression)selector.Body).Operand;
                if (internalExpression is MemberExpression)
                    return GetFullMemberExpressionName(internalExpression as MemberExpression, false);
            }

            throw new ApplicationException(string.Format("Can not extract expression name: {0}", selector));
        }

        public static string GetFullPropertyNameOrNull<T, T1>(Expression<Func<T, T1>> selector)
        {
            // A null selector gives null instead of the exception that GetFullPropertyName would
            // throw.
            if (selector == null)
                return null;

            return GetFullPropertyName(selector);
        }

        static string GetFullMemberExpressionName(MemberExpression mExpression, bool skipFirstNode)
        {
            List<string> nameSpaces = new List<string>();

            MemberExpression currentExp = mExpression;
            // Names are collected from the outermost member inward. For a.B.C the list becomes C,
            // B, a.
            while (!(null == currentExp))
            {
                nameSpaces.Add(currentExp.Member.Name);
                currentExp = currentExp.Expression as MemberExpression;
            }

            // The root-most name is the last one added, so removing it drops the variable the path
            // starts from.
            if (nameSpaces.Count > 0 && skipFirstNode)
                nameSpaces.RemoveAt(nameSpaces.Count - 1);

            nameSpaces.Reverse();

            string name = string.Join(".", nameSpaces.ToArray());

            return name;
        }

        public static T GetPropertyValue<T>(this Expression<Func<T>> exp)
        {
            // The lambda is compiled on every call, which costs far more than reading the value
            // directly.
            T val = (T)exp.Compile().DynamicInvoke();
            return val;
        }

        /// <summary>
        /// For () =&gt; order.Customer.Name the walk collects Name, Customer and order. Because
        /// order is itself a member access, skipFirstNode drops it, and the result is
        /// "Customer.Name".
        /// </summary>
        public static string GetFullPropertyName<T>(this Expression<Func<T>> propertyNameExp)
        {
            if (propertyNameExp.Body is UnaryExpression)
            {
                Expression expression = ((UnaryExpression)propertyNameExp.Body).Operand;
                if (expression is MemberExpression)
                    return GetFullMemberExpressionName(expression as MemberExpression, true);
            }
            else if (propertyNameExp.Body is MemberExpression)
            {
                return GetFullMemberExpressionName(propertyNameExp.Body as MemberExpression, true);
            }
            throw new ApplicationException(string.Format("Can not extract expression name: {0}", propertyNameExp));
        }
    }
}
