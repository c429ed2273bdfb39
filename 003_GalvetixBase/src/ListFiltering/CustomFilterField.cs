using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;


namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// Пользовательское поле фильтрации на основе выражения
    /// </summary>
    /// <param name="T">Сущность на основе которой реализуется фильтрация</param>
    /// <param name="FieldKey">
    /// Тип результата исполнения выражения filterExpression, на его основе определяется тип параметрав WHERE условия
    /// </param>
    public class CustomFilterField<T, FieldKey> : FilterField<T>
    {
        /// <summary>
        /// Выражение, вычисление которого определяет тип поля с которым осуществляется фильтрация (WHERE)
        /// </summary>
        protected Expression<Func<T, FieldKey>> filterExpression;

        /// <summary>
        /// The expression's body is used as the filter field and the whole lambda as the sort key.
        /// </summary>
        public CustomFilterField(string fieldName, Expression<Func<T, FieldKey>> filterExpression)
        {
            this.FieldName = fieldName;
            this.filterExpression = filterExpression;
        }

        public override IQueryable<T> ApplyOrderCondition(IQueryable<T> query, OrderCondition orderCondition, bool first)
        {
            // Ordering uses the typed expression directly, skipping the property-path lookup in
            // the base class.
            return AddOrderCondition<FieldKey>(query, GetOrderFieldExpression(), orderCondition, first);
        }

        protected override Expression GetFilterFieldExpression()
        {
            // The body still refers to the expression's own parameter; GetExpressionBody rebinds
            // it before use.
            return filterExpression.Body;
        }

        protected Expression<Func<T, FieldKey>> GetOrderFieldExpression()
        {
            return filterExpression;
        }
    }

    /// <summary>
    /// Пользовательское поле фильтрации с функциями фильтрации и сортировки
    /// </summary>
    public class CustomFunctionField<T> : FilterField<T>
    {
        /// <summary>
        /// Функция обработки условий фильтрации
        /// </summary>
        public CustomFieldFilterFunction<T> FilterFunction { get; set; }
        /// <summary>
        /// Функция обработки условий сортировки
        /// </summary>
        public CustomOrderFilterFunction<T> OrderFunction { get; set; }

        public CustomFunctionField(string fieldName, CustomFieldFilterFunction<T> filterFunction , CustomOrderFilterFunction<T> orderFunction)
        {
            this.FieldName = fieldName;
            this.FilterFunction = filterFunction;
            this.OrderFunction = orderFunction;
        }

        /// <summary>
        /// Filtering is entirely delegated; without a function there is no fallback, so a missing
        /// one throws.
        /// </summary>
        public override IQueryable<T> ApplyFilterCondition(IQueryable<T> query, FilterCondition filterCondition)
        {
            if (FilterFunction == null)
                throw new Exception("FilterFunction = null");

            return FilterFunction(query, filterCondition);
        }

        public override IQueryable<T> ApplyOrderCondition(IQueryable<T> query, OrderCondition orderCondition, bool first)
        {
            // Without an order function, sorting falls back to the base property walk on
            // FieldName.
            if (OrderFunction == null)
                return base.ApplyOrderCondition(query, orderCondition, first);

            return OrderFunction(query, orderCondition, first);
        }
    }

    /// <summary>
    /// Поле фильтрации по Enum
    /// </summary>
    /// <param name="T">Сущность на основе которой реализуется фильтрация</param>
    /// <param name="FieldKey">
    /// Тип результата исполнения выражения filterExpression, на его основе определяется тип параметрав WHERE условия
    /// </param>
    public class CustomEnumFilterField<T, FieldKey, TEnum> : CustomFilterField<T, FieldKey>
    {

        public CustomEnumFilterField(string fieldName, Expression<Func<T, FieldKey>> filterExpression)
            : base(fieldName, filterExpression)
        {
        }

        private class EnumNames
        {
            public EnumNames(string name, int value) {
                this.Name = name;
                this.Value = value;
            }

            public string Name { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// Builds a sort key that ranks enum values alphabetically by name instead of by numeric
        /// value.
        /// </summary>
        protected Expression<Func<T, int>> GetOrderFieldExpressionTest()
        {
            List<EnumNames> temp = new List<EnumNames>();
            foreach (var val in Enum.GetValues(typeof(TEnum)))
            {
                // The (int) cast assumes TEnum has an int underlying type; other underlying types
                // throw here.
                temp.Add(new EnumNames(val.ToString(), (int)val));
            }
            
            temp.Sort((EnumNames a, EnumNames b) => {
                return a.Name.CompareTo(b.Name);
            });

            ParameterExpression entity = this.filterExpression.Parameters[0];
            // The body must be a direct member access; any other shape gives null here.
            MemberExpression param = this.filterExpression.Body as MemberExpression;
            
            // Needs at least one enum value, since temp[i - 1] is read. For names B=5, A=7 the
            // result is 1 for A, 2 for B, 3 for anything else.
            int i = temp.Count;
            int intVal = temp[i - 1].Value;
            // The last name gets rank Count, and a value matching no name gets Count + 1, so it
            // sorts after all.
            Expression finalExpression = Expression.Condition(Expression.Equal(param, Expression.Constant(intVal)), Expression.Constant(i), Expression.Constant(i + 1));
            for (i = i - 2; i >= 0; i--)
            {
                intVal = temp[i].Value;
                // Each earlier name wraps the chain, giving a nested conditional that maps value
                // to alphabetical rank starting at 1.
                finalExpression = Expression.Condition(Expression.Equal(param, Expression.Constant(intVal)), Expression.Constant(i + 1), finalExpression);
            }

            var x = Expression.Lambda<Func<T, int>>(finalExpression, entity);

            return x;
        }
    }
}
