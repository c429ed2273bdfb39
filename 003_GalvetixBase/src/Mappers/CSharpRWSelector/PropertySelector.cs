using System;
using System.Linq.Expressions;

namespace Galvetix.Base.Mappers.CSharpRWSelector
{
    /// <summary>
    /// Builds a typed selector from an expression such as x =&gt; x.Address.Street.
    /// </summary>
    public static class PropertySelector<TObj>
    {
        public static PropertySelector<TObj, TProp> Create<TProp>(Expression<Func<TObj, TProp>> selector)
        {
            return new PropertySelector<TObj, TProp>(selector);
        }
    }

    /// <summary>
    /// Writes the property the selector ends on; for a path the objects on the way must already
    /// exist.
    /// </summary>
    public class PropertySelector<TObj, TProp>
    {
        private readonly Action<TObj, TProp> _setter;

        public PropertySelector(Expression<Func<TObj, TProp>> selector)
        {
            var member = selector.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException(string.Format("Not a property selector: {0}", selector));

            var value = Expression.Parameter(typeof(TProp), "value");
            _setter = Expression.Lambda<Action<TObj, TProp>>(Expression.Assign(member, value), selector.Parameters[0], value).Compile();
        }

        public void SetValue(TObj instance, TProp value)
        {
            _setter(instance, value);
        }
    }
}
