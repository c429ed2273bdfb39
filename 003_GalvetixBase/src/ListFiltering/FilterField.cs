/*
 * FilterField<T> turns a field name, written as a dotted property path, into LINQ expression trees
 * that filter and sort an IQueryable<T>. For sorting, ApplyOrderCondition walks the path from
 * GetOrderStringInt, builds a typed key lambda for a few primitive types or an object key
 * otherwise, and AddOrderCondition picks OrderBy or ThenBy from the first flag. For filtering,
 * ApplyFilterCondition and ApplyFilterConditionForOr get a Func<T, bool> from GetWhereExpression
 * or GetWhereExpressionForOr, which both call GetExpressionBody. GetExpressionBody rebinds the
 * field expression, converts the condition value and builds the comparison chosen by Condition.
 * Subclasses change the behaviour through the virtual hooks GetFilterStringInt, GetOrderStringInt,
 * GetFilterFieldExpression, GetKeyValue and GetConstValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

using System.Reflection;
using Galvetix.Base.Utils;
using System.Data;

namespace Galvetix.Base.ListFiltering
{
    /// <param name="T">Сущность на основе которой реализуется фильтрация</param>
    public abstract class FilterField<T>
    {
        /// <summary>
        /// Описывает с какого поля будет происходить фильтрация/сортировка
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Добавляет условие сортировки содержащееся в OrderCondition
        /// </summary>
        public virtual IQueryable<T> ApplyOrderCondition(IQueryable<T> query, OrderCondition orderCondition, bool first)
        {
            // The member-access chain and the final lambda must share this exact
            // ParameterExpression instance, so it is created once and passed down to both
            // GetParameter and AddOrderConditionOnField.
            ParameterExpression entity = Expression.Parameter(typeof(T), "e");
            string fieldName = GetOrderStringInt();

            // A path such as "Customer.Name" becomes e.Customer.Name, and GetParameter throws
            // "NoPropertyForFilter" at the first segment that is not a property of the current
            // type.
            Expression parameter = GetParameter(entity, fieldName);
            if (parameter == null)
                throw new Exception("NoPropertyForFilter");

            Type memberType = parameter.Type;
            // The underlying type is used only by the enum test below, so both TEnum and TEnum?
            // reach the enum branch; the typed branches compare the declared type exactly.
            Type memberTypeUnderlying = Nullable.GetUnderlyingType(memberType);
            if (memberTypeUnderlying == null)
                memberTypeUnderlying = memberType;

            // Expression.Lambda<Func<T, TKey>> needs the body type to equal TKey exactly, which is
            // why int and int? (and the other pairs) have separate branches; each listed type gets
            // a key with no boxing.
            if (memberType == typeof(decimal))
            {
                return AddOrderConditionOnField<decimal>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(decimal?))
            {
                return AddOrderConditionOnField<decimal?>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(int))
            {
                return AddOrderConditionOnField<int>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(int?))
            {
                return AddOrderConditionOnField<int?>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(bool))
            {
                return AddOrderConditionOnField<bool>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(bool?))
            {
                return AddOrderConditionOnField<bool?>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(DateTime))
            {
                return AddOrderConditionOnField<DateTime>(query, parameter, entity, orderCondition, first);
            }
            else if (memberType == typeof(DateTime?))
            {
                return AddOrderConditionOnField<DateTime?>(query, parameter, entity, orderCondition, first);
            }
            else
            {
                if (memberTypeUnderlying.IsEnum)
                {
                    // Enums are boxed to object so one Func<T, object> key works for any enum
                    // type.
                    Expression<Func<T, object>> expression = Expression.Lambda<Func<T, object>>(Expression.Convert(parameter, typeof(object)), entity);
                    return AddOrderCondition<object>(query, expression, orderCondition, first);
                }
                else
                {
                    // Reference types are used as they are; other value types are boxed with
                    // Convert so Expression.Lambda can build a Func<T, object>.
                    Expression body = memberType.IsValueType ? Expression.Convert(parameter, typeof(object)) : parameter;
                    Expression<Func<T, object>> expression = Expression.Lambda<Func<T, object>>(body, entity);
                    return AddOrderCondition<object>(query, expression, orderCondition, first);
                }
            }
        }

        /// <summary>
        /// Wraps the member chain in a typed lambda; the chain's type must match TKey or
        /// Expression.Lambda throws.
        /// </summary>
        private IQueryable<T> AddOrderConditionOnField<TKey>(IQueryable<T> query, Expression parameter, ParameterExpression e, OrderCondition orderCondition, bool first) {
            Expression<Func<T, TKey>> expression = Expression.Lambda<Func<T, TKey>>(parameter, e);
            return AddOrderCondition<TKey>(query, expression, orderCondition, first);
        }

        /// <summary>
        /// With first set to true a new ordering starts; otherwise query is cast to
        /// IOrderedQueryable&lt;T&gt;, so it is expected to come from an earlier call made with
        /// first set to true.
        /// </summary>
        public IQueryable<T> AddOrderCondition<TKey>(IQueryable<T> query, Expression<Func<T, TKey>> expression, OrderCondition orderCondition, bool first)
        {
            if (first)
            {
                if (orderCondition.Asc)
                    return query.OrderBy(expression);
                else
                    return query.OrderByDescending(expression);
            }
            else
            {
                if (orderCondition.Asc)
                    return ((IOrderedQueryable<T>)query).ThenBy(expression);
                else
                    return ((IOrderedQueryable<T>)query).ThenByDescending(expression);
            }
        }
        
        /// <summary>
        /// Получить выражение на CustomOrder
        /// </summary>
        protected Expression<Func<T, object>> GetOrderFieldExpression()
        {
            // Performs the same path walk as GetParameter, but returns a complete lambda whose key
            // is always typed as object.
            string fieldName = GetOrderStringInt();
            string[] properties = fieldName.Split('.');

            Expression parameter = null;
            Type parentType = typeof(T);
            ParameterExpression entity = Expression.Parameter(parentType, "e");

            parameter = entity;
            foreach(string prop in properties)
            {
                var propInfo = parentType.GetProperty(prop);
                if (propInfo == null)
                    throw new Exception("NoPropertyForFilter");
                parameter = Expression.MakeMemberAccess(parameter, propInfo);
                parentType = propInfo.PropertyType;
            }

            if (parameter == null)
                throw new Exception("NoPropertyForFilter");
            
            // The body is converted to object only when the final property is a value type.
            if (parameter.Type.IsValueType)
                parameter = Expression.Convert(parameter, typeof(object));
            return Expression.Lambda<Func<T, object>>(parameter, entity);
        }

        /// <summary>
        /// The walk starts from typeof(T) whatever the type of parentExpression, so the caller must
        /// pass a parameter of type T. An empty field name splits into one empty segment, which is
        /// not found and throws.
        /// </summary>
        protected Expression GetParameter(ParameterExpression parentExpression, string field)
        {
            string[] properties = field.Split('.');

            Expression parameter = null;
            Type parentType = typeof(T);

            parameter = parentExpression;
            foreach (string prop in properties)
            {
                var propInfo = parentType.GetProperty(prop);
                if (propInfo == null)
                    throw new Exception("NoPropertyForFilter");
                parameter = Expression.MakeMemberAccess(parameter, propInfo);
                parentType = propInfo.PropertyType;
            }

            return parameter;
        }

        /// <summary>
        /// Both hooks return FieldName by default; overriding them lets the filter or sort path
        /// differ from the public field name.
        /// </summary>
        protected virtual string GetFilterStringInt() {
            return FieldName;
        }

        protected virtual string GetOrderStringInt() {
            return FieldName;
        }

        /// <summary>
        /// For FieldName "Name", ascending gives "Name" and descending gives "Name desc".
        /// </summary>
        public virtual string GetOrderString(IQueryable<T> query, OrderCondition orderCondition) {

            string result = GetOrderStringInt();
            if (!orderCondition.Asc)
                result += " desc";
            return result;
        }

        /// <summary>
        /// Добавляет условие фильтрации на данное поле
        /// </summary>
        public virtual IQueryable<T> ApplyFilterCondition(IQueryable<T> query, FilterCondition filterCondition)
        {
            Expression<Func<T, bool>> whereExpression = this.GetWhereExpression(filterCondition);
            // Every call adds another Where, so applying several conditions one after another
            // combines them with AND.
            query = query.Where(whereExpression);

            return query;
        }

        public virtual IQueryable<T> ApplyFilterConditionForOr(IQueryable<T> query, List<FilterCondition> filterConditions)
        {
            // The list must not be empty: an empty list yields a null predicate, and
            // Queryable.Where rejects null.
            Expression<Func<T, bool>> whereExpression = this.GetWhereExpressionForOr(filterConditions);
            query = query.Where(whereExpression);

            return query;
        }

        /// <summary>
        /// Identity hook for the constant side of comparisons. It is not applied to the null
        /// constants of IsNull and IsNotNull or to the constants built by the date conditions.
        /// </summary>
        protected virtual Expression GetConstValue(Expression expr)
        {
            return expr;
        }

        /// <summary>
        /// Identity hook applied to the field side after rebinding, before its type is read to
        /// convert the value.
        /// </summary>
        protected virtual Expression GetKeyValue(Expression expr)
        {
            return expr;
        }

        public virtual Type GetFieldType()
        {
            // For example, a nullable int property gives typeof(int?), and the filter value is
            // converted to that type.
            Expression expr = GetFilterFieldExpression();
            return expr.Type;
        }

        /// <summary>
        /// Получить выражение на условие WHERE условия фильтрации
        /// </summary>
        ///
        ///<param name="entity">Параметр выражения фильтрации</param>
        protected Expression GetExpressionBody(ParameterExpression entity, FilterCondition filterCondition)
        {
            Expression parameter = GetFilterFieldExpression();

            // GetFilterFieldExpression builds its body over its own parameter. The rebinder is
            // given entity so that this body can be placed inside a lambda over entity.
            ParameterRebinder rebinder = new ParameterRebinder();
            rebinder.SetParent(entity);
            parameter = GetKeyValue(rebinder.ReplaceParameters(parameter));

            Type paramType = parameter.Type;

            Expression nodeValue = null;
            Expression expr = null;

            if (filterCondition.Condition == Condition.IsNull)
            {
                // A typed null constant is only valid for reference and nullable types; for a
                // plain value type such as int, Expression.Constant throws.
                nodeValue = Expression.Constant(null, paramType);
                expr = Expression.Equal(parameter, nodeValue);
            }
            else if (filterCondition.Condition == Condition.IsNotNull)
            {
                nodeValue = Expression.Constant(null, paramType);
                expr = Expression.NotEqual(parameter, nodeValue);
            }
            else
            {
                // The raw condition value is converted to the field's type by ConvertHelper before
                // it becomes a constant, so string input can be compared with an int or DateTime
                // field.
                object correctedType = ConvertoToRequiredType(paramType, filterCondition.Value);
                nodeValue = GetConstValue(GetConstantExpression(correctedType, paramType));

                if (filterCondition.Condition == Condition.Equal)
                {
                    expr = Expression.Equal(parameter, nodeValue);
                }
                else if (filterCondition.Condition == Condition.NotEqual)
                {
                    expr = Expression.NotEqual(parameter, nodeValue);
                }
                else if (filterCondition.Condition == Condition.Greater)
                {
                    expr = Expression.GreaterThan(parameter, nodeValue);
                }
                else if (filterCondition.Condition == Condition.GreaterEqual)
                {
                    expr = Expression.GreaterThanOrEqual(parameter, nodeValue);
                }
                else if (filterCondition.Condition == Condition.Less)
                {
                    expr = Expression.LessThan(parameter, nodeValue);
                }
                else if (filterCondition.Condition == Condition.LessEqual)
                {
                    expr = Expression.LessThanOrEqual(parameter, nodeValue);
                }
                else if (filterCondition.Condition == Condition.Like)
                {
                    // Like, NotLike, StartsWith and EndsWith call string methods on the field, so
                    // they work only when the field expression is a string.
                    expr = Expression.Call(parameter, stringContains, nodeValue);
                }
                else if (filterCondition.Condition == Condition.NotLike)
                {
                    expr = Expression.Call(parameter, stringContains, nodeValue);
                    expr = Expression.Not(expr);
                }
                else if (filterCondition.Condition == Condition.EndsWith)
                {
                    expr = Expression.Call(parameter, stringEndsWith, nodeValue);
                }
                else if (filterCondition.Condition == Condition.StartsWith)
                {
                    expr = Expression.Call(parameter, stringStartsWith, nodeValue);
                }
                else if (filterCondition.Condition.In(Condition.EqualDate, Condition.GreaterDate, Condition.LessDate, Condition.GreaterEqualDate, Condition.LessEqualDate))
                {
                    // Get DateTime parameter's value
                    if (!(correctedType is DateTime))
                        throw new Exception("CanNotParseParameterTo DATE");

                    // All date conditions drop the time of day. For a day D at 00:00: EqualDate
                    // keeps D ≤ x < D+1, GreaterDate keeps x ≥ D+1, GreaterEqualDate keeps x ≥ D,
                    // LessDate keeps x < D, and LessEqualDate keeps x < D+1.
                    DateTime dateTimeValue = ((DateTime)correctedType).Date;

                    if (filterCondition.Condition == Condition.EqualDate)
                    {
                        DateTime nextDay = dateTimeValue.AddDays(1);
                        // Expression.And on two bool operands is a logical AND that does not
                        // short-circuit; both bounds are built over the same parameter.
                        expr = Expression.And(Expression.GreaterThanOrEqual(parameter, GetConstantExpression(dateTimeValue, paramType)), Expression.LessThan(parameter, GetConstantExpression(nextDay, paramType)));
                    }
                    else if (filterCondition.Condition == Condition.GreaterDate)
                    {
                        expr = Expression.GreaterThanOrEqual(parameter, GetConstantExpression(dateTimeValue.AddDays(1), paramType));
                    }
                    else if (filterCondition.Condition == Condition.GreaterEqualDate)
                    {
                        expr = Expression.GreaterThanOrEqual(parameter, GetConstantExpression(dateTimeValue, paramType));
                    }
                    else if (filterCondition.Condition == Condition.LessDate)
                    {
                        expr = Expression.LessThan(parameter, GetConstantExpression(dateTimeValue, paramType));
                    }
                    else if (filterCondition.Condition == Condition.LessEqualDate)
                    {
                        dateTimeValue = dateTimeValue.AddDays(1);
                        expr = Expression.LessThan(parameter, GetConstantExpression(dateTimeValue, paramType));
                    }
                    else
                        throw new Exception("FilterConditionNotImplemented");
                }
                else
                    throw new Exception("FilterConditionNotImplemented");
            }

            return expr;
        }

        protected Expression<Func<T, bool>> GetWhereExpression(FilterCondition filterCondition)
        {
            // The lambda parameter created here is the one GetExpressionBody rebinds the field
            // expression to.
            ParameterExpression entity = Expression.Parameter(typeof(T), "ent");
            Expression expr = GetExpressionBody(entity, filterCondition);

            return Expression.Lambda<Func<T, bool>>(expr, entity);
        }

        protected Expression<Func<T, bool>> GetWhereExpressionForOr(List<FilterCondition> filterConditions)
        {
            // All conditions share one parameter, so each body can be combined without rebinding.
            // Three conditions give ((c1 | c2) | c3) through Expression.Or on the previous body.
            ParameterExpression entity = Expression.Parameter(typeof(T), "ent");
            Expression<Func<T, bool>> result = null;
            foreach(var it in filterConditions) {
                if (result == null)
                    result = Expression.Lambda<Func<T, bool>>(GetExpressionBody(entity, it), entity);
                else
                    result = Expression.Lambda<Func<T, bool>>(Expression.Or(result.Body, GetExpressionBody(entity, it)), entity);
            }
            return result;
        }

        /// <summary>
        /// For the seven listed types the value is captured in a closure, so the body is a field
        /// read on a closure object rather than a literal. LINQ providers such as Entity Framework
        /// commonly turn that into a query parameter. The casts throw if the converted value is not
        /// of that type, including null for the non-nullable types. Other types fall back to
        /// Expression.Constant.
        /// </summary>
        private Expression GetConstantExpression(object value, Type paramType) {
            if (paramType == typeof(int))
                return GetConstantExpression((int)value);
            else if (paramType == typeof(string))
                return GetConstantExpression((string)value);
            else if (paramType == typeof(bool))
                return GetConstantExpression((bool)value);
            else if (paramType == typeof(DateTime))
                return GetConstantExpression((DateTime)value);
            else if (paramType == typeof(int?))
                return GetConstantExpression((int?)value);
            else if (paramType == typeof(bool?))
                return GetConstantExpression((bool?)value);
            else if (paramType == typeof(DateTime?))
                return GetConstantExpression((DateTime?)value);
            
            return Expression.Constant(value, paramType);
            
        }

        private Expression GetConstantExpression<TParam>(TParam value)
        {
            // The lambda captures value; its body is a member access on the compiler-generated
            // closure, not a ConstantExpression holding the value.
            Expression<Func<TParam>> generateExpression = () => value;
            return generateExpression.Body;
        }

        protected object ConvertoToRequiredType(Type type, object value) {
            return ConvertHelper.ConvertoToRequiredType(type, value);

        }

        /// <summary>
        /// Генерация выражения на поле (получить доступ к полю как к выражению)
        /// </summary>
        protected virtual Expression GetFilterFieldExpression()
        {
            // The parameter created here exists only to root the member chain. Only the body is
            // returned, which is why GetExpressionBody rebinds it before use.
            string fieldName = GetFilterStringInt();
            string[] properties = fieldName.Split('.');

            Expression parameter = null;
            Type parentType = typeof(T);
            ParameterExpression entity = Expression.Parameter(parentType, "e");

            parameter = entity;
            foreach (string prop in properties)
            {
                var propInfo = parentType.GetProperty(prop);
                if (propInfo == null)
                    throw new Exception("propinfo = null");
                parameter = Expression.MakeMemberAccess(parameter, propInfo);
                parentType = propInfo.PropertyType;
            }

            return parameter;
        }

        /// <summary>
        /// Static fields in a generic class exist once per closed type T; each holds the
        /// single-string overload of the string method, which Expression.Call uses in the Like,
        /// NotLike, StartsWith and EndsWith branches.
        /// </summary>
        internal static MethodInfo stringContains = typeof(string).GetMethod("Contains", new Type[] { typeof(string) });
        internal static MethodInfo stringEndsWith = typeof(string).GetMethod("EndsWith", new Type[] { typeof(string) });
        internal static MethodInfo stringStartsWith = typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) });
    }
}
